/*
 * Abstract base for e-mail senders: the constructor stores the configuration dictionary and reads
 * an optional test-mode flag from it. Subclasses supply sending and validation of a Message.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using BrariVan.Core.BOM.Notification;

	[Serializable]
	public abstract class EMailProvider {

		private const string _testModeKeyName = "testMode";

		protected NotificationConfigurationDictionary _configurationSettings;
		protected bool _testMode;

		public NotificationConfigurationDictionary ConfigurationSettings {
			get { return _configurationSettings; }
		}

		public EMailProvider(NotificationConfigurationDictionary configurationSettings) {
			_configurationSettings = configurationSettings;

			// A missing "testMode" key, or a value Boolean.Parse rejects such as "yes", leaves
			// test mode false.
			if(_configurationSettings.ContainsKey(_testModeKeyName)) {
				try {
					_testMode = Boolean.Parse(configurationSettings[_testModeKeyName]);
				}
				catch {
					_testMode = false;
				}
			}
		}

		public abstract void SendNotification(Message message);

		public abstract void ValidateMessage(Message message);
	}
}
