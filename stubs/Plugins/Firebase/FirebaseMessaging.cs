// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): the two static events the game subscribes to.
// No push service is reached, so neither event is raised.
using System;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; set; }
    }

    public class FirebaseMessage
    {
        public string From { get; set; }
    }
}
