using Fenvaza.Interface.v1.About;
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.FenvazaModel.AboutModel
{
    [TestFixture("Fenvaza.Pathfinder.dll")]
    public class AboutTests : IAboutTests
    {
        /// <summary>
        /// The path is forwarded unchanged to the shared suite's constructor.
        /// </summary>
        public AboutTests(string fenvazaImaplementationpath) : base(fenvazaImaplementationpath) {
        }

        [Test, ManualTest]
        public override void FenvazaIsConnectedAndAboutInformationIsAvailable() {
            // Manual: needs a connected application for the About data.
            base.FenvazaIsConnectedAndAboutInformationIsAvailable();
        }
    }
}
