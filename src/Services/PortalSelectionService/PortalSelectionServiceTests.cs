/*
 * Checks which portal Fenvaza selects from the install path it finds. SetUp moves the installed
 * file aside, and each case puts an empty file at one path; the selection is read from the log and
 * the connection state. With no file at any path, construction itself throws. TearDown restores
 * the installed file before ending the services.
 */
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services.ConnectionService;
using NUnit.Framework;
using System.IO;

namespace Fenvaza.Pathfinder.Services.PortalSelectionService
{
    /// <summary>
    /// The build installs the portal stand-in at the first install path, in the folder the tests
    /// run in; these tests move it aside and put the other install paths in its place.
    /// </summary>
    [TestFixture]
    public class PortalSelectionServiceTests
    {
        const string FirstInstallPath = @"C:\Program Files\Thermo Scientific\Pathfinder\TE Portal\TEPortal.dll";
        const string AsidePath = FirstInstallPath + ".aside";

        [SetUp]
        public void SetUp() {
            // File.Move throws when the source is missing, so these tests need the build's
            // installed file in place.
            File.Move(FirstInstallPath, AsidePath);
        }

        [TearDown]
        public void TearDown() {
            File.Move(AsidePath, FirstInstallPath);
            FenvazaServices.Dispose();
        }

        [TestCase(FirstInstallPath, "Portal_PF2x")]
        [TestCase(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\TE Portal\TEPortal64.dll", "Portal_PF14")]
        [TestCase(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal.dll", "Portal_GDI2x")]
        [TestCase(@"C:\Program Files (x86)\Thermo Scientific\Pathfinder\GDI\TEPortal64.dll", "Portal_GDI14")]
        public void SelectsThePortalOfTheInstallPathFoundAndConnectsThroughIt(string installPath, string portal) {
            // An empty file is enough, so the selection only tests whether the path exists.
            File.WriteAllText(installPath, "");
            try {
                using (new PortalSample()) {
                    var logger = new RecordingLogger();
                    new FenvazaModel.Fenvaza(logger);

                    CollectionAssert.Contains(logger.Messages, "File exists. Selecting " + portal);
                    Assert.IsTrue(FenvazaServices.GetService<IConnectionService>().IsConnected);
                }
            }
            finally {
                // This runs before TearDown, so in the first case the empty file is gone before
                // File.Move puts the installed one back; File.Move could not move it over an
                // existing file.
                File.Delete(installPath);
            }
        }

        [Test]
        public void NoInstallationFoundIsRefused() {
            using (new PortalSample()) {
                var refusal = Assert.Throws<FenvazaException>(() => new FenvazaModel.Fenvaza());
                Assert.AreEqual("No Pathfinder or Pathfinder GDI installation found", refusal.Message);
            }
        }
    }
}
