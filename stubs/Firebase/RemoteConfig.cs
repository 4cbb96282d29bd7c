// Stand-in for Firebase Remote Config: the backend is the file remote-config.json beside the binaries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public enum FetchFailureReason
    {
        Error,
        Throttled
    }

    public sealed class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus { get; internal set; }
        public DateTime FetchTime { get; internal set; }
        public FetchFailureReason LastFetchFailureReason { get; internal set; }
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        private readonly string value;

        internal ConfigValue(string value)
        {
            this.value = value;
        }

        public string StringValue
        {
            get { return value ?? string.Empty; }
        }

        /// <summary>
        /// 0 when the value is not a whole number.
        /// </summary>
        public long LongValue
        {
            get
            {
                long result;
                return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }
    }

    /// <summary>
    /// The file's values count as activated from the start (kept from an earlier launch), so they
    /// win over defaults. FetchAsync reads the file again; ActivateFetched applies what it read.
    /// </summary>
    public static class FirebaseRemoteConfig
    {
        private static readonly object gate = new object();
        private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> activated = ReadBackend() ?? new Dictionary<string, string>();
        private static Dictionary<string, string> fetched;
        private static ConfigInfo info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Success, FetchTime = File.GetLastWriteTimeUtc(BackendPath) };

        private static string BackendPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "remote-config.json"); }
        }

        public static ConfigInfo Info
        {
            get { lock (gate) { return info; } }
        }

        public static IEnumerable<string> Keys
        {
            get { lock (gate) { return activated.Keys.Union(defaults.Keys).ToList(); } }
        }

        public static void SetDefaults(IDictionary<string, object> values)
        {
            lock (gate)
            {
                defaults.Clear();
                foreach (KeyValuePair<string, object> pair in values)
                {
                    defaults[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                }
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (gate)
            {
                string value;
                if (!activated.TryGetValue(key, out value))
                {
                    defaults.TryGetValue(key, out value);
                }
                return new ConfigValue(value);
            }
        }

        /// <summary>
        /// The cache expiration is not used: every call reads the file.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            return Task.Run(() =>
            {
                Dictionary<string, string> values = ReadBackend();
                lock (gate)
                {
                    if (values != null)
                    {
                        fetched = values;
                        info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Success, FetchTime = DateTime.UtcNow };
                    }
                    else
                    {
                        info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Failure, FetchTime = info.FetchTime, LastFetchFailureReason = FetchFailureReason.Error };
                    }
                }
            });
        }

        /// <summary>
        /// False when there is nothing fetched since the last activation.
        /// </summary>
        public static bool ActivateFetched()
        {
            lock (gate)
            {
                if (fetched == null)
                {
                    return false;
                }
                activated = fetched;
                fetched = null;
                return true;
            }
        }

        /// <summary>
        /// The file's top-level members; strings as they are, numbers and others as their JSON text.
        /// Null when the file is missing or unreadable.
        /// </summary>
        private static Dictionary<string, string> ReadBackend()
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(BackendPath)))
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        values[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                    }
                    return values;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[RemoteConfig] cannot read " + BackendPath + ": " + e.Message);
                return null;
            }
        }
    }
}
