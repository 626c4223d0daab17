/*
 * Checks the connection state that constructing Fenvaza leaves: connected while a sample folder
 * exists, not connected once PortalSample.None points at a folder that does not exist.
 */
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.Services.ConnectionService
{
    [TestFixture]
    public class ConnectionServiceTests
    {
        [TearDown]
        public void TearDown() {
            // The second test creates no sample, so only this ends the services it started.
            FenvazaServices.Dispose();
        }

        [Test]
        public void ConnectedWhileTheMappingSoftwareRuns() {
            using (new PortalSample()) {
                new FenvazaModel.Fenvaza();

                Assert.IsTrue(FenvazaServices.GetService<IConnectionService>().IsConnected);
            }
        }

        [Test]
        public void NotConnectedWhenTheMappingSoftwareIsNotRunning() {
            PortalSample.None();

            new FenvazaModel.Fenvaza();

            Assert.IsFalse(FenvazaServices.GetService<IConnectionService>().IsConnected);
        }
    }
}
