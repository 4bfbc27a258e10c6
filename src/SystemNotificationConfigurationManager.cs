#region Namespace Imports

using System.Diagnostics;
using System.Web.Services;
using BrariVan.Core.Configuration;

#endregion

namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Manages all subcomponent configurations.
    /// </summary>
    [DebuggerNonUserCode]
    public class SystemNotificationConfigurationManager
    {
        #region Private fields

        /// <summary>
        /// Both fields are created lazily on first access and then reused for the life of this
        /// manager.
        /// </summary>
        private ComponentDeploymentSpec _componentDeploymentSpec;
        private OtherSystemNotificationConfiguration _otherSystemNotificationConfiguration;

        #endregion
        #region Public Properties
        /// <summary>
        /// Gets the NotificationMonitor component configuration.
        /// </summary>
        public NotificationMonitorConfiguration NotificationMonitorConfiguration
        {
            // Each access builds a new handler that reloads from configuration, so changes made on
            // one returned instance are not seen through the next access; keep one reference while
            // editing and saving.
            get { return new NotificationMonitorConfiguration(); }
        }

        /// <summary>
        /// Gets the Smtp configuration.
        /// </summary>
        public SmtpConfiguration SmtpConfiguration
        {
            get { return new SmtpConfiguration(); }
        }

        /// <summary>
        /// Gets the general configuration for all message lots.
        /// </summary>
        public GeneralConfiguration GeneralConfiguration
        {
            get { return new GeneralConfiguration(); }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Class constructor
        /// Internal, since this is a singleton class.
        /// </summary>
        internal SystemNotificationConfigurationManager() { }

        #endregion

        #region Public properties
        /// <summary>
        /// Gets the component deployment spec.
        /// </summary>
        public virtual ComponentDeploymentSpec DeploymentSpec
        {
            get
            {
                // Not thread-safe: concurrent first access may create two instances, the last one
                // winning.
                if (_componentDeploymentSpec == null)
                {
                    _componentDeploymentSpec =
                        new ComponentDeploymentSpec("BrariVan.Core.SystemNotification");
                }

                return _componentDeploymentSpec;
            }
        }

        /// <summary>
        /// Gets the other system notification configuration.
        /// </summary>
        public virtual OtherSystemNotificationConfiguration OtherConfiguration
        {
            get
            {
                if (_otherSystemNotificationConfiguration == null)
                {
                    _otherSystemNotificationConfiguration =
                        new OtherSystemNotificationConfiguration();
                }

                return _otherSystemNotificationConfiguration;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Saves the changes to the configuration file.
        /// </summary>
        public void SaveConfiguration(ConfigurationSection componentRootSection)
        {
            // Save the changes
            RampComponentConfiguration.SaveComponentConfiguration("BrariVan.Core.SystemNotification", componentRootSection);
        }

        #endregion
    }
}
