using System;
using System.Text;
using BrariVan.Core.BOM.Common;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.DAO.Notification;
using BrariVan.Core.DataAccess;
using BrariVan.Core.FileStorage;
using BrariVan.Utility.Common;
using FromAddress = BrariVan.Core.BOM.Notification.FromAddress;
using ToAddressCollection = BrariVan.Core.BOM.Notification.ToAddressCollection;
using Template = BrariVan.Core.BOM.Notification.Template;

namespace BrariVan.Core.SystemNotification
{
    /// <summary>
    /// Provides functionality for building a message to be sent using email or
    /// text to a mobile device. The message is presumed to contain the string
    /// representation of tokens each of which represents a value that is to be
    /// replaced at the time the message is used. This class allows you to simply
    /// use the tokens without explicitly specifying the actual value that is to
    /// replace the token. Instead, the class will do the conversion for you. This
    /// separation of concerns allows the caller of a service to construct a message
    /// independently of the code that actually sends the message. Each token
    /// is is represented as a key/value pair in a token map.
    /// </summary> 
    public class TemplateMessageBuilder : MessageBuilder
    {
        /// <summary>
        /// 160 characters is the default limit for a text message body. MaxTextMessageLength can
        /// override it.
        /// </summary>
        private const int DefaultMaxTextMessageLength = 160;

        #region Instance Properties

        /// <summary>
        /// Static, so the content element list is loaded only once per process and shared by every
        /// builder. It is loaded with the DBSession of the first builder created and is not
        /// reloaded afterwards.
        /// </summary>
        private static ContentElementCollection _contentElements;
        private DBSession _dbSession;
        private FromAddress _fromAddress;
        private ToAddressCollection _toAddresses;
        private Template _template;
        private NotificationTemplateTokenMap _notificationTemplateTokenMap;
        private BaseAttachmentCollection _attachments;
        private string _repositoryName;
        private bool _isTextMessage;

        protected DBSession DBSession
        {
            get { return _dbSession; }
            set { _dbSession = value; }
        }

        protected FromAddress FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        protected ToAddressCollection ToAddresses
        {
            get { return _toAddresses; }
            set { _toAddresses = value; }
        }

        public Template Template
        {
            get { return _template; }
            set { _template = value; }
        }

        protected NotificationTemplateTokenMap NotificationTokenTemplateMap
        {
            get { return _notificationTemplateTokenMap; }
            set { _notificationTemplateTokenMap = value; }
        }

        public BaseAttachmentCollection Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }

        public string RepositoryName
        {
            get { return _repositoryName; }
            set { _repositoryName = value; }
        }

        protected bool IsTextMessage
        {
            get { return _isTextMessage; }
            set { _isTextMessage = value; }
        }

        /// <summary>
        /// A negative value turns truncation off. Zero produces an empty body.
        /// </summary>
        private int _maxTextMessageLength = DefaultMaxTextMessageLength;
        public int MaxTextMessageLength
        {
            get { return _maxTextMessageLength; }
            set { _maxTextMessageLength = value; }
        }

        #endregion Instance Properties

        #region Constructors

        /// <summary>
        /// Constructs a message builder that will create messages from the given
        /// template, token map, sender, recipients and attachments.
        /// </summary>
        public TemplateMessageBuilder(DBSession dbSession, FromAddress fromAddress,
            ToAddressCollection toAddresses, Template template, NotificationTemplateTokenMap notificationTemplateTokenMap, BaseAttachmentCollection attachments, string repositoryName, bool isTextMessage)
        {
            _dbSession = dbSession;
            _fromAddress = fromAddress;
            _toAddresses = toAddresses;
            _template = template;
            _notificationTemplateTokenMap = notificationTemplateTokenMap;
            _attachments = attachments;
            _repositoryName = repositoryName;
            _isTextMessage = isTextMessage;

            // The null check is not synchronized, so two builders created at the same time can
            // each load the list. The last assignment wins.
            if (_contentElements == null)
            {
                // GetContentElements reads _dbSession, so it must run after the session field has
                // been assigned above.
                _contentElements = GetContentElements();
            }

        }
        #endregion Constructors

        #region Class Methods

        /// <summary>
        /// Builds a new Message on each call. The sender and recipients are set only when provided,
        /// and the content then depends on the text/email flag.
        /// </summary>
        public override BrariVan.Core.BOM.Notification.Message BuildMessage()
        {
            BrariVan.Core.BOM.Notification.Message message = new BrariVan.Core.BOM.Notification.Message();

            if (FromAddress != null)
            {
                message.FromAddress = FromAddress;
            }

            if (ToAddresses != null)
            {
                // The whole recipient collection is added in one call rather than address by
                // address.
                message.ToAddresses.Add(ToAddresses);
            }

            if (_isTextMessage)
            {
                BuildTextMessage(message);
            }
            else
            {
                BuildEmail(message);
            }

            return message;
        }

