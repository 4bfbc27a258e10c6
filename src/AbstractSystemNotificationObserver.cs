using System;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.DataAccess;

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// AbstractSystemNotificationObserver class is the abtract observer for
	/// system notification service.
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCode]
	public abstract class AbstractSystemNotificationObserver
	{
		/// <summary>
		/// Notifies the observers before the messaage is sent.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="message">Notification message.</param>
		public abstract void PreSendNotification(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers after the messaage is sent.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="message">Notification message.</param>
		public abstract void PostSendNotification(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers before the messaage is sent.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="message">Notification message.</param>
		public abstract void PreSendNotification(string engineName, Message message);

		/// <summary>
		/// Notifies the observers after the messaage is sent.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="message">Notification message.</param>
		public abstract void PostSendNotification(string engineName, Message message);

		/// <summary>
		/// Notifies the observers before schedule a notification.
		/// </summary>
		/// <param name="engineName">Notification engine name</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">The scheduled date to send the
		/// notification</param>
		public abstract void PreScheduleNotification(string engineName, Message message, DateTime scheduledDate);

		/// <summary>
		/// Noitifies the obserbers after schedule a notification.
		/// </summary>
		/// <param name="engineName">Notification engine name</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">The scheduled date to send the
		/// notification</param>
		public abstract void PostScheduleNotification(string engineName, Message message, DateTime scheduledDate);

		/// <summary>
		/// Notifies the observers before schedule a notification.
		/// </summary>
		/// <param name="engineType">Notification engine type</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">The scheduled date to send the
		/// notification</param>
		public abstract void PreScheduleNotification(NotificationEngineType engineType, Message message, DateTime scheduledDate);

		/// <summary>
		/// Noitifies the obserbers after schedule a notification.
		/// </summary>
		/// <param name="engineType">Notification engine type</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">The scheduled date to send the
		/// notification</param>
		public abstract void PostScheduleNotification(NotificationEngineType engineType, Message message, DateTime scheduledDate);

		/// <summary>
		/// Notifies the observers before the queued messaage is sent.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public abstract void PreSendQueuedNotification(NotificationEngineType engineType, QueuedMessage queuedMessage);

		/// <summary>
		/// Notifies the observers after the queued messaage is sent.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public abstract void PostSendQueuedNotification(NotificationEngineType engineType, QueuedMessage queuedMessage);

		/// <summary>
		/// Notifies the observers before the queued messaage is sent.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public abstract void PreSendQueuedNotification(string engineName, QueuedMessage queuedMessage);

		/// <summary>
		/// Notifies the observers after the queued messaage is sent.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public abstract void PostSendQueuedNotification(string engineName, QueuedMessage queuedMessage);

		/// <summary>
		/// Notifies the observers that the client-side MAPI mail message is
		/// about to be sent.
		/// </summary>
		/// <param name="message">The mail message.</param>
		/// <param name="mapiProfileName">The MAPI profile name.</param>
		/// <param name="mapiProfilePassword">The MAPI profile password.
		/// </param>
		public abstract void PreSendClientSideMapiMailMessage(Message message, string mapiProfileName, string mapiProfilePassword);

		/// <summary>
		/// Notifies the observers that the client-side MAPI mail message is
		/// sent.
		/// </summary>
		/// <param name="message">The mail message.</param>
		/// <param name="mapiProfileName">The MAPI profile name.</param>
		/// <param name="mapiProfilePassword">The MAPI profile password.
		/// </param>
		public abstract void PostSendClientSideMapiMailMessage(Message message, string mapiProfileName, string mapiProfilePassword);

		/// <summary>
		/// Notifies the observers before the message is validated.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		public abstract void PreValidateMessage(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers after the message is validated.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		public abstract void PostValidateMessage(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers before the message is validated.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		public abstract void PreValidateMessage(string engineName, Message message);

		/// <summary>
		/// Notifies the observers after the message is validated.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		public abstract void PostValidateMessage(string engineName, Message message);

		/// <summary>
		/// Notifies the observers before the message is validated.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		public abstract void PreIsValidMessage(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers after the message is validated.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		public abstract void PostIsValidMessage(NotificationEngineType engineType, Message message);

		/// <summary>
		/// Notifies the observers before the message is validated.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		public abstract void PreIsValidMessage(string engineName, Message message);

		/// <summary>
		/// Notifies the observers after the message is validated.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		public abstract void PostIsValidMessage(string engineName, Message message);

		/// <summary>
		/// Notifies the observers before the notification message is
		/// retrived.
		/// </summary>
		/// <param name="messageId">The message ID.</param>
		public abstract void PreGetNotificationMessage(Int32 messageId);

		/// <summary>
		/// Notifies the observers after the notification message is
		/// retrieved.
		/// </summary>
		/// <param name="messageId">The message ID.</param>
		public abstract void PostGetNotificationMessage(Int32 messageId);

		/// <summary>
		/// Notifies the observers before the template is retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="templateName">The template name.</param>
		/// <param name="recipientType">The recipient type.</param>
		public abstract void PreGetTemplate(DBSession session, string templateName, int recipientType);

		/// <summary>
		/// Notifies the observers after the template is retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="templateName">The template name.</param>
		/// <param name="recipientType">The recipient type.</param>
		public abstract void PostGetTemplate(DBSession session, string templateName, int recipientType);

		/// <summary>
		/// Notifies the observers before the content element groups are
		/// retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PreFindAllContentElementGroupInfos(DBSession session);

		/// <summary>
		/// Notifies the observers after the content element groups are
		/// retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PostFindAllContentElementGroupInfos(DBSession session);

		/// <summary>
		/// Notifies the observers before the content elements are retireved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PreFindAllContentElements(DBSession session);

		/// <summary>
		/// Notifies the observers after the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PostFindAllContentElements(DBSession session);

		/// <summary>
		/// Notifies the observers before the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PreFindContentElementInfosAvailableForSubject(DBSession session);

		/// <summary>
		/// Notifies the observers after the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PostFindContentElementInfosAvailableForSubject(DBSession session);

		/// <summary>
		/// Notifies the observers before the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.
		/// </param>
		public abstract void PreFindContentElementInfosAvailableForSubjectByGroup(DBSession session, int contentElementGroupId);

		/// <summary>
		/// Notifies the observers after the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.
		/// </param>
		public abstract void PostFindContentElementInfosAvailableForSubjectByGroup(DBSession session, int contentElementGroupId);

		/// <summary>
		/// Notifies the observers before the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PreFindContentElementInfosAvailableForBody(DBSession session);

		/// <summary>
		/// Notifies the observers after the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		public abstract void PostFindContentElementInfosAvailableForBody(DBSession session);

		/// <summary>
		/// Notifies the observers before the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.
		/// </param>
		public abstract void PreFindContentElementInfosAvailableForBodyByGroup(DBSession session, int contentElementGroupId);

		/// <summary>
		/// Notifies the observers after the content elements are retrieved.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.
		/// </param>
		public abstract void PostFindContentElementInfosAvailableForBodyByGroup(DBSession session, int contentElementGroupId);
	}
}
