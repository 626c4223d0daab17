// Stand-in for the host's shared NUnit suites, part of the host's interface assembly (see Interface.cs).
using System;
using System.IO;
using Fenvaza.Interface.v1.Dataset;
using Fenvaza.Interface.v1.Exceptions;
using Fenvaza.Interface.v1.Factory;
using NUnit.Framework;

namespace Fenvaza.Interface.v1
{
    /// <summary>Creates the plug-in through the host's loader before each test and disposes it after.</summary>
    public abstract class FenvazaSuite
    {
        private readonly string fenvazaImplementationPath;
        protected IFenvaza fenvaza;

        /// <summary>The token that the host was issued for the plug-in, for a run with the real host.</summary>
        protected static string ApplicationAccessToken => Environment.GetEnvironmentVariable("FENVAZA_ACCESS_TOKEN") ?? "";

        protected FenvazaSuite(string fenvazaImplementationPath) {
            this.fenvazaImplementationPath = fenvazaImplementationPath;
        }

        [SetUp]
        public virtual void SetUp() {
            fenvaza = FenvazaFactory.Create(Path.Combine(TestContext.CurrentContext.TestDirectory, fenvazaImplementationPath));
        }

        [TearDown]
        public void TearDown() {
            fenvaza?.Dispose();
            fenvaza = null;
        }
    }

    public abstract class IFenvazaTests : FenvazaSuite
    {
        protected IDataset dataset;

        protected IFenvazaTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

        public override void SetUp() {
            base.SetUp();
            fenvaza.VerifyAccessToken(ApplicationAccessToken);
            dataset = fenvaza.CreateDataset();
        }

        public virtual void CreateNewDataSet() {
            var created = fenvaza.CreateDataset();
            Assert.IsNotNull(created);
            Assert.AreNotEqual(Guid.Empty, created.Id);
            Assert.AreNotEqual(dataset.Id, created.Id);
        }

        public virtual void GetExistingDataSet() {
            var existing = fenvaza.GetDataset(dataset.Id);
            Assert.AreEqual(dataset.Id, existing.Id);
        }

        public virtual void DatasetStateAfterCreation() {
            Assert.AreEqual(SetupState.NotSetup, dataset.State);
        }
    }

    public abstract class IFenvazaSecurityTests : FenvazaSuite
    {
        protected IFenvazaSecurityTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

        public virtual void ApplicationCanBeVerified() {
            Assert.IsTrue(fenvaza.VerifyAccessToken(ApplicationAccessToken));
        }

        public virtual void CanNotcreateNewDatasetBeforeApplicationValidation() {
            Assert.Throws<FenvazaException>(() => fenvaza.CreateDataset());
        }

        public virtual void InvalidApplciationTokenGetsRefused() {
            Assert.IsFalse(fenvaza.VerifyAccessToken(Convert.ToBase64String(Guid.NewGuid().ToByteArray())));
        }

        public virtual void ProvidesValidIdentityToken() {
            Assert.IsNotEmpty(fenvaza.IdentityToken);
        }
    }
}
