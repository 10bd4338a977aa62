using System.Collections.Generic;

namespace TInsp.Portal.Common
{
    public enum MessageType
    {
        Information,
        Error
    }

    /// <summary>
    /// A message for the user about a report query: an error, or information such as no data.
    /// </summary>
    public class Message
    {
        public MessageType Type;
        public string Text;

        public Message(MessageType type, string text)
        {
            Type = type;
            Text = text;
        }
    }

    public class ReportMessages : List<Message>
    {
    }

    /// <summary>
    /// Who asks the business layer for report data.
    /// </summary>
    public enum DataRequester
    {
        WebForm
    }

    public enum ContentRatingMessageType
    {
        All,
        Blocked
    }
}
