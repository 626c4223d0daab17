/*
 * NUnit fixture that runs the inherited Fenvaza tests against the named assembly, clears the
 * shared service registry after each test, and adds a test that a dataset's state survives being
 * fetched again by id.
 */
using Fenvaza.Interface.v1;
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.FenvazaModel
{
    [TestFixture("Fenvaza.Pathfinder.dll"), ManualTest]
    public class FenvazaTests : IFenvazaTests
    {
        public FenvazaTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) {
        }

        [TearDown]
        public void TearDown() {
            base.TearDown();
            // The registry is process-wide, so without this the next test would get this test's
            // services.
            FenvazaServices.Dispose();
        }

        [Test, ManualTest]
        public void DatasetStateIsPreserved() {
            //prepare
            var datasetId = dataset.Id;
            // Fetching by id first means Setup runs on the object GetDataset returns, the same
            // path the later reread takes.
            dataset = fenvaza.GetDataset(datasetId);
            dataset.Setup();
            var datasetState = dataset.State;

            //execute
            dataset = fenvaza.GetDataset(datasetId);

            //assert
            Assert.IsNotNull(dataset);
            Assert.AreEqual(datasetId, dataset.Id);
            // Passes only if the state set by Setup is kept by the dataset service under this id,
            // because the second GetDataset call returns whatever the service returns for that id.
            Assert.AreEqual(datasetState, dataset.State);
        }

        [Test,ManualTest]
        public override void CreateNewDataSet() {
            base.CreateNewDataSet();
        }

        [Test,ManualTest]
        public override void GetExistingDataSet() {
            base.GetExistingDataSet();
        }

        [Test,ManualTest]
        public override void DatasetStateAfterCreation() {
            base.DatasetStateAfterCreation();
        }
    }
}
