// Stand-in for Firebase Cloud Messaging: a local registration token, and Deliver for the push server.
using System;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string From { get; internal set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; private set; }
    }

    public static class FirebaseMessaging
    {
        private static readonly object gate = new object();
        private static readonly string token = "fcm-" + Guid.NewGuid().ToString("N");
        private static EventHandler<MessageReceivedEventArgs> messageReceived;

        /// <summary>
        /// A new subscriber is handed this device's registration token at once; the token never
        /// changes, so there is nothing to raise later.
        /// </summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { value(null, new TokenReceivedEventArgs(token)); }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { lock (gate) { messageReceived += value; } }
            remove { lock (gate) { messageReceived -= value; } }
        }

        /// <summary>
        /// Plays the push server: raises MessageReceived with a message sent by <paramref name="from"/>.
        /// </summary>
        public static void Deliver(string from)
        {
            EventHandler<MessageReceivedEventArgs> handlers;
            lock (gate) { handlers = messageReceived; }
            if (handlers != null)
            {
                handlers(null, new MessageReceivedEventArgs(new FirebaseMessage { From = from }));
            }
        }
    }
}
