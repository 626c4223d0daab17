using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services.SettingsService;
using NUnit.Framework;
using System.Collections.Generic;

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
                Assert.Throws<KeyNotFoundException>(() => FenvazaServices.GetService<ISettingsService>());
            }
        }
    }
}
