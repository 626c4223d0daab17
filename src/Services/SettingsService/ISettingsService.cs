/*
 * A key-value store. Dataset and Results keep each dataset's config under its Id string.
 */
namespace Fenvaza.Pathfinder.Services.SettingsService
{
    public interface ISettingsService
    {

        bool HasValue(string key);
        T GetValue<T>(string key);
        void SetValue<T>(string key ,T value);
    }
}
