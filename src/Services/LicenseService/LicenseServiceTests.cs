/*
 * With a sample folder, the licence check through the portal is refused. The service reports not
 * licensed, the host logger receives the error, and the health check turns NotLicensed with its
 * hint.
 */
using Fenvaza.Interface.v1.HealthCheck;
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.Services.LicenseService
{
    [TestFixture]
    public class LicenseServiceTests
    {
        [Test]
        public void LicenceRefusedThroughThePortalReportsNotLicensed() {
            using (new PortalSample()) {
                var logger = new RecordingLogger();
                var fenvaza = new FenvazaModel.Fenvaza(logger);

                Assert.IsFalse(FenvazaServices.GetService<ILicenseService>().IsLicensed);
                CollectionAssert.Contains(logger.Errors, "Invalid Pathfinder License Key");
                Assert.AreEqual(HealthStatus.NotLicensed, fenvaza.HealthCheck.Status);
                Assert.AreEqual("Invalid PathFinder license", fenvaza.HealthCheck.Hint);
            }
        }
    }
}
