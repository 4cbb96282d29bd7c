// Stand-in for the Facebook SDK for Unity: a local user logs in at once, granting what is asked.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions.ToList();
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        private sealed class LoginResult : ILoginResult
        {
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// onHideUnity is never called here; the Facebook SDK calls it when its dialogs hide or
        /// show the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            Console.WriteLine("[Facebook] initialized");
            onInitComplete();
        }

        public static void ActivateApp()
        {
            Console.WriteLine("[Facebook] app activated");
        }

        /// <summary>
        /// Logs in a new local user (numeric id) with exactly these permissions.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // No dialog and no cancel or error: each call logs in a new user, unlike the Facebook
            // SDK.
            Random random = new Random();
            string userId = "10" + random.NextInt64(1000000000000L, 9999999999999L);
            string token = "EAA" + Guid.NewGuid().ToString("N") + userId;
            AccessToken.CurrentAccessToken = new AccessToken(token, userId, permissions);
            Console.WriteLine("[Facebook] logged in " + userId);
            if (callback != null)
            {
                callback(new LoginResult());
            }
        }
    }
}
