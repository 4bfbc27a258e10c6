using BrariVan.Core.BOM.Notification;

namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Concrete decorator for truncating a message body to a specified length.
    /// </summary>
    public class TruncationDecorator : MessageDecorator
    {
        public int MaxMessageLength
        {
            get { return _maxMessageLength; }
            set { _maxMessageLength = value; }
        }

        /// <summary>
        /// 160 applies only if no constructor set a value; the only constructor always
        /// overwrites it.
        /// </summary>
        private int _maxMessageLength = 160;

        /// <summary>
        /// Constructor.        
        /// </summary>
        /// <param name="messageBuilder">Message Builder.</param>
        /// <param name="maxMessageLength">Maximum message length.</param>
        public TruncationDecorator(MessageBuilder messageBuilder, int maxMessageLength)
            : base(messageBuilder)
        {
            _maxMessageLength = maxMessageLength;
        }

        /// <summary>
        /// Truncates message.
        /// </summary>
        /// <returns>Message with truncated message body.</returns>
        override public Message BuildMessage()
        {
            Message message = base.BuildMessage();
            
            //new message is longer than the max
            bool truncateMessage = message.Body != null && message.Body.Length > _maxMessageLength;

            if(truncateMessage)
            {
                message.Body = message.Body.Substring(0, _maxMessageLength);
            }

            return message;
        }
    }
}
