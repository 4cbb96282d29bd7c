// Stand-in for Firebase Authentication: local users, anonymous or derived from a Facebook token.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        internal FirebaseUser(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }

        public string UserId { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Always empty and null here; Firebase fills them from the account when it has them.
        /// </summary>
        public string Email { get { return string.Empty; } }
        public Uri PhotoUrl { get { return null; } }

        /// <summary>
        /// An ID token for this user, new on each forced refresh (letters, digits, '-' and '_' only).
        /// </summary>
        public Task<string> TokenAsync(bool forceRefresh)
        {
            lock (this)
            {
                if (token == null || forceRefresh)
                {
                    token = "idt-" + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserId + ":" + Guid.NewGuid().ToString("N")))
                        .TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
                return Task.FromResult(token);
            }
        }

        private string token;
    }

    public class Credential
    {
        internal Credential(string provider, string token)
        {
            Provider = provider;
            Token = token;
        }

        internal string Provider { get; private set; }
        internal string Token { get; private set; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken)
        {
            return new Credential("facebook.com", accessToken);
        }
    }

    public sealed class FirebaseAuth
    {
        private static readonly FirebaseAuth instance = new FirebaseAuth();

        public static FirebaseAuth DefaultInstance
        {
            get { return instance; }
        }

        public Task<FirebaseUser> SignInAnonymouslyAsync()
        {
            return SignIn(new FirebaseUser(Guid.NewGuid().ToString("N").Substring(0, 28), string.Empty));
        }

        /// <summary>
        /// The same token always gives the same user: the id is a digest of provider and token.
        /// </summary>
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            // Any token is accepted unchecked, unlike Firebase, which verifies it with the
            // provider and fails on an invalid one.
            byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(credential.Provider + ":" + credential.Token));
            string uid = Convert.ToHexString(digest).ToLowerInvariant().Substring(0, 28);
            return SignIn(new FirebaseUser(uid, "fb-" + uid.Substring(0, 8)));
        }

        private Task<FirebaseUser> SignIn(FirebaseUser user)
        {
            Console.WriteLine("[Firebase] signed in " + user.UserId);
            return Task.FromResult(user);
        }
    }
}
