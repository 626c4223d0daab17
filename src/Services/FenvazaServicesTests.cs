/*
 * Checks the service registry. FenvazaServices gives one shared instance per service type until
 * Dispose, which disconnects and empties it. A ServiceLocator can also initialize again after a
 * creator threw.
 */
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services.ServiceContainer;
using Fenvaza.Pathfinder.Services.SettingsService;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvaza.Pathfinder.Services
{
    [TestFixture]
    public class FenvazaServicesTests
    {
        [Test]
        public void OneInstancePerTypeAndDisposeResetsTheRegistryAndDisconnects() {
            using (new PortalSample()) {
                var logger = new RecordingLogger();
                new FenvazaModel.Fenvaza(logger);
                Assert.AreSame(FenvazaServices.GetService<ISettingsService>(), FenvazaServices.GetService<ISettingsService>());

                FenvazaServices.Dispose();

                CollectionAssert.Contains(logger.Messages, "Disconnecting from PathFinder");
                // An emptied registry throws KeyNotFoundException rather than returning null.
                Assert.Throws<KeyNotFoundException>(() => FenvazaServices.GetService<ISettingsService>());
            }
        }

        [Test]
        public void InitializationCanBeRepeatedAfterAServiceCreatorFailed() {
            var locator = new ServiceLocator();
            int attempts = 0;
            // The first call of the creator throws; every later call creates a SettingsService.
            locator.RegisterService<ISettingsService>(() => ++attempts == 1 ? throw new InvalidOperationException("creator failed") : new SettingsService.SettingsService());
            Exception failure = null;
            // Both attempts run off the test's thread, and the second within a 5 s wait. So a lock
            // or flag the failed attempt leaves behind fails the test, instead of being re-entered
            // on the same thread or hanging.
            var failedThread = new Thread(() => { try { locator.InitializeServices(); } catch (Exception e) { failure = e; } });
            failedThread.Start();
            failedThread.Join();
            Assert.IsInstanceOf<InvalidOperationException>(failure);

            Assert.IsTrue(Task.Run(locator.InitializeServices).Wait(5000));
            Assert.IsTrue(locator.IsServicesInitialized);
            Assert.IsNotNull(locator.GetService<ISettingsService>());
        }
    }
}
