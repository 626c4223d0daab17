/*
 * Reports whether the application is licensed.
 */
namespace Fenvaza.Pathfinder.Services.LicenseService
{
    public interface ILicenseService
    {
        bool IsLicensed { get; }
    }
}
