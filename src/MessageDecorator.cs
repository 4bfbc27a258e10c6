using BrariVan.Core.BOM.Notification;
using BrariVan.Utility.Common;

namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Variety of business rules for modifying a given Message, primarily intended
    /// for use with the various delivery Engines.
    /// </summary>
    public abstract class MessageDecorator : MessageBuilder
    {
        /// <summary>
        /// The Message Builder.
        /// </summary>
        private MessageBuilder _messageBuilder;
        protected MessageBuilder MessageBuilder
        {
            get { return _messageBuilder; }
            set { _messageBuilder = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="messageBuilder">Message Builder.</param>
        public MessageDecorator(MessageBuilder messageBuilder)
        {
            // The wrapped builder is required; a null one fails here rather than at BuildMessage.
            ValueUtility.AssertNotNullObject("messageBuilder", messageBuilder);
            _messageBuilder = messageBuilder;
        }

        /// <summary>
        /// Builds the Message.  Overrides the method defined in MessageBuilder.
        /// </summary>
        /// <returns>
        /// Constructed Message.
        /// </returns>
        override public BrariVan.Core.BOM.Notification.Message BuildMessage() 
        {
            // Pass-through; concrete decorators override BuildMessage and call this to get the
            // inner message first.
            return _messageBuilder.BuildMessage();
        }
    }
}
