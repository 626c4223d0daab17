/*
 * Exercises the dataset life cycle against a sample folder that plays the running mapping
 * software. Each test gets a fresh sample with three maps and freshly started services, and a test
 * needing other portal parameters calls Start again. Setup is checked through the project file it
 * saves per dataset id and the resolution it reports. Acquire is checked through the 16-bit image
 * results it stores per channel. Refusals, Stop and Clone are checked through the exceptions and
 * states they leave behind.
 */
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Dataset.AcquisitionReporter;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.FenvazaModel.DatasetModel.ResultsModel;
using Fenvaza.Pathfinder.Services;
using NUnit.Framework;
using OpenCvSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvaza.Pathfinder.FenvazaModel.DatasetModel
{
    /// <summary>
    /// The licence stays refused, so these tests begin behind the dataset gate: Fenvaza registers
    /// and starts the services as for the host, then the test creates the dataset itself.
    /// </summary>
    [TestFixture]
    public class DatasetTests
    {
        private PortalSample sample;

        [SetUp]
        public void SetUp() {
            // The default parameters give SI resolution 256x192, image resolution 1024x768 and a
            // run of 3 frames of 100 ms.
            Start(new PortalSample());
        }

        /// <summary>Adds the maps to the sample, then starts the services as for the host.</summary>
        private void Start(PortalSample portalSample) {
            // The new sample was built before this call, so it already points the environment at
            // its own folder; disposing the old one ends the running services and deletes only the
            // old folder. On the first call sample is null and nothing is disposed.
            sample?.Dispose();
            sample = portalSample;
            sample.AddMap("Fe", "Fe", "EDS", 40, 20, 40000);
            sample.AddMap("SE", "<none>", "ElectronImage", 30, 30, 1000, "00FF00");
            sample.AddMap("Grey", "Grey", "ElectronImage", 16, 16, 7);
            new Fenvaza();
        }

        [TearDown]
        public void TearDown() {
            sample.Dispose();
        }

        [Test]
        public void SetupSavesTheProjectAndReadsTheLargerResolution() {
            var dataset = new Dataset();

            var setupResults = dataset.Setup();

            // The expected 1024x768 comes from parameters 100 and 101, not from the 256x192 of
            // parameters 200 and 201.
            Assert.IsTrue(File.Exists(Path.Combine(sample.Folder, $"Fenvaza.{dataset.Id}.project")));
            Assert.AreEqual(1024, setupResults.ResolutionWidth);
            Assert.AreEqual(768, setupResults.ResolutionHeight);
            // Ending and restarting the services shows that GetExisting still finds the dataset
            // set up afterwards.
            FenvazaServices.Dispose();
            new Fenvaza();
            var existing = Dataset.GetExisting(dataset.Id);
            Assert.AreEqual(SetupState.Setup, existing.State);
            Assert.IsTrue(existing.IsSetup);
        }

        [Test]
        public void FailedSetupLeavesTheDatasetNotSetUp() {
            Start(new PortalSample("200 256\n201 192\n100 1024\n"));
            var dataset = new Dataset();

            Assert.Throws<FenvazaException>(() => dataset.Setup());

            Assert.AreEqual(SetupState.NotSetup, dataset.State);
            Assert.IsFalse(dataset.IsSetup);
        }

        /// <summary>
        /// Under de-DE the comma is the decimal separator, so the Magnification check passes only
        /// if the 1000.5 from the .csv is read independently of the current culture.
        /// </summary>
        [Test, SetCulture("de-DE")]
        public void AcquireStoresOneConvertedImageResultPerElementMap() {
            var dataset = new Dataset();
            dataset.Setup();
            var parameters = new AcquisitionParameters { X = 1, Y = 2, Z = 3 };

            var ids = dataset.Acquire(parameters);

            Assert.AreEqual(2, ids.Count);
            var channels = dataset.Results.Channels;
            CollectionAssert.AreEquivalent(new[] { "Fe", "Electron image" }, channels.Select(channel => channel.Name));
            var iron = channels.Single(channel => channel.Name == "Fe");
            var electron = channels.Single(channel => channel.Name == "Electron image");
            // The colours are the .csv's RightColor read as RGB hex: FF0000 gives (255, 0, 0) and
            // 00FF00 gives (0, 255, 0).
            Assert.AreEqual(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), iron.Color.ToArgb());
            Assert.AreEqual(System.Drawing.Color.FromArgb(0, 255, 0).ToArgb(), electron.Color.ToArgb());
            Assert.IsTrue(iron.IsAdditive);
            Assert.IsFalse(electron.IsAdditive);

            var ironResult = (ImageResult)dataset.Results.ImageResultsByChannelId[iron.Id].Single();
            Assert.AreEqual(ironResult.Id, dataset.Results.GetImageResult(ironResult.Id).Id);
            CollectionAssert.Contains(ids, ironResult.Id);
            // Unchanged keeps the 16-bit depth. The sample's scanlines are all 8-bit zeros, so a
            // pixel of 40000 shows the image was built from the raw map in tag 34472. The size 40
            // by 30 is expected although the Fe map was written 40x20.
            using (var image = Cv2.ImRead(ironResult.ImagePath, ImreadModes.Unchanged)) {
                Assert.AreEqual(MatType.CV_16UC1, image.Type());
                Assert.AreEqual(new Size(40, 30), image.Size());
                Assert.AreEqual(40000, image.At<ushort>(15, 20));
            }
            Assert.AreEqual("Original Image", ironResult.ExtraFiles.Single().Name);
            StringAssert.EndsWith("fenvaza_Fe.tif", ironResult.ExtraFiles.Single().File);
            Assert.AreEqual("EDS", ironResult.Metadata["Detector"]);
            Assert.AreEqual(1000.5, Convert.ToDouble(ironResult.Metadata["Magnification"]));
            Assert.AreEqual(3, Convert.ToInt32(ironResult.Metadata["NumberOfFrames"]));
            Assert.AreEqual("Counts", ironResult.Metadata["QuantificationMode"]);
            Assert.AreEqual(40, Convert.ToInt32(ironResult.Metadata["ImageWidth"]));
            Assert.AreEqual(3, ironResult.AcquisitionParameters.Z);
            Assert.AreEqual(AcquisitionState.Idle, dataset.AcquisitionReporter.AcquisitionState);
            Assert.AreEqual("Acquired", dataset.AcquisitionReporter.Description);
        }

        [Test]
        public void AcquireRefusedBeforeSetupAndAfterReset() {
            var dataset = new Dataset();
            Assert.AreEqual("Setup not yet run", Assert.Throws<FenvazaException>(() => dataset.Acquire(new AcquisitionParameters())).Message);

            dataset.Setup();
            dataset.Reset();

            Assert.AreEqual("Setup not yet run", Assert.Throws<FenvazaException>(() => dataset.Acquire(new AcquisitionParameters())).Message);
        }

        [Test]
        public void AcquisitionOfOtherElementsIsRefusedAndStoresNothing() {
            var dataset = new Dataset();
            dataset.Setup();
            dataset.Acquire(new AcquisitionParameters());
            // Rewrites Fe.tif and Fe.csv with element Cu, so the next acquisition meets an element
            // the dataset's channels do not hold.
            sample.AddMap("Fe", "Cu", "EDS", 40, 20, 40000);

            var refusal = Assert.Throws<FenvazaException>(() => dataset.Acquire(new AcquisitionParameters()));

            StringAssert.StartsWith("Channel missmatch", refusal.Message);
            Assert.AreEqual(2, dataset.Results.ImageResults.Count);
            Assert.AreEqual(AcquisitionState.Error, dataset.AcquisitionReporter.AcquisitionState);
        }

        [Test]
        public void PortalErrorDuringTheRunLeavesTheReporterInError() {
            var dataset = new Dataset();
            dataset.Setup();
            // Overwrites the project saved by Setup with only parameters 200 and 201. The
            // acquisition then fails before any result is stored.
            File.WriteAllText(Path.Combine(sample.Folder, $"Fenvaza.{dataset.Id}.project"), "200 256\n201 192\n");

            var error = Assert.Throws<FenvazaException>(() => dataset.Acquire(new AcquisitionParameters()));

            Assert.AreEqual("Error - could not set SIOverlayMapsOnGrey", error.Message);
            Assert.AreEqual(AcquisitionState.Error, dataset.AcquisitionReporter.AcquisitionState);
            Assert.IsEmpty(dataset.Results.ImageResults);
        }

        [Test]
        public void StopEndsARunningAcquisition() {
            // 600 frames of 100 ms make a 60 s run, long enough to be stopped mid-run.
            Start(new PortalSample("200 256\n201 192\n202 100\n203 600\n213 0\n100 1024\n101 768\n"));
            var dataset = new Dataset();
            dataset.Setup();
            var acquisition = Task.Run(() => dataset.Acquire(new AcquisitionParameters()));
            // Polls every 50 ms until the reporter reads Acquiring, but also ends if the task
            // completes, so a failing Acquire cannot hang the test. The extra 500 ms lets the run
            // get under way.
            while (dataset.AcquisitionReporter.Description != "Acquiring" && !acquisition.IsCompleted)
                Thread.Sleep(50);
            Thread.Sleep(500);

            dataset.Stop();

            // Stopped is reported at once, and the task must end within 20 s, far short of 60 s.
            // The stopped run still returns both channels' results.
            Assert.AreEqual(AcquisitionState.Stopped, dataset.AcquisitionReporter.AcquisitionState);
            Assert.IsTrue(acquisition.Wait(TimeSpan.FromSeconds(20)), "the 60 s run did not end when stopped");
            Assert.AreEqual(2, acquisition.Result.Count);
        }

        [Test]
        public void StopWithNothingRunningReportsIdle() {
            var dataset = new Dataset();

            dataset.Stop();

            Assert.AreEqual(AcquisitionState.Idle, dataset.AcquisitionReporter.AcquisitionState);
        }

        [Test]
        public void CloneRestoresTheTemplateProjectOnItsFirstAcquisition() {
            var template = new Dataset();
            template.Setup();
            template.Acquire(new AcquisitionParameters());

            var clone = template.Clone();

            Assert.AreNotEqual(template.Id, clone.Id);
            Assert.AreEqual(SetupState.Setup, clone.State);
            Assert.IsTrue(clone.IsSetup);
            Assert.IsEmpty(clone.Results.Channels);
            Assert.IsEmpty(clone.Results.ImageResults);
            // The template's project is deleted only after Clone, yet the clone's first Acquire
            // fails naming the template. So the clone reads that project at its first acquisition,
            // not when cloned.
            File.Delete(Path.Combine(sample.Folder, $"Fenvaza.{template.Id}.project"));
            var error = Assert.Throws<FenvazaException>(() => clone.Acquire(new AcquisitionParameters()));
            Assert.AreEqual($"Failed to restore Pathfinder project (Acquisition settings) 'Fenvaza.{template.Id}'", error.Message);
        }
    }
}
