// Stand-in for Unity's engine runtime (UnityEngine): Debug, Application, Time, Screen, Input, JsonUtility, WWW, audio and art assets.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    // Thread-safe: every call writes one line to Console.Out and raises Application.logMessageReceived.
    public static class Debug
    {
        private static readonly object Sync = new object();

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            string stack = exception.StackTrace ?? string.Empty;
            string firstFrame = stack.Split('\n')[0].Trim();
            Write(LogType.Exception, condition, firstFrame.Length > 0 ? condition + " (" + firstFrame + ")" : condition, stack);
        }

        private static void Write(LogType type, object message)
        {
            string condition = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : string.Empty;
            Write(type, condition, prefix + condition, string.Empty);
        }

        private static void Write(LogType type, string condition, string line, string stack)
        {
            lock (Sync)
            {
                Console.Out.WriteLine(type == LogType.Exception ? "Exception: " + line : line);
            }
            Application.RaiseLog(condition, stack, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static void Quit() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception)
            {
                // A failing log listener must not break the caller.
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
        public static int frameCount { get; private set; }

        internal static void Advance(float realDelta, int frame)
        {
            deltaTime = realDelta * timeScale;
            time += deltaTime;
            frameCount = frame;
        }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    // A key pressed by the host is down during the next frame only.
    public static class Input
    {
        private static readonly object Sync = new object();
        private static HashSet<KeyCode> next = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        public static bool GetKeyDown(string name)
        {
            KeyCode key;
            return Enum.TryParse(name, true, out key) && GetKeyDown(key);
        }

        internal static void Press(KeyCode key)
        {
            lock (Sync)
            {
                next.Add(key);
            }
        }

        internal static void BeginFrame()
        {
            lock (Sync)
            {
                down = next;
                next = new HashSet<KeyCode>();
            }
        }

        internal static void EndFrame() => down = new HashSet<KeyCode>();

        internal static void Reset()
        {
            lock (Sync)
            {
                next = new HashSet<KeyCode>();
                down = new HashSet<KeyCode>();
            }
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    // Sends the request for real on another thread; isDone turns true when the answer (or failure) is in.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private volatile bool done;
        private string errorText;
        private string body = string.Empty;
        private byte[] data = new byte[0];

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Send(url, postData, headers));
        }

        public string url { get; }
        public bool isDone => done;
        public string error => done ? errorText : null;
        public string text => done ? body : string.Empty;
        public byte[] bytes => done ? data : new byte[0];
        public override bool keepWaiting => !done;

        private async Task Send(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                }
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                {
                    if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        continue;
                    }
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await Client.SendAsync(request))
                {
                    data = await response.Content.ReadAsByteArrayAsync();
                    body = Encoding.UTF8.GetString(data);
                    if (!response.IsSuccessStatusCode)
                    {
                        errorText = (int) response.StatusCode + " " + response.ReasonPhrase;
                    }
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

        public void Dispose()
        {
        }
    }

    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public sealed class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            Debug.Log("[Sound] " + clip.name);
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }
}
