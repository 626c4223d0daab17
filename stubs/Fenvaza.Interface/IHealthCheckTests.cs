// Stand-in for the host's shared NUnit suite on the health check (see Interface.cs).
using NUnit.Framework;

namespace Fenvaza.Interface.v1.HealthCheck
{
    public abstract class IHealthCheckTests : FenvazaSuite
    {
        protected IHealthCheckTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

        public virtual void StatusHintNotEmptyWhenNotConnected() {
            Assert.AreNotEqual(HealthStatus.Connected, fenvaza.HealthCheck.Status);
            Assert.IsNotEmpty(fenvaza.HealthCheck.Hint);
        }

        public virtual void StatusIsConnectedOrApplicationNotRunning() {
            Assert.That(fenvaza.HealthCheck.Status, Is.EqualTo(HealthStatus.Connected).Or.EqualTo(HealthStatus.NotReady));
        }
    }
}
