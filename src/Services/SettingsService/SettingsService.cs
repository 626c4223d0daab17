/*
 * Stores key/value settings as a JSON object in a file beside the executing assembly, reading the
 * whole file on every query and rewriting it whole on every set.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenvaza.Pathfinder.Services.SettingsService
{
    public class SettingsService : ISettingsService
    {
        private string fileName => 
            Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                "Fenvaza.Pathfindef.config.json");

        public bool HasValue(string key)
            => Read().ContainsKey(key);

        /// <summary>
        /// Indexing a missing key throws KeyNotFoundException from the dictionary, so callers can
        /// check HasValue first.
        /// </summary>
        public T GetValue<T>(string key) 
            => Read()[key].ToObject<T>();

        public void SetValue<T>(string key, T value)
        {
            // The lock covers Read and Write together, so two concurrent SetValue calls cannot
            // both read the old file and lose one update.
            lock (this)
            {
                var configuration = Read();
                // JToken.FromObject takes objects, primitives and arrays alike.
                configuration[key] = JToken.FromObject(value);
                Write(configuration);
            }
        }
        private Dictionary<string, JToken> Read()
        {
            lock (this)
            {
                // A missing file reads as an empty dictionary, so HasValue returns false and the
                // first SetValue creates the file.
                if (File.Exists(fileName))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(fileName));
                }
                return new Dictionary<string, JToken>();
            }
        }
        private void Write(Dictionary<string, JToken> config)
        {
            // Monitor locks are re-entrant, so Read and Write taking lock(this) again inside
            // SetValue's lock does not block.
            lock (this)
            {
                File.WriteAllText(fileName, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
        }
    }
}
