/*
 * Checks that Log sends each message both to the host's logger and to TEPortal.log in the sample
 * folder, and that after a registry reset only the newest logger receives.
 */
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;
using System;

namespace Fenvaza.Pathfinder.Services.LoggingService
{
    [TestFixture]
    public class LoggingServiceTests
    {
        [Test]
        public void MessagesReachTheHostLoggerAndThePortalLog() {
            using (var sample = new PortalSample()) {
                var logger = new RecordingLogger();
                new FenvazaModel.Fenvaza(logger);

                Log.Info("plain message");
                Log.Error("failure message", new InvalidOperationException("cause"));

                CollectionAssert.Contains(logger.Messages, "plain message");
                CollectionAssert.Contains(logger.Errors, "failure message");
                StringAssert.Contains("INFO [Fenvaza.PathFinder] plain message", sample.PortalLog);
                // In the portal log an error carries an extra "ERROR:" prefix, with the
                // exception's type and message after the text; the host logger keeps the text
                // alone.
                StringAssert.Contains("ERROR [Fenvaza.PathFinder] ERROR: failure message System.InvalidOperationException: cause", sample.PortalLog);
            }
        }

        [Test]
        public void AfterARegistryResetMessagesReachOnlyTheNewLogger() {
            using (var sample = new PortalSample()) {
                var first = new RecordingLogger();
                new FenvazaModel.Fenvaza(first);
                FenvazaServices.Dispose();
                var second = new RecordingLogger();

                new FenvazaModel.Fenvaza(second);
                Log.Info("after the reset");

                // The new logger also receives the start-up messages, such as the selection of
                // Portal_PF2x for the file the build installs at the first install path.
                CollectionAssert.Contains(second.Messages, "File exists. Selecting Portal_PF2x");
                CollectionAssert.Contains(second.Messages, "after the reset");
                CollectionAssert.DoesNotContain(first.Messages, "after the reset");
            }
        }
    }
}
