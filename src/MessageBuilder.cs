using BrariVan.Core.BOM.Notification;
using BrariVan.Utility.Common;

namespace BrariVan.Core.SystemNotification
{
    /// <summary>    
    /// Defines interface and common functionality that supports building a message
    /// object in a variety of ways.
    /// </summary>
    public abstract class MessageBuilder
    {
	    /// <summary>    
	    /// Build and return the Message.
	    /// </summary>
	    /// <returns>The built message.</returns>
	    public abstract Message BuildMessage ();

	    /// <summary>
	    /// Constructor.
	    /// </summary>
	    public MessageBuilder()
	    {
	    }
    }
}
