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

        public string UserMessage { get; }
    }
}
