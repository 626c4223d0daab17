/*
 * Checks token handling without a running mapping software. An empty access token throws
 * FormatException instead of returning false, authorization stays refused, and the identity token
 * keeps its fixed value.
 */
using Fenvaza.Pathfinder.Common;
using NUnit.Framework;
using System;

namespace Fenvaza.Pathfinder.Services.TokenAuthorizationService
{
    [TestFixture]
    public class TokenAuthorizationServiceTests
    {
        [TearDown]
        public void TearDown() {
            FenvazaServices.Dispose();
        }

        /// <summary>The identity token is a placeholder, so no access token verifies.</summary>
        [Test]
        public void AccessTokenDoesNotAuthorize() {
            PortalSample.None();
            var fenvaza = new FenvazaModel.Fenvaza();

            Assert.Throws<FormatException>(() => fenvaza.VerifyAccessToken(""));
            Assert.IsFalse(FenvazaServices.GetService<ITokenAuthorizationService>().IsAuthorized);
            Assert.AreEqual("IDENTITY_TOKEN_PLACEHOLDER", fenvaza.IdentityToken);
        }
    }
}
