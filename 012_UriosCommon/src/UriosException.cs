using System;

namespace UriosCommon
{
    /// <summary>An error with a technical message (Message) and a Dutch one to show the user (UserMessage).</summary>
    public class UriosException : Exception
    {
        public UriosException(string message, string userMessage) : base(message)
        {
            UserMessage = userMessage;
        }

        /// <summary>A message meant for the user, shown as it is.</summary>
        public UriosException(string userMessage) : this(userMessage, userMessage)
        {
        }

        public string UserMessage { get; }
    }
}
