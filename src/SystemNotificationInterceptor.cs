using System;
using System.Diagnostics;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// This class forwards the system notification calls, together with the
	/// stored security credentials, to the secure delegator.
	/// </summary>
	[DebuggerNonUserCode]
	public class SystemNotificationInterceptor : SystemNotification
	{
		/// <summary>
		/// Set only by OnInit and cleared by Dispose; shared by all forwarded calls on this
		/// instance.
		/// </summary>
		private SecurityCredentials _credentials;
		private AbstractSystemNotificationObserver _observer;
		/// <summary>
		/// Static, so it throttles release warnings process-wide rather than per instance.
		/// </summary>
		private static bool _logOnReleaseError = true;
		private static bool _logOnDisposeError = true;

		/// <summary>
		/// Gets or sets the reference to the
		/// System Notification Secure Delegator.
		/// </summary>
		public ISystemNotificationSecureDelegator SecureDelegator { get; set; } = new SystemNotificationLocal();

		/// <summary>
		/// Host System Notification service is running on.
		/// Intentionally not supported.
		/// </summary>
		public override string Host
		{
			get
			{
				// The interceptor has no endpoint of its own; callers get this fixed text, and
				// assignments are discarded.
				return "N/A";
			}
			set
			{
			}
		}

		/// <summary>
		/// Port System Notification service is listening to.
		/// Intentionally not supported.
		/// </summary>
		public override int Port
		{
			get
			{
				// -1 marks the port as not applicable; setting it has no effect.
				return -1;
			}
			set
			{
			}
		}

		/// <summary>
		/// Takes a Notification object and sends it using notification engine.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="message">Notification message.</param>
		/// <returns>Return the ID of the message being sent.</returns>
		public override Int32 SendNotification(NotificationEngineType engineType, Message message)
		{	// Single sign-on.
			// Every forwarding method passes the credentials stored by OnInit, so callers never
			// supply credentials themselves. OnInit must run before any of these calls, or null
			// credentials are passed on.
			Int32 messageId = SecureDelegator.SendNotification(_credentials, engineType, message);

			return messageId;
		}

		/// <summary>
		/// Takes a Notification object and sends it using notification engine.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="message">Notification message.</param>
		/// <returns>Return the ID of the message being sent.</returns>
		public override Int32 SendNotification(String engineName,
			Message message)
		{	// Single sign-on.
			Int32 messageId = SecureDelegator.SendNotification(_credentials,
				engineName, message);

			return messageId;
		}

		/// <summary>
		/// Takes a Notification object and schedules it to be sent by a notification
		/// engine at a specified date/time.
		/// </summary>
		/// <param name="engineName">Notification engine name</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">Date/time to send the notification</param>
		/// <returns>Return the ID of the message scheduled to be sent</returns>
		public override Int32 ScheduleNotification(String engineName,
			Message message, DateTime scheduledDate)
		{	// Single sign-on.
			Int32 messageId = SecureDelegator.ScheduleNotification(_credentials, engineName,
				message, scheduledDate);

			return messageId;
		}

		/// <summary>
		/// Takes a Notification object and schedules it to be sent by a notification
		/// engine at a specified date/time.
		/// </summary>
		/// <param name="engineType">Notification engine type</param>
		/// <param name="message">Notification message</param>
		/// <param name="scheduledDate">Date/time to send the notification</param>
		/// <returns>Returns the ID of the message scheduled to be sent</returns>
		public override Int32 ScheduleNotification(
			NotificationEngineType engineType, Message message, DateTime scheduledDate)
		{	// Single sign-on.
			Int32 messageId = SecureDelegator.ScheduleNotification(_credentials, engineType,
				message, scheduledDate);

			return messageId;
		}
		
		/// <summary>
		/// Takes a QueuedMessage object and sends it using notification engine.
		/// </summary>
		/// <param name="engineType">Notification engine type.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public override void SendQueuedNotification(
			NotificationEngineType engineType, QueuedMessage queuedMessage)
		{	// Single sign-on.
			SecureDelegator.SendQueuedNotification(_credentials, engineType,
				queuedMessage);
		}

		/// <summary>
		/// Takes a QueuedMessage object and sends it using notification engine.
		/// </summary>
		/// <param name="engineName">Notification engine name.</param>
		/// <param name="queuedMessage">Queued message.</param>
		public override void SendQueuedNotification(String engineName,
			QueuedMessage queuedMessage)
		{	// Single sign-on.
			SecureDelegator.SendQueuedNotification(_credentials, engineName,
				queuedMessage);
		}

		/// <summary>
		/// Sends a MAPI mail message.
		/// </summary>
		/// <param name="message">The mail message.</param>
		/// <param name="mapiProfileName">The MAPI profile name.</param>
		/// <param name="mapiProfilePassword">The MAPI profile password.
		/// </param>
		/// <returns>True if mail sent, false otherwise.</returns>
		public override Boolean SendClientSideMapiMailMessage(Message message,
			String mapiProfileName, String mapiProfilePassword)
		{	// Single sign-on.
			// The MAPI profile password travels to the delegator alongside the stored credentials;
			// this method does nothing else with it.
			Boolean sent = SecureDelegator.SendClientSideMapiMailMessage(
				_credentials, message, mapiProfileName, mapiProfilePassword);
			
			return sent;
		}
		
		/// <summary>
		/// Validates the message.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		public override void ValidateMessage(NotificationEngineType engineType,
			Message message)
		{	// Single sign-on.
			SecureDelegator.ValidateMessage(_credentials, engineType, message);
		}

		/// <summary>
		/// Validates the message.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		public override void ValidateMessage(String engineName, Message message)
		{	// Single sign-on.
			SecureDelegator.ValidateMessage(_credentials, engineName, message);
		}

		/// <summary>
		/// Checks if the message is valid.
		/// </summary>
		/// <param name="engineType">The engine type.</param>
		/// <param name="message">The message.</param>
		/// <returns>True if the message is valid, false otherwise.</returns>
		public override Boolean IsValidMessage(NotificationEngineType engineType,
			Message message)
		{	// Single sign-on.
			Boolean valid = SecureDelegator.IsValidMessage(_credentials, engineType,
				message);
			
			return valid;
		}

		/// <summary>
		/// Checks if the message is valid.
		/// </summary>
		/// <param name="engineName">The engine name.</param>
		/// <param name="message">The message.</param>
		/// <returns>True if the message is valid, false otherwise.</returns>
		public override Boolean IsValidMessage(String engineName, Message message)
		{	// Single sign-on.
			Boolean valid = SecureDelegator.IsValidMessage(_credentials, engineName,
				message);
		
			return valid;
		}

		/// <summary>
		/// Gets the notification message.
		/// </summary>
		/// <param name="messageId">The message ID.</param>
		/// <returns>The notification message.</returns>
		public override Message GetNotificationMessage(Int32 messageId)
		{	// Single sign-on.
			Message message = SecureDelegator.GetNotificationMessage(_credentials, messageId);

			return message;
		}

		/// <summary>
		/// Gets the template.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="templateName">The template name.</param>
		/// <param name="recipientType">The recipient type.</param>
		/// <returns>The template.</returns>
		public override Template GetTemplate(DBSession session,
			string templateName, int recipientType)
		{	// Single sign-on.
			Template template = SecureDelegator.GetTemplate(_credentials, session,
				templateName, recipientType);

			return template;
		}

		/// <summary>
		/// Finds all content element groups.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <returns>The content element groups.</returns>
		public override ContentElementGroupInfoCollection FindAllContentElementGroupInfos(
			DBSession session)
		{	// Single sign-on.
			ContentElementGroupInfoCollection groups = SecureDelegator.FindAllContentElementGroupInfos(
				_credentials, session);

			return groups;
		}

		/// <summary>
		/// Finds all content elements.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <returns>The content elements.</returns>
		public override ContentElementCollection FindAllContentElements(
			DBSession session)
		{	// Single sign-on.
			ContentElementCollection elements = SecureDelegator.FindAllContentElements(
				_credentials, session);

			return elements;
		}

		/// <summary>
		/// Finds all content element infos available for using in subject.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <returns>The content elements.</returns>
		public override ContentElementInfoCollection FindContentElementInfosAvailableForSubject(DBSession session)
		{	// Single sign-on.
			ContentElementInfoCollection infos = SecureDelegator.FindContentElementInfosAvailableForSubject(
				_credentials, session);

			return infos;
		}

		/// <summary>
		/// Finds all content element infos available for using in subject for a
		/// content element group.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.</param>
		/// <returns>The content elements.</returns>
		public override ContentElementInfoCollection FindContentElementInfosAvailableForSubjectByGroup(DBSession session, int contentElementGroupId)
		{	// Single sign-on.
			ContentElementInfoCollection infos = SecureDelegator.FindContentElementInfosAvailableForSubjectByGroup(
				_credentials, session, contentElementGroupId);

			return infos;
		}

		/// <summary>
		/// Finds all content element infos available for using in body.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <returns>The content elements.</returns>
		public override ContentElementInfoCollection FindContentElementInfosAvailableForBody(DBSession session)
		{	// Single sign-on.
			ContentElementInfoCollection infos = SecureDelegator.FindContentElementInfosAvailableForBody(
				_credentials, session);

			return infos;
		}

		///  <summary>
		/// Finds content element infos available for using in body for a
		/// content element group.
		/// </summary>
		/// <param name="session">The DB session.</param>
		/// <param name="contentElementGroupId">The content element group ID.</param>
		/// <returns>The content elements.</returns>
		public override ContentElementInfoCollection FindContentElementInfosAvailableForBodyByGroup(DBSession session, int contentElementGroupId)
		{	// Single sign-on.
			ContentElementInfoCollection infos = SecureDelegator.FindContentElementInfosAvailableForBodyByGroup(
				_credentials, session, contentElementGroupId);

			return infos;
		}

		/// <summary>
		/// Called to initialize the instance of the service.
		/// </summary>
		/// <param name="initData">Initialization data.</param>
		public override void OnInit(object initData)
		{
			// The cast throws InvalidCastException unless initData is a SecurityCredentials. A
			// null initData passes the cast and leaves every later forwarded call with null
			// credentials.
			_credentials = (SecurityCredentials) initData;
		}

		/// <summary>
		/// Called to re-initialize the instance of the service.
		/// </summary>
		/// <param name="initData">Initialization data.</param>
		public override void OnReinit(object initData)
		{
			// OnReinit passes initData to the delegator but never replaces _credentials, so the
			// credentials stored by OnInit stay in use after a re-init.
			if (SecureDelegator != null)
				SecureDelegator.OnReinit(initData);
		}

		/// <summary>
		/// Called to dispose the instance of the service.
		/// </summary>
		public override void OnDispose()
		{
			// The pool's dispose hook and IDisposable share one path, so both clear the same
			// state.
			Dispose();
		}

		/// <summary>
		/// Called when the service instance is registered to the server and
		/// added to the pool.
		/// </summary>
		public override void OnRegister()
		{
			// Registration may happen before the delegator is assigned, so a missing delegator is
			// skipped rather than treated as an error.
			if (SecureDelegator != null)
				SecureDelegator.OnRegister();
		}
		
		/// <summary>
		/// Called when the service instance is about the be released by the
		/// server.
		/// </summary>
		public override void OnRelease()
		{	// Notify target object.
			// Every call goes through SecureDelegator, with no null check, but the exception is
			// caught here, so a release after Dispose has cleared the delegator is only logged,
			// never thrown.
			try
			{
				SecureDelegator.OnRelease();
				// Re-arms the warning after a successful release, so the next failure after a
				// recovery is logged again.
				_logOnReleaseError = true;
			}
			catch (Exception x)
			{
				// The flag is static, so it is shared by every interceptor instance: once one
				// release fails, repeated failures from any instance stay silent until some
				// release succeeds.
				if (_logOnReleaseError)
				{
					Log.Warn(SystemNotificationInterceptor.ServiceLoggingCategory,
						"Problems releasing Secure Delegator. Details: " + x.Message);
					_logOnReleaseError = false;
				}

			}
		}

		/// <summary>
		/// Releases the resources owned by this object.
		/// </summary>
		public override void Dispose()
		{
			try
			{
				if (SecureDelegator != null)
				{
					SecureDelegator.OnDispose();
					// Only a successful dispose re-arms the warning. A dispose with no delegator
					// leaves the flag as it was.
					_logOnDisposeError = true;
				}
			}
			catch (Exception x)
			{
				// Static like the release flag: one warning covers a run of dispose failures
				// across all instances, until a dispose succeeds.
				if (_logOnDisposeError)
				{
					Log.Warn(SystemNotificationInterceptor.ServiceLoggingCategory,
						"Problems disposing Secure Delegator. Details: " + x.Message);
					_logOnDisposeError = false;
				}
			}
			finally
			{
				// Runs whether or not OnDispose threw, so a disposed interceptor never keeps the
				// delegator, the credentials or the observer. Any later forwarding call then
				// throws on the null delegator.
				SecureDelegator = null;
				_credentials = null;
				_observer = null;
			}
		}

		/// <summary>
		/// Retrieves the instance information.
		/// </summary>
		/// <returns>The service information.</returns>
		public override Framework.Component.InstanceInformation GetInstanceInformation()
		{
			// Unlike the lifecycle hooks, this has no null check and throws once Dispose has
			// cleared the delegator.
			return SecureDelegator.GetInstanceInformation();
		}

		/// <summary>
		/// Gets if the service is running.
		/// </summary>
		public override bool IsRunning
		{
			get
			{
				// Also throws after Dispose, so IsRunning cannot be used to probe a disposed
				// instance.
				return SecureDelegator.IsRunning;
			}
		}

		/// <summary>
		/// Gets or sets the system notification observers.
		/// </summary>
		public override AbstractSystemNotificationObserver Observer
		{
			get
			{
				return _observer;
			}
			set
			{
				// The observer is only stored here; none of the forwarding methods in this class
				// call its Pre or Post hooks.
				_observer = value;
			}
		}
	}
}
