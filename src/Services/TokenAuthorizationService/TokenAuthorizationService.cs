using Fenvaza.Pathfinder.Services.LoggingService;
using System;
using System.Security.Cryptography;

namespace Fenvaza.Pathfinder.Services.TokenAuthorizationService
{
    /// <summary>
    /// Token Authorization Service for Verification and validation of the access token.
    /// </summary>
    public class TokenAuthorizationService : ITokenAuthorizationService
    {
        public string IdentityToken => @"IDENTITY_TOKEN_PLACEHOLDER";
        public bool IsAuthorized { get; private set; }

        private string AccessTokenHash => @"ACCESS_TOKEN_HASH_PLACEHOLDER";

        /// <summary>
        /// Validate the access token given
        /// </summary>
        /// <param name="accessToken">Access token to verify</param>
        /// <returns>True if valid access token for the FENVAZA, otherwise false</returns>
        public bool VerifyApplicationAccessToken(string accessToken)
        {
            // IsAuthorized keeps the result of the latest check, so a later failed check revokes
            // an earlier success.
            return IsAuthorized = IsApplicationAccessTokenValid(accessToken);
        }

        /// <summary>
        /// Validate the identity token along with the access token to give
        /// </summary>
        /// <param name="applicationAccessToken">Access token supplied by the user</param>
        /// <returns>True if access token match with the identity token, otherwise false</returns>
        public bool IsApplicationAccessTokenValid(string applicationAccessToken)
        {
            Log.Info("Verifying application token");
            using (var sha512 = new SHA512Managed())
            {
                // The two tokens are joined as strings before Base64 decoding, so together they
                // must form valid Base64 or FormatException is thrown; a null token is treated as
                // empty by the concatenation.
                sha512.ComputeHash(Convert.FromBase64String(IdentityToken + applicationAccessToken));
                // ComputeHash fills sha512.Hash, which is read here instead of the return value.
                var computedHash = Convert.ToBase64String(sha512.Hash);
                Log.Info($"Application token is {(computedHash == AccessTokenHash ? "Valid" : "Invalid")}");

                // Ordinal string comparison of the Base64 digest, so the stored hash must be in
                // the same Base64 form.
                return computedHash == AccessTokenHash;
            }
        }
    }
}
