/*
 * Carries out the system notification calls in the caller's own process. Each call that takes
 * credentials either resolves a notification engine by name, by building every configured engine
 * and keeping the one whose Name matches, or hands a read to the message, template or content
 * element DAOs. The overrides without credentials pass on the credentials last stored by OnInit or
 * OnReinit, and they wrap each call in the Observer's Pre and Post hooks. Nothing built for a call
 * is kept, so the only state shared between calls is those credentials, the Observer and the
 * disposed flag.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using BrariVan.Core.BOM.Notification;
	using BrariVan.Core.Configuration;
	using BrariVan.Core.Credential;
	using BrariVan.Core.DAO.Notification;
	using BrariVan.Core.DataAccess;
	using BrariVan.Framework.Component;
	using BrariVan.Utility.Common.Logging;

	/// <summary>
	/// The system notification service running in the caller's process: it sends through the
	/// configured notification engines and reads messages, templates and content elements through
	/// the DAOs. The calls without credentials use those given to OnInit and run the observer's
	/// hooks around them.
	/// </summary>
	public class SystemNotificationLocal : SystemNotification, ISystemNotificationSecureDelegator {
		/// <summary>
		/// The component configuration must hold two subsections. notificationEngines has one
		/// parameter per engine, each with providerName and implementationClass attributes.
		/// notificationProviders holds parameters named by those providerName values.
		/// </summary>
		private const string NotificationEngineSectionName = "notificationEngines";
		private const string NotificationProviderSectionName = "notificationProviders";
		private const string ProviderNameAttributeName = "providerName";
		private const string ImplementationClassAttributeName = "implementationClass";

		/// <summary>
		/// Set by OnInit and OnReinit and cleared by Dispose. Every override without credentials
		/// passes this value on, so before OnInit or after Dispose it passes null.
		/// </summary>
		private SecurityCredentials _credentials;
		private bool _isDisposed;

		public SystemNotificationLocal() {
			// Host reports localhost unless it is set, and Port keeps 0 until it is set. In this
			// class both are used only to fill GetInstanceInformation.
			Host = "localhost";
		}

		public override string Host { get; set; }
		public override int Port { get; set; }
		public override AbstractSystemNotificationObserver Observer { get; set; }

		/// <summary>
		/// True from construction until Dispose; nothing sets it back.
		/// </summary>
		public override bool IsRunning {
			get { return !_isDisposed; }
		}

		public override InstanceInformation GetInstanceInformation() {
			InstanceInformation information = new InstanceInformation();
			information.ComponentName = "SystemNotification";
			information.InstanceType = ComponentInstanceType.Local.ToString();
			information.Host = Host;
			information.Port = Port;
			information.IsRunning = IsRunning;
			return information;
		}

		#region Engines

		/// <summary>
		/// Every attribute is copied, including providerName and implementationClass, so the engine
		/// receives those among its settings too.
		/// </summary>
		private static NotificationConfigurationDictionary ToDictionary(ConfigurationParameter parameter) {
			NotificationConfigurationDictionary dictionary = new NotificationConfigurationDictionary();
			foreach(KeyValuePair<string, string> attribute in parameter.Attributes) {
				dictionary.Add(attribute.Key, attribute.Value);
			}
			return dictionary;
		}

		/// <summary>
		/// Creates the engines of the notificationEngines section, each with its provider's
		/// parameter from the notificationProviders section.
		/// </summary>
		private static NotificationEngineCollection CreateNotificationEngines(SecurityCredentials credentials) {
			// Configuration is read anew on every call, so the engines are built from whatever it
			// holds at that moment.
			ConfigurationSection configuration = Configuration;
			ConfigurationSection providers = configuration.GetSubsection(NotificationProviderSectionName);
			List<NotificationEngine> engines = new List<NotificationEngine>();
			foreach(ConfigurationParameter engineParameter in configuration.GetSubsection(NotificationEngineSectionName).Parameters) {
				// An engine whose provider is not found stops the whole build with
				// NotificationProviderConfigurationNotFound, naming that engine's parameter. One
				// bad entry therefore breaks the lookup of every engine.
				ConfigurationParameter providerParameter = providers.GetParameter(engineParameter.GetAttributeValue(ProviderNameAttributeName));
				if(providerParameter == null) {
					throw new SystemNotificationException(SystemNotificationErrorCode.NotificationProviderConfigurationNotFound, engineParameter.Name);
				}
				try {
					// Passing true makes an unknown class name throw instead of giving null. A
					// name that is not assembly-qualified is looked for only in the calling
					// assembly and mscorlib.
					Type engineClass = Type.GetType(engineParameter.GetAttributeValue(ImplementationClassAttributeName), true);
					// The engine class needs a public constructor taking the credentials and two
					// settings dictionaries: the engine's own attributes first, then its
					// provider's. A missing constructor, a constructor that throws, or a class
					// that is not a NotificationEngine all end in the catch below.
					engines.Add((NotificationEngine)Activator.CreateInstance(engineClass, credentials, ToDictionary(engineParameter), ToDictionary(providerParameter)));
				}
				catch(Exception e) {
					Log.Error(e);
					// The original exception is logged and kept as the inner exception, with the
					// engine parameter's name as the error's parameter.
					throw new SystemNotificationException(e, SystemNotificationErrorCode.FailedToCreateNotificationEngine, engineParameter.Name);
				}
			}
			// Engines stay in the order of the notificationEngines section.
			return new NotificationEngineCollection(engines);
		}

		private static NotificationEngine GetNotificationEngine(SecurityCredentials credentials, string engineName) {
			// Every call rebuilds all engines from configuration, so one lookup costs one
			// construction per configured engine and sees configuration changes at once. If two
			// engines share a Name, the one listed first is used.
			NotificationEngine engine = CreateNotificationEngines(credentials).FirstOrDefault(e => e.Name == engineName);
			if(engine == null) {
				throw new SystemNotificationException(SystemNotificationErrorCode.NotificationEngineNotFound, engineName);
			}
			return engine;
		}

		#endregion

		#region ISystemNotificationSecureDelegator

		public int SendNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message) {
			// The enum member's name becomes the engine name, so the engine configured for it must
			// have a Name spelled exactly like the member.
			return SendNotification(credentials, engineType.ToString(), message);
		}

		public int SendNotification(SecurityCredentials credentials, string engineName, Message message) {
			// Returns whatever the engine returns; the overrides below treat it as the message id.
			return GetNotificationEngine(credentials, engineName).SendNotification(message);
		}

		public int ScheduleNotification(SecurityCredentials credentials, string engineName, Message message, DateTime scheduledDate) {
			return GetNotificationEngine(credentials, engineName).ScheduleNotification(message, scheduledDate);
		}

		public int ScheduleNotification(SecurityCredentials credentials, NotificationEngineType engineType, Message message, DateTime scheduledDate) {
			return ScheduleNotification(credentials, engineType.ToString(), message, scheduledDate);
		}

		public void SendQueuedNotification(SecurityCredentials credentials, NotificationEngineType engineType, QueuedMessage queuedMessage) {
			SendQueuedNotification(credentials, engineType.ToString(), queuedMessage);
		}

		public void SendQueuedNotification(SecurityCredentials credentials, string engineName, QueuedMessage queuedMessage) {
			GetNotificationEngine(credentials, engineName).SendQueuedNotification(queuedMessage);
		}

		/// <summary>
		/// Hands the message to the client-side MAPI mail client under the given profile.
		/// </summary>
		public bool SendClientSideMapiMailMessage(SecurityCredentials credentials, Message message, string mapiProfileName, string mapiProfilePassword) {
			// Works apart from the engines and needs neither the configuration nor the
			// credentials. A failed logon returns false without trying to send. The finally logs
			// off whether SendMail returns or throws.
			Mapi.MapiSession mapiSession = new Mapi.MapiSession();
			if(!mapiSession.Logon(mapiProfileName, mapiProfilePassword)) {
				return false;
			}
			try {
				// Only the sender and recipient addresses, the subject and the body are handed
				// over; display names and attachments are not.
				return mapiSession.SendMail(message.FromAddress.Address, message.ToAddresses.Select(a => a.Address).ToArray(), message.Subject, message.Body);
			}
			finally {
				mapiSession.Logoff();
			}
		}

		public void ValidateMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message) {
			ValidateMessage(credentials, engineType.ToString(), message);
		}

		public void ValidateMessage(SecurityCredentials credentials, string engineName, Message message) {
			GetNotificationEngine(credentials, engineName).ValidateMessage(message);
		}

		public bool IsValidMessage(SecurityCredentials credentials, NotificationEngineType engineType, Message message) {
			return IsValidMessage(credentials, engineType.ToString(), message);
		}

		public bool IsValidMessage(SecurityCredentials credentials, string engineName, Message message) {
			return GetNotificationEngine(credentials, engineName).IsValidMessage(message);
		}

		public Message GetNotificationMessage(SecurityCredentials credentials, int messageId) {
			// Unlike the template and content element reads, this one opens its own session from
			// the credentials and disposes it before returning.
			using(DBSession session = DBSession.OpenNew(credentials).Connect()) {
				return MessageDAO.Instance().FindById(session, messageId);
			}
		}

		public Template GetTemplate(SecurityCredentials credentials, DBSession session, string templateName, int recipientType) {
			// The session is handed on, but the DAO reads the cached NotificationData file rather
			// than the database.
			return TemplateDAO.Instance().GetTemplate(session, templateName, recipientType);
		}

		public ContentElementGroupInfoCollection FindAllContentElementGroupInfos(SecurityCredentials credentials, DBSession session) {
			return ContentElementGroupDAO.Instance().FindAllInfos(session);
		}

		public ContentElementCollection FindAllContentElements(SecurityCredentials credentials, DBSession session) {
			return ContentElementDAO.Instance().GetAll(session);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForSubject(SecurityCredentials credentials, DBSession session) {
			return ContentElementDAO.Instance().FindContentElementInfosAvailableForSubject(session);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForSubjectByGroup(SecurityCredentials credentials, DBSession session, int contentElementGroupId) {
			return ContentElementDAO.Instance().FindContentElementInfosAvailableForSubjectByGroup(session, contentElementGroupId);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForBody(SecurityCredentials credentials, DBSession session) {
			return ContentElementDAO.Instance().FindContentElementInfosAvailableForBody(session);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForBodyByGroup(SecurityCredentials credentials, DBSession session, int contentElementGroupId) {
			return ContentElementDAO.Instance().FindContentElementInfosAvailableForBodyByGroup(session, contentElementGroupId);
		}

		#endregion

		#region SystemNotification

		/// <summary>
		/// The same pattern runs through all the overrides below. With no Observer, no hooks run.
		/// Pre runs before the work, and Post runs only after the work returns, so when the work
		/// throws, Post is skipped and the exception reaches the caller. Post hooks get the same
		/// arguments as Pre, not the result.
		/// </summary>
		public override int SendNotification(NotificationEngineType engineType, Message message) {
			if(Observer != null) Observer.PreSendNotification(engineType, message);
			int messageId = SendNotification(_credentials, engineType, message);
			if(Observer != null) Observer.PostSendNotification(engineType, message);
			return messageId;
		}

		public override int SendNotification(string engineName, Message message) {
			if(Observer != null) Observer.PreSendNotification(engineName, message);
			int messageId = SendNotification(_credentials, engineName, message);
			if(Observer != null) Observer.PostSendNotification(engineName, message);
			return messageId;
		}

		public override int ScheduleNotification(string engineName, Message message, DateTime scheduledDate) {
			if(Observer != null) Observer.PreScheduleNotification(engineName, message, scheduledDate);
			int messageId = ScheduleNotification(_credentials, engineName, message, scheduledDate);
			if(Observer != null) Observer.PostScheduleNotification(engineName, message, scheduledDate);
			return messageId;
		}

		public override int ScheduleNotification(NotificationEngineType engineType, Message message, DateTime scheduledDate) {
			if(Observer != null) Observer.PreScheduleNotification(engineType, message, scheduledDate);
			int messageId = ScheduleNotification(_credentials, engineType, message, scheduledDate);
			if(Observer != null) Observer.PostScheduleNotification(engineType, message, scheduledDate);
			return messageId;
		}

		public override void SendQueuedNotification(NotificationEngineType engineType, QueuedMessage queuedMessage) {
			if(Observer != null) Observer.PreSendQueuedNotification(engineType, queuedMessage);
			SendQueuedNotification(_credentials, engineType, queuedMessage);
			if(Observer != null) Observer.PostSendQueuedNotification(engineType, queuedMessage);
		}

		public override void SendQueuedNotification(string engineName, QueuedMessage queuedMessage) {
			if(Observer != null) Observer.PreSendQueuedNotification(engineName, queuedMessage);
			SendQueuedNotification(_credentials, engineName, queuedMessage);
			if(Observer != null) Observer.PostSendQueuedNotification(engineName, queuedMessage);
		}

		public override bool SendClientSideMapiMailMessage(Message message, string mapiProfileName, string mapiProfilePassword) {
			if(Observer != null) Observer.PreSendClientSideMapiMailMessage(message, mapiProfileName, mapiProfilePassword);
			// Post runs whether the mail was sent or the logon failed, since both cases return
			// normally.
			bool sent = SendClientSideMapiMailMessage(_credentials, message, mapiProfileName, mapiProfilePassword);
			if(Observer != null) Observer.PostSendClientSideMapiMailMessage(message, mapiProfileName, mapiProfilePassword);
			return sent;
		}

		public override void ValidateMessage(NotificationEngineType engineType, Message message) {
			if(Observer != null) Observer.PreValidateMessage(engineType, message);
			ValidateMessage(_credentials, engineType, message);
			if(Observer != null) Observer.PostValidateMessage(engineType, message);
		}

		public override void ValidateMessage(string engineName, Message message) {
			if(Observer != null) Observer.PreValidateMessage(engineName, message);
			ValidateMessage(_credentials, engineName, message);
			if(Observer != null) Observer.PostValidateMessage(engineName, message);
		}

		public override bool IsValidMessage(NotificationEngineType engineType, Message message) {
			if(Observer != null) Observer.PreIsValidMessage(engineType, message);
			bool isValid = IsValidMessage(_credentials, engineType, message);
			if(Observer != null) Observer.PostIsValidMessage(engineType, message);
			return isValid;
		}

		public override bool IsValidMessage(string engineName, Message message) {
			if(Observer != null) Observer.PreIsValidMessage(engineName, message);
			bool isValid = IsValidMessage(_credentials, engineName, message);
			if(Observer != null) Observer.PostIsValidMessage(engineName, message);
			return isValid;
		}

		public override Message GetNotificationMessage(int messageId) {
			if(Observer != null) Observer.PreGetNotificationMessage(messageId);
			// Opens the database session with the stored credentials, so this read depends on
			// OnInit having stored them first.
			Message message = GetNotificationMessage(_credentials, messageId);
			if(Observer != null) Observer.PostGetNotificationMessage(messageId);
			return message;
		}

		public override Template GetTemplate(DBSession session, string templateName, int recipientType) {
			if(Observer != null) Observer.PreGetTemplate(session, templateName, recipientType);
			Template template = GetTemplate(_credentials, session, templateName, recipientType);
			if(Observer != null) Observer.PostGetTemplate(session, templateName, recipientType);
			return template;
		}

		public override ContentElementGroupInfoCollection FindAllContentElementGroupInfos(DBSession session) {
			if(Observer != null) Observer.PreFindAllContentElementGroupInfos(session);
			ContentElementGroupInfoCollection infos = FindAllContentElementGroupInfos(_credentials, session);
			if(Observer != null) Observer.PostFindAllContentElementGroupInfos(session);
			return infos;
		}

		public override ContentElementCollection FindAllContentElements(DBSession session) {
			if(Observer != null) Observer.PreFindAllContentElements(session);
			ContentElementCollection elements = FindAllContentElements(_credentials, session);
			if(Observer != null) Observer.PostFindAllContentElements(session);
			return elements;
		}

		public override ContentElementInfoCollection FindContentElementInfosAvailableForSubject(DBSession session) {
			if(Observer != null) Observer.PreFindContentElementInfosAvailableForSubject(session);
			ContentElementInfoCollection infos = FindContentElementInfosAvailableForSubject(_credentials, session);
			if(Observer != null) Observer.PostFindContentElementInfosAvailableForSubject(session);
			return infos;
		}

		public override ContentElementInfoCollection FindContentElementInfosAvailableForSubjectByGroup(DBSession session, int contentElementGroupId) {
			if(Observer != null) Observer.PreFindContentElementInfosAvailableForSubjectByGroup(session, contentElementGroupId);
			ContentElementInfoCollection infos = FindContentElementInfosAvailableForSubjectByGroup(_credentials, session, contentElementGroupId);
			if(Observer != null) Observer.PostFindContentElementInfosAvailableForSubjectByGroup(session, contentElementGroupId);
			return infos;
		}

		public override ContentElementInfoCollection FindContentElementInfosAvailableForBody(DBSession session) {
			if(Observer != null) Observer.PreFindContentElementInfosAvailableForBody(session);
			ContentElementInfoCollection infos = FindContentElementInfosAvailableForBody(_credentials, session);
			if(Observer != null) Observer.PostFindContentElementInfosAvailableForBody(session);
			return infos;
		}

		public override ContentElementInfoCollection FindContentElementInfosAvailableForBodyByGroup(DBSession session, int contentElementGroupId) {
			if(Observer != null) Observer.PreFindContentElementInfosAvailableForBodyByGroup(session, contentElementGroupId);
			ContentElementInfoCollection infos = FindContentElementInfosAvailableForBodyByGroup(_credentials, session, contentElementGroupId);
			if(Observer != null) Observer.PostFindContentElementInfosAvailableForBodyByGroup(session, contentElementGroupId);
			return infos;
		}

		#endregion

		#region Lifecycle

		public override void OnInit(object initData) {
			// An initData that is neither a SecurityCredentials nor null makes the cast throw
			// InvalidCastException and leaves the old credentials in place.
			_credentials = (SecurityCredentials)initData;
		}

		public override void OnReinit(object initData) {
			// Engines are built per call, so the new credentials apply from the next call on
			// without rebuilding anything.
			_credentials = (SecurityCredentials)initData;
		}

		public override void OnRegister() {
		}

		public override void OnRelease() {
		}

		public override void OnDispose() {
			// Dispose does the whole teardown, so disposing by either route has the same effect.
			Dispose();
		}

		public override void Dispose() {
			// No engine or session is held between calls, so clearing the credentials and marking
			// the instance stopped is all there is to release. A second call sets the same values
			// again and changes nothing more.
			_credentials = null;
			_isDisposed = true;
		}

		#endregion
	}
}