        private void BuildTextMessage(BrariVan.Core.BOM.Notification.Message message)
        {
            // Only the template's TextMessage is used here. Subject and Body are ignored for text
            // messages.
            StringBuilder bodyMessageBuilder = new StringBuilder(_template.TextMessage);

            foreach (ContentElement element in _contentElements)
            {
                // Text messages use only the elements allowed in the body, because a text message
                // has no subject.
                if (element.IsAvailableForBody)
                {
                    ReplaceTokens(bodyMessageBuilder, element);
                }
            }

            // A text message always has an empty subject.
            message.Subject = string.Empty;
            message.Body = bodyMessageBuilder.ToString();

            // The limit is applied after the tokens are replaced, so the final length is what
            // counts. For example, a 200-character body with the limit at 160 is cut to its first
            // 160 characters, even in the middle of a replaced value.
            if (_maxTextMessageLength >= 0 && message.Body.Length > _maxTextMessageLength)
            {
                message.Body = message.Body.Substring(0, _maxTextMessageLength);
            }
        }

        private void BuildEmail(BrariVan.Core.BOM.Notification.Message message)
        {

            StringBuilder subjectMessageBuilder = new StringBuilder(_template.Subject);
            StringBuilder bodyMessageBuilder = new StringBuilder(_template.Body);

            // Each element fills the subject and the body separately, according to its own
            // availability flags. An element allowed in only one of them is left as a raw token in
            // the other.
            foreach (ContentElement element in _contentElements)
            {
                if (element.IsAvailableForSubject)
                {
                    ReplaceTokens(subjectMessageBuilder, element);
                }
                if (element.IsAvailableForBody)
                {
                    ReplaceTokens(bodyMessageBuilder, element);
                }

            }

            //Creates the email
            message.Subject = subjectMessageBuilder.ToString();

            message.Body = bodyMessageBuilder.ToString();

            //if email is set to send attachments the attachments are loaded and added to the email message
            if (_template.ShouldIncludeAttachments)
            {
                InsertAttachments(message);
            }
        }

        /// <summary>
        /// Label tokens are always replaced with the localized name. Value tokens are looked up in
        /// the token map only when they occur in the text, so a map is needed only for the tokens a
        /// template actually uses.
        /// </summary>
        private void ReplaceTokens(StringBuilder stringBuilder, ContentElement contentElement)
        {
            //gets the two tokens from the content element
            string labelToken = contentElement.LabelToken;
            string valueToken = contentElement.ValueToken;

            //replaces the label token
            stringBuilder.Replace(labelToken, contentElement.LocalizedName);


            //if it finds the value token in the message it replaces is with the content element's value
            if (stringBuilder.ToString().Contains(valueToken))
            {

                // The behaviour for a value token missing from the map depends on the
                // NotificationTemplateTokenMap indexer.
                string tokenValue = _notificationTemplateTokenMap[valueToken];

                // StringBuilder.Replace replaces every occurrence of the token, not just the
                // first.
                stringBuilder.Replace(valueToken, tokenValue);
            }
        }

        /// <summary>
        /// Each attachment is loaded from file storage by its URI. A file that fails to load is
        /// logged and skipped, so the message is still built with the remaining attachments.
        /// </summary>
        private void InsertAttachments(BrariVan.Core.BOM.Notification.Message message)
        {

            //instantiates an attachment with each of the template attachments
            foreach (BaseAttachment attachment in _attachments)
            {
                FileContent file = null;

                //gets the file
                using (FileStorage.FileStorage fileStorage = FileStorage.FileStorageFactory.GetInstance(_dbSession.Credentials))
                {
                    // The attachment URI is turned into a storage path. That path and the
                    // repository name are the only lookup keys.
                    string path = FileStoragePath.GetFileStoragePath(attachment.URI);
                    try
                    {
                        file = fileStorage.Get(_repositoryName, path);
                    }
                    catch (Exception e)
                    {
                        // The error is logged and swallowed on purpose. file stays null and this
                        // attachment is left out below.
                        BrariVan.Utility.Common.Logging.Log.Error(e, "A problem occured while trying to load the file {0} from the repository {1}.", path, _repositoryName);
                    }
                }

                if (file != null)
                {
                    //instantiates an attachment, fill it with the file
                    BrariVan.Core.BOM.Notification.Attachment emailAttachment = new BrariVan.Core.BOM.Notification.Attachment();

                    // The attachment takes its name from the template attachment, not from the
                    // stored file.
                    emailAttachment.FileName = attachment.Name;
                    emailAttachment.FileData = file.RawBytes;

                    //add attachment to email attachments
                    message.Attachments.Add(emailAttachment);
                }
            }
        }

        private ContentElementCollection GetContentElements()
        {
            // Returns every content element. The subject and body availability flags are filtered
            // at the time of use, not here.
            ContentElementDAO contentElementDao = ContentElementDAO.Instance();

            ContentElementCollection contentElements = contentElementDao.GetAll(_dbSession);

            return contentElements;
        }

        #endregion Class Methods

    }
}
