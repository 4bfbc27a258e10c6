/*
 * Exposes two notification monitor settings, the send timeout and the message block size, stored
 * as attributes of the monitoringCycle parameter in the NotificationMonitor configuration section.
 * Getters parse the loaded section on every read and fall back to a default with a warning.
 * Setters write straight into that section and raise an update flag. SaveChangesCore later copies
 * each flagged value into the latest root section by reading it back through its getter.
 */
using System;
using BrariVan.Core.Configuration;
using BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// This class provides configuration defintion for the Notification Monitor service.
	/// </summary>
	public class NotificationMonitorConfiguration : ConfigurationDataHandler
	{
		//configuration section name
		private const string NotificationMonitorSectionName = "NotificationMonitor";
		private const string MonitorCycleParameterName = "monitoringCycle";
		private const string MonitorSendTimeoutAttributeName = "sendTimeoutMinutes";
        private const string MonitorMessageBlockSizeAttributeName = "messageBlockSize";

        /// <summary>
        /// Defaults returned whenever the attribute is missing or is not an integer: 30 minutes and
        /// 100 messages.
        /// </summary>
        private const int DefaultSendTimeoutMinutes = 30;
        private const int DefaultMessageBlockSize = 100;

	    /// <summary>
	    /// Subsection loaded once by the constructor; getters and setters both work on this copy,
	    /// not on the section passed to SaveChangesCore.
	    /// </summary>
	    private ConfigurationSection _notificationMonitorConfig;

		/// <summary>
		/// The number of minutes the Notification Monitor will wait before attempting to resend a message.
		/// </summary>
		public int SendTimeoutMinutes
		{
			get
			{
				int sendTimeoutMinutes = DefaultSendTimeoutMinutes;
			    // Appears in the warning only when reading the attribute itself throws; otherwise
			    // the text actually read is logged.
			    string sendTimeoutMinutesString = "N/A";
                try
                {
                    sendTimeoutMinutesString =
                       _notificationMonitorConfig.GetAttributeValue(MonitorCycleParameterName,
                                                                    MonitorSendTimeoutAttributeName);
                    // Any value Int32.Parse accepts is returned unchecked, so "-5" yields -5,
                    // while "abc" or a null value throws and the catch returns 30.
                    sendTimeoutMinutes = Int32.Parse(sendTimeoutMinutesString);
                }
				catch (Exception)
                {
                    Log.Warn(string.Format("Invalid send timeout value: {0}. Using default value: {1}", sendTimeoutMinutesString, DefaultSendTimeoutMinutes));
				}

				return sendTimeoutMinutes;
			}
			set
			{
				_notificationMonitorConfig.SetParameterAttributeValue(MonitorCycleParameterName, MonitorSendTimeoutAttributeName, value.ToString());
				// The flag key is the attribute name, which SaveChangesCore checks to decide
				// whether to copy this attribute.
				ConfigurationUpdateFlags[MonitorSendTimeoutAttributeName] = true;
			}
		}

        /// <summary>
        /// Number of messages to process at a time in a processing cycle.
        /// </summary>
        public int MessageBlockSize
        {
            get
            {
                int messageBlockSize = DefaultMessageBlockSize;
                string messageBlockSizeString = "N/A";
                try
                {
                    messageBlockSizeString =
                       _notificationMonitorConfig.GetAttributeValue(MonitorCycleParameterName,
                                                                    MonitorMessageBlockSizeAttributeName);
                    // Same rule as the timeout: "250" yields 250, while unparsable or missing text
                    // yields 100.
                    messageBlockSize = Int32.Parse(messageBlockSizeString);
                }
                catch (Exception)
                {
                    Log.Warn(string.Format("Invalid message block size: {0}. Using default value: {1}", messageBlockSizeString, DefaultMessageBlockSize));
                }

                return messageBlockSize;
            }
            set
            {
                _notificationMonitorConfig.SetParameterAttributeValue(MonitorCycleParameterName, MonitorMessageBlockSizeAttributeName, value.ToString());
                ConfigurationUpdateFlags[MonitorMessageBlockSizeAttributeName] = true;
            }
        }

		#region Ctor
		/// <summary>
		/// The class constructor.
		/// </summary>
		internal NotificationMonitorConfiguration() : base(typeof(SystemNotification).Namespace)
		{
			_notificationMonitorConfig = ComponentRootSection.GetSubsection(NotificationMonitorSectionName);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the default configuration values for the system notification monitor component.
		/// </summary>
		/// <returns>Returns The system notification configuration component with the deault values.</returns>
		public override ConfigurationDataHandler GetDefaultValues()
		{
			NotificationMonitorConfiguration config = new NotificationMonitorConfiguration();
			// The returned instance is built fresh by the constructor, loading its own subsection,
			// and then passed through the base class's RestoreDefaultValues.
			config.RestoreDefaultValues();
			return config;
		}

		#endregion

		#region Protected Methods

		protected override void SaveChangesCore(ConfigurationSection latestComponentRootSection)
		{
			ConfigurationSection notificationMonitorSection = latestComponentRootSection.GetSubsection(NotificationMonitorSectionName);

			if (ConfigurationUpdateFlags[MonitorSendTimeoutAttributeName])
			{
				// Reading back through the getter works because the setter already wrote the value
				// into the loaded section; for example, setting 45 stores "45", which is parsed
				// here to 45 and written again as "45" into the latest section.
				notificationMonitorSection.SetParameterAttributeValue(MonitorCycleParameterName, MonitorSendTimeoutAttributeName, SendTimeoutMinutes.ToString());
			}

            if (ConfigurationUpdateFlags[MonitorMessageBlockSizeAttributeName])
            {
                notificationMonitorSection.SetParameterAttributeValue(MonitorCycleParameterName, MonitorMessageBlockSizeAttributeName, MessageBlockSize.ToString());
            }
		}
		#endregion
	}
}
