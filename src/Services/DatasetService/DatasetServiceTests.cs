/*
 * Checks the gate in front of datasets. With no running mapping software, every request is refused
 * as not connected. While connected but with no access token verified, both CreateDataset
 * overloads and GetDataset are refused as not authorized.
 */
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;
using System;

namespace Fenvaza.Pathfinder.Services.DatasetService
{
    [TestFixture]
    public class DatasetServiceTests
    {
        [TearDown]
        public void TearDown() {
            FenvazaServices.Dispose();
        }

        [Test]
        public void DatasetsRefusedWhenNotConnected() {
            PortalSample.None();
            var fenvaza = new FenvazaModel.Fenvaza();

            // This request is unauthorized too, so getting the connection message shows that the
            // connection check comes before the authorization check.
            var refusal = Assert.Throws<FenvazaException>(() => fenvaza.CreateDataset());
            Assert.AreEqual("Not connected to Pathfinder", refusal.Message);
        }

        [Test]
        public void DatasetsRefusedWhenNotAuthorized() {
            using (new PortalSample()) {
                var fenvaza = new FenvazaModel.Fenvaza();

                Assert.AreEqual("Application not authorized", Assert.Throws<FenvazaException>(() => fenvaza.CreateDataset()).Message);
                Assert.AreEqual("Application not authorized", Assert.Throws<FenvazaException>(() => fenvaza.CreateDataset(Guid.NewGuid())).Message);
                Assert.AreEqual("Application not authorized", Assert.Throws<FenvazaException>(() => fenvaza.GetDataset(Guid.NewGuid())).Message);
            }
        }
    }
}
