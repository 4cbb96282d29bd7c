// Stand-in for Unity's engine runtime (UnityEngine): Debug, Application, Time, Screen, Input, JsonUtility, WWW, audio and art assets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Thread-safe: each call writes one line to Console.Out and raises Application.logMessageReceived.
    public static class Debug
    {
        private static readonly object Sync = new object();
        public static void Log(object message) => Write(LogType.Log, string.Empty, message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", message);
        public static void LogError(object message) => Write(LogType.Error, "Error: ", message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Empty, string.Format(format, args));

        // The line carries the exception's first stack frame; the event gets the whole trace.
        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stack = exception.StackTrace ?? string.Empty;
            string frame = stack.Split('\n')[0].Trim();
            Write(LogType.Exception, "Exception: " + condition + (frame.Length > 0 ? " (" + frame + ")" : string.Empty), condition, stack);
        }

        private static void Write(LogType type, string prefix, object message)
        {
            string condition = message == null ? "Null" : message.ToString();
            Write(type, prefix + condition, condition, string.Empty);
        }

        private static void Write(LogType type, string line, string condition, string stack)
        {
            lock (Sync)
                Console.Out.WriteLine(line);
            Application.RaiseLog(condition, stack, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        /// <summary>
        /// Only raises quitting. Unity then shuts the player down, but here the process keeps
        /// running and code after the call still runs.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        // The value named by the UI culture's language in English (ko-KR gives Korean), else Unknown.
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                SystemLanguage language;
                string name = (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName;
                return Enum.TryParse(name, out language) ? language : SystemLanguage.Unknown;
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception)
            {
                // A failing log listener must not break the code that logged.
            }
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            quitting = null;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float realDelta)
        {
            deltaTime = realDelta * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = 0;
            timeScale = 1f;
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // A key pressed by the host is down during the next frame only.
    public static class Input
    {
        private static HashSet<KeyCode> next = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// Only KeyCode member names match, ignoring case. An unknown name gives false here, unlike
        /// Unity, which throws an ArgumentException.
        /// </summary>
        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            return Enum.TryParse(name, true, out key) && GetKeyDown(key);
        }

        internal static void Press(KeyCode key) => next.Add(key);

        internal static void BeginFrame()
        {
            down = next;
            next = new HashSet<KeyCode>();
        }

        internal static void EndFrame() => down = new HashSet<KeyCode>();

        internal static void Reset() => next = down = new HashSet<KeyCode>();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json fills public fields and public properties but not private fields marked
        /// SerializeField. Unity's JsonUtility fills serialized fields only, those private ones
        /// included.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    // Sends the request for real on another thread; isDone turns true once the answer or failure is in.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private volatile bool done;
        private string errorText;
        private string body = string.Empty;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Task.Run(() => Send(url, postData, headers));
        }

        public bool isDone => done;
        public string error => done ? errorText : null;
        public string text => done ? body : string.Empty;
        public override bool keepWaiting => !done;

        // The request holds nothing native here, so there is nothing to release.
        public void Dispose()
        {
        }

        // Content-Type goes on the content; Content-Length is computed by HttpClient, not copied.
        private async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                    request.Content = new ByteArrayContent(postData);
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await Client.SendAsync(request))
                {
                    body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        errorText = (int) response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorText = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Only the name is kept: length, channels, frequency and stream are ignored, and the clip
        /// holds no sample data, unlike a Unity clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>
        /// A non-null clip is only logged by name here, and no sound plays as it would in Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null)
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            else
                Debug.Log("[Sound] " + clip.name);
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }
}
