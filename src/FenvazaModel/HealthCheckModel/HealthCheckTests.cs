/*
 * NUnit fixture that reruns two inherited health-check tests against the named assembly and clears
 * the shared service registry after each base teardown, so no services carry over between tests.
 */
using Fenvaza.Interface.v1.HealthCheck;
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.FenvazaModel.HealthCheckModel
{
    [TestFixture("Fenvaza.Pathfinder.dll")]
    public class HealthCheckTests : IHealthCheckTests
    {
        public HealthCheckTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

        [TearDown]
        public void TearDown() {
            base.TearDown();
            FenvazaServices.Dispose();
        }

        [Test, ManualTest]
        public override void StatusHintNotEmptyWhenNotConnected() {
            base.StatusHintNotEmptyWhenNotConnected();
        }

        [Test, ManualTest]
        public override void StatusIsConnectedOrApplicationNotRunning() {
            base.StatusIsConnectedOrApplicationNotRunning();
        }
    }
}
