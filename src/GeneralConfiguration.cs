using System;
using BrariVan.Core.Configuration;

namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Class that defines a data handler for configuration settings that are common to all message lots.  
    /// </summary>
    public class GeneralConfiguration : ConfigurationDataHandler
    {
        #region Private Read-Only Fields
        /// <summary>
        /// Section name for message attachment parameters
        /// </summary>
        private const string MessageAttachmentRulesSectionName = "messageAttachmentRules";

        /// <summary>
        /// Parameter name for removing attachments after successful send
        /// </summary>
        private const string RemoveAttachmentsAfterSuccessfulSendParameterName = "removeAttachmentsAfterSuccessfulSend";

        /// <summary>
        ///Parameter name for removing attachments after a failed send
        /// </summary>
        private const string RemoveAttachmentsAfterFailedSendParameterName = "removeAttachmentsAfterFailedSend";

        #endregion

        #region Private Fields
        /// <summary>
        /// Flag indicating if the attachments should be removed when a message has been successfully sent.
        /// </summary>
        private bool _removeAttachmentsAfterSuccessfulSend;

        /// <summary>
        /// Flag indicating if the attachments should be removed when the send attempt has failed and there are no more 
        /// retries remaining.
        /// </summary>
        private bool _removeAttachmentsAfterFailedSend;
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets/sets the flag indicating if the attachments should be removed when a message has been successfully sent.
        /// </summary>
        public bool RemoveAttachmentsAfterSuccessfulSend
        {
            get { return _removeAttachmentsAfterSuccessfulSend; }
            set
            {
                if (_removeAttachmentsAfterSuccessfulSend != value)
                {
                    _removeAttachmentsAfterSuccessfulSend = value;

                    // Raising the flag only on a real change keeps SaveChangesCore from rewriting
                    // a value that was never touched.
                    ConfigurationUpdateFlags[_removeAttachmentsAfterSuccessfulSendFlag] = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating if the attachments should be removed when the send attempt has failed and there are no more 
        /// retries remaining.
        /// </summary>
        public bool RemoveAttachmentsAfterFailedSend
        {
            get { return _removeAttachmentsAfterFailedSend; }
            set
            {
                if (_removeAttachmentsAfterFailedSend != value)
                {
                    _removeAttachmentsAfterFailedSend = value;

                    ConfigurationUpdateFlags[_removeAttachmentsAfterFailedSendFlag] = true;
                }
            }
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// The flag keys are dictionary keys for ConfigurationUpdateFlags only; they need not match
        /// the parameter names written to the section, and the two keys differ in form.
        /// </summary>
        private string _removeAttachmentsAfterSuccessfulSendFlag = "removeAttachmentsAfterSuccessfulSendFlag";
        private string _removeAttachmentsAfterFailedSendFlag = "removeAttachmentsAfterFailedSend";
        #endregion

        #region Constructor
        /// <summary>
        /// Public constructor.
        /// </summary>
        public GeneralConfiguration()
            : base(typeof(SystemNotification).Namespace)
        {
            LoadGeneralSettings();
        }
        #endregion
        #region Private Methods
        private void LoadGeneralSettings()
        {
            ConfigurationSection section = ComponentRootSection.GetSubsection(MessageAttachmentRulesSectionName);
            // Both flags start as true; a missing or unreadable parameter leaves its flag true.
            _removeAttachmentsAfterSuccessfulSend = true;
            _removeAttachmentsAfterFailedSend = true;
            // Parsing accepts "true" or "false" in any case; any other text, or a null value,
            // keeps the default.
            bool value;
            if (bool.TryParse(section.GetStringParameterValue(RemoveAttachmentsAfterSuccessfulSendParameterName), out value)) _removeAttachmentsAfterSuccessfulSend = value;
            if (bool.TryParse(section.GetStringParameterValue(RemoveAttachmentsAfterFailedSendParameterName), out value)) _removeAttachmentsAfterFailedSend = value;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the default configuration values for the system notification component.
        /// </summary>
        /// <returns>Returns The system notification configuration component with the deault values.</returns>
        public override ConfigurationDataHandler GetDefaultValues()
        {
            // Ignore default values function
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Each value is written only when its own update flag was raised by the property setter,
        /// so untouched settings keep whatever the file holds.
        /// </summary>
        protected override void SaveChangesCore(ConfigurationSection latestComponentRootSection)
        {
            bool removeAttachmentsAfterSuccessfulSendSet = ConfigurationUpdateFlags[_removeAttachmentsAfterSuccessfulSendFlag];
            bool removeAttachmentsAfterFailedSendSet = ConfigurationUpdateFlags[_removeAttachmentsAfterFailedSendFlag];

            if (removeAttachmentsAfterSuccessfulSendSet)
            {
                ConfigurationSection section = latestComponentRootSection.GetSubsection(MessageAttachmentRulesSectionName);
                // Stored in lower case ("true"/"false") to match the form the file uses; TryParse
                // reads either case back.
                section.SetParameterValue(RemoveAttachmentsAfterSuccessfulSendParameterName, _removeAttachmentsAfterSuccessfulSend.ToString().ToLower());
            }

            if (removeAttachmentsAfterFailedSendSet)
            {
                ConfigurationSection section = latestComponentRootSection.GetSubsection(MessageAttachmentRulesSectionName);
                section.SetParameterValue(RemoveAttachmentsAfterFailedSendParameterName, _removeAttachmentsAfterFailedSend.ToString().ToLower());
            }
        }
        #endregion
    }
}
