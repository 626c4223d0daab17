// Stand-in for the host's shared NUnit suite on About (see Interface.cs).
using System;
using Fenvaza.Interface.v1.HealthCheck;
using NUnit.Framework;

namespace Fenvaza.Interface.v1.About
{
    public abstract class IAboutTests : FenvazaSuite
    {
        protected IAboutTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

        public virtual void FenvazaIsConnectedAndAboutInformationIsAvailable() {
            Assert.AreEqual(HealthStatus.Connected, fenvaza.HealthCheck.Status);
            var about = fenvaza.About;
            Assert.AreNotEqual(Guid.Empty, about.Id);
            Assert.IsNotNull(about.FenvazaVersion);
            Assert.IsNotNull(about.ApplicationVersion);
            Assert.IsNotEmpty(about.FenvazaName);
            Assert.IsNotEmpty(about.ApplicationName);
            Assert.IsNotEmpty(about.DetectorModels);
        }
    }
}
