/*
 * Loads and saves the SMTP settings of whichever provider the Email engine is configured to use.
 * Loading follows the providerName attribute of the Email parameter in the notificationEngines
 * section to the parameter of that name in the notificationProviders section. It then reads host,
 * user name, port, the authentication and SSL flags, and a password that is decrypted on read.
 * Each setter raises one shared flag only when the value changes, and SaveChangesCore then
 * resolves the provider again in the latest root section and rewrites all six attributes,
 * encrypting the password.
 */
using System;
using BrariVan.Core.Configuration;
using BrariVan.Utility.Encryption;
namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Class that defines a data handler for the SMTP provider configuration settings.
    /// </summary>
    public class SmtpConfiguration : ConfigurationDataHandler
    {
        #region Private Read-Only Fields
        private static readonly string HostAttributeName = "host";
        private static readonly string UserNameAttributeName = "username";
        private static readonly string PasswordAttributeName = "password";
        private static readonly string PortNumberAttributeName = "port";
        private static readonly string AuthenticateAttributeName = "authenticate";
        private static readonly string EnableSslAttributeName = "enableSsl";
        private static readonly string NotificationEngineSectionName = "notificationEngines";
        private static readonly string EmailParameterName = "Email";
        private static readonly string ProviderAttributeName = "providerName";
        private static readonly string NotificationProviderSectionName = "notificationProviders";
        /// <summary>
        /// One flag covers all six settings, so changing any single property causes every attribute
        /// to be rewritten on save.
        /// </summary>
        private static readonly string _smtpProviderFlag = "smtpProviderFlag";
        /// <summary>
        /// Port used when the stored value is missing or is not an integer.
        /// </summary>
        private static readonly int DefaultSmtpPort = 25;
        #endregion
        #region Private Fields
        private int _portNumber;
        private string _hostName;
        private bool _authenticate;
        private bool _enableSsl;
        private string _userName;
        private string _password;
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets/sets the port number for the mail server.
        /// </summary>
        public int PortNumber
        {
            get { return _portNumber; }
            set
            {
                // An unchanged value leaves the flag alone, so assigning the current port again
                // does not cause a save.
                if (_portNumber != value)
                {
                    _portNumber = value;

                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the host name of the mail server.
        /// </summary>
        public string HostName
        {
            get { return _hostName; }
            set
            {
                // String inequality compares contents, so assigning an equal host string does not
                // set the flag.
                if (_hostName != value)
                {
                    _hostName = value;

                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the flag indicating if authentication is used when sending the e-mail.
        /// </summary>
        public bool Authenticate
        {
            get { return _authenticate; }
            set
            {
                if(_authenticate!=value)
                {
                    _authenticate = value;

                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the user name used when sending the e-mail.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                if(_userName!=value)
                {
                    _userName = value;

                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }

        /// <summary>
        /// Gets/sets the password used when sending the e-mail. 
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                // The field holds the decrypted password; encryption happens only when
                // SaveChangesCore writes it.
                if(_password!=value)
                {
                    _password = value;
                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }

        /// <summary>
        /// Flag that tells if SSL is used when sending the e-mail.
        /// </summary>
        public bool EnableSsl
        {
            get { return _enableSsl; }
            set
            {
                if (_enableSsl != value)
                {
                    _enableSsl = value;
                    ConfigurationUpdateFlags[_smtpProviderFlag] = true;
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Public constructor.
        /// </summary>
        public SmtpConfiguration()
            : base(typeof(SystemNotification).Namespace)
        {
            LoadSmtpSettings();
        }
        #endregion
        #region Private Methods
        private void LoadSmtpSettings()
        {
            ConfigurationSection section = ComponentRootSection.GetSubsection(NotificationEngineSectionName);
            // The Email parameter names the provider, and the SMTP settings are read from the
            // provider parameter with that name rather than from a fixed one.
            ConfigurationParameter emailParameter = section.GetParameter(EmailParameterName);
            string providerName = emailParameter.GetAttributeValue(ProviderAttributeName);

            ConfigurationSection smtpSettingsSection = ComponentRootSection.GetSubsection(NotificationProviderSectionName);
            ConfigurationParameter smtpSettingsParameter = smtpSettingsSection.GetParameter(providerName);

            // On failure TryParse sets the out field to 0, so the default must be assigned
            // afterwards; "587" yields 587, while "abc" or a missing value yields 25.
            if(!int.TryParse(smtpSettingsParameter.GetAttributeValue(PortNumberAttributeName), out _portNumber))
            {
                _portNumber = DefaultSmtpPort;
            }

            // bool.TryParse ignores case, so "True" and "true" both read as true; anything else,
            // including a missing value, leaves false.
            if(!bool.TryParse(smtpSettingsParameter.GetAttributeValue(AuthenticateAttributeName), out _authenticate))
            {
                _authenticate = false;
            }

            if (!bool.TryParse(smtpSettingsParameter.GetAttributeValue(EnableSslAttributeName), out _enableSsl))
            {
                _enableSsl = false;
            }

            _hostName = smtpSettingsParameter.GetAttributeValue(HostAttributeName);
            _userName = smtpSettingsParameter.GetAttributeValue(UserNameAttributeName);

            // The stored password goes through ComponentEncryption.DecryptData, pairing with the
            // EncryptData call in SaveChangesCore.
            _password = ComponentEncryption.DecryptData(smtpSettingsParameter.GetAttributeValue(PasswordAttributeName));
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
        /// Writes nothing unless some setter changed a value since loading.
        /// </summary>
        protected override void SaveChangesCore(ConfigurationSection latestComponentRootSection)
        {
            if (ConfigurationUpdateFlags[_smtpProviderFlag])
            {
                ConfigurationSection section = latestComponentRootSection.GetSubsection(NotificationEngineSectionName);
                ConfigurationParameter emailParameter = section.GetParameter(EmailParameterName);
                // The provider name is looked up again in the latest section, so the values go to
                // whichever provider Email names at save time.
                string providerName = emailParameter.GetAttributeValue(ProviderAttributeName);

                ConfigurationSection smtpSettingsSection = latestComponentRootSection.GetSubsection(NotificationProviderSectionName);
                ConfigurationParameter smtpSettingsParameter = smtpSettingsSection.GetParameter(providerName);

                smtpSettingsSection.SetParameterAttributeValue(providerName, HostAttributeName, _hostName);
                smtpSettingsSection.SetParameterAttributeValue(providerName, UserNameAttributeName, _userName);
                // Encrypted again before writing, so the stored form matches what LoadSmtpSettings
                // decrypts.
                smtpSettingsSection.SetParameterAttributeValue(providerName, PasswordAttributeName, ComponentEncryption.EncryptData(_password));
                smtpSettingsSection.SetParameterAttributeValue(providerName, PortNumberAttributeName, _portNumber.ToString());
                // Booleans are written as "True" or "False", which the case-insensitive
                // bool.TryParse in LoadSmtpSettings reads back.
                smtpSettingsSection.SetParameterAttributeValue(providerName, AuthenticateAttributeName, _authenticate.ToString());
                smtpSettingsSection.SetParameterAttributeValue(providerName, EnableSslAttributeName, _enableSsl.ToString());
           
            }
        }
        #endregion
    }
}
