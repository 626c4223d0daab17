/*
 * Supplies an identity token, reports authorization status and verifies application access tokens.
 */
namespace Fenvaza.Pathfinder.Services.TokenAuthorizationService
{
    public interface ITokenAuthorizationService
    {
        string IdentityToken { get; }
        bool VerifyApplicationAccessToken(string accessToken);
        bool IsAuthorized { get; }
    }
}
