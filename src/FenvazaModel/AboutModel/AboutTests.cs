/*
 * NUnit fixture that runs the inherited About tests against the assembly named in TestFixture, and
 * adds a check that the loaded object is a Fenvaza whose About returns the values About.cs
 * hardcodes.
 */
using Fenvaza.Interface.v1.About;
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;
using System;

namespace Fenvaza.Pathfinder.FenvazaModel.AboutModel
{
    [TestFixture("Fenvaza.Pathfinder.dll")]
    public class AboutTests : IAboutTests
    {
        public AboutTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) {
        }

        /// <summary>The host's loader creates the plug-in without a logger; About needs no connection.</summary>
        [Test]
        public void HostLoadsThePluginAndReadsAbout() {
            Assert.IsInstanceOf<Fenvaza>(fenvaza);
            // Guid equality is by value, so the new Guid that About.Id builds on each read still
            // matches this literal.
            Assert.AreEqual(new Guid("f2581d08-8cc5-46a5-9104-ce47593f49b8"), fenvaza.About.Id);
            Assert.AreEqual("PathfinderFenvaza", fenvaza.About.FenvazaName);
            Assert.AreEqual(new Version(1, 0), fenvaza.About.FenvazaVersion);
        }

        [Test, ManualTest]
        public override void FenvazaIsConnectedAndAboutInformationIsAvailable() {
            base.FenvazaIsConnectedAndAboutInformationIsAvailable();
        }
    }
}
