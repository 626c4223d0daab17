/*
 * NUnit fixture that reruns four inherited security tests against the assembly named in
 * TestFixture, each override just calling its base method.
 */
using Fenvaza.Interface.v1;
using Fenvaza.Pathfinder.Common;
using Fenvaza.Pathfinder.Services;
using NUnit.Framework;

namespace Fenvaza.Pathfinder.FenvazaModel
{
	[TestFixture("Fenvaza.Pathfinder.dll")]
	public class FenvazaSecurityTests : IFenvazaSecurityTests
	{
		public FenvazaSecurityTests(string fenvazaImplementationPath) : base(fenvazaImplementationPath) { }

		[TearDown]
		public void TearDown() {
            base.TearDown();
            // Runs after the base teardown and clears the process-wide service registry, so the
            // next test does not get services left over from this one.
            FenvazaServices.Dispose();
        }

		[Test, ManualTest]
        public override void ApplicationCanBeVerified() {
			base.ApplicationCanBeVerified();
		}

		[Test, ManualTest]
        public override void CanNotcreateNewDatasetBeforeApplicationValidation() {
			base.CanNotcreateNewDatasetBeforeApplicationValidation();
		}

		[Test, ManualTest]
        public override void InvalidApplciationTokenGetsRefused() {
			base.InvalidApplciationTokenGetsRefused();
		}

		[Test, ManualTest]
        public override void ProvidesValidIdentityToken() {
			base.ProvidesValidIdentityToken();
		}
	}
}
