using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenvaza.Pathfinder.Services.SettingsService
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// The file sits beside the executing assembly, so the settings follow the install folder.
        /// </summary>
        private string fileName => 
            Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                "Fenvaza.Pathfindef.config.json");

        public bool HasValue(string key)
            => Read().ContainsKey(key);

        public T GetValue<T>(string key) 
            => Read()[key].ToObject<T>();

        public void SetValue<T>(string key, T value)
        {
            // The lock covers Read and Write separately, so two concurrent SetValue calls can each
            // read the old file and one update is lost.
            var configuration = Read();
            // JObject.FromObject only accepts values that serialize to a JSON object; primitives
            // and arrays throw.
            configuration[key] = JObject.FromObject(value);
            Write(configuration);
        }
        private Dictionary<string, JObject> Read()
        {
            lock (this)
            {
                if (File.Exists(fileName))
                {
                    // An empty or "null" file deserializes to null, making callers fail with
                    // NullReferenceException.
                    return JsonConvert.DeserializeObject<Dictionary<string, JObject>>(File.ReadAllText(fileName));
                }
                return new Dictionary<string, JObject>();
            }
        }
        private void Write(Dictionary<string, JObject> config)
        {
            lock (this)
            {
                File.WriteAllText(fileName, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }
    }
}
