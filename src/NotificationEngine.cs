#region Using

using System;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Core.DAO.Notification;
using BrariVan.Utility.Common.Logging;

#endregion

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// This class defines a specific notification engine that provides underlying delivery functionality for a specific type of communication, such as e-mail.
	/// </summary>
	[Serializable]
	public abstract class NotificationEngine
	{
		// public constants defining key names in the providerConfiguration
		protected const string _maxRetriesName = "maxRetries";
		protected const int _defaultMaxRetries = 1;

        /// <summary>
        /// Stays 1 unless engine configuration has a maxRetries entry.
        /// </summary>
        protected int _maxRetries = _defaultMaxRetries; //Provides default value in case the maxRetries value is not set with config
		protected string _name;
        protected NotificationConfigurationDictionary _providerConfiguration;
		protected SecurityCredentials _credentials;

        //public methods
        public abstract int SendNotification(Message message);
	    public abstract int ScheduleNotification(Message message, DateTime scheduleDate);
        public abstract void SendQueuedNotification(QueuedMessage queuedMessage);
        public abstract void ValidateMessage(Message message);
        public abstract bool IsValidMessage(Message message);

		/// <summary>
		/// Gets the name of the engine.
		/// </summary>
		public string Name { get { return _name; } }

        /// <summary>
        /// Maximum number of times to retry sending if it were to fail on the first attempt.
        /// </summary>
        public int MaxSendRetries
        {
            get { return _maxRetries; }
        }

        /// <summary>
        /// dictionary describing the known properties of the provider
        /// service that is available to this engine for delivering messages
        /// of this type
        /// </summary>
        public NotificationConfigurationDictionary ProviderConfiguration 
        {
            get { return _providerConfiguration; } 
            set { _providerConfiguration = value; }
        }

        /// <summary>
        /// Creates a new instance of a notification engine impersonating a given user.
        /// </summary>
        public NotificationEngine(SecurityCredentials credentials, NotificationConfigurationDictionary engineConfiguration, 
            NotificationConfigurationDictionary providerConfiguration)
		{
			_credentials = credentials;
			_providerConfiguration = providerConfiguration;
            if (engineConfiguration.ContainsKey(_maxRetriesName))
            {
                // int.Parse throws on a non-numeric entry here; EmailEngine parses the same entry
                // again and catches the error, but the base constructor runs first.
                _maxRetries = int.Parse(engineConfiguration[_maxRetriesName]);
            }   // if
		}

		protected int SaveNewScheduledMessage(Message message)
		{
            // Status must be Scheduled before persisting, which also resets the remaining retry
            // count to the configured maximum.
            UpdateMessage(message, MessageSendStatus.Scheduled, null);

		    QueuedMessage queuedMsg = new QueuedMessage();
			queuedMsg.StatusDate = DateTime.Now;
		    // The queued entry copies the schedule date from the message status, so
		    // ScheduledSendDate has to be set on the message before this call.
		    queuedMsg.ScheduledSendDate = message.Status.ScheduledSendDate;
			message.QueuedMessages.Add(queuedMsg);

			// The session variable is reassigned by the using block so finally closes the
			// connected session; Close is called after Dispose.
			DBSession session = DBSession.OpenNew(_credentials);
			try
			{
				using (session = session.Connect())
				{
					// Persist (insert/update) this object in the data store.
					MessageDAO.Instance().Persist(session, message);

					session.SaveChanges();
					return message.Id;
				}   // using
			}
			finally
			{
				if (session != null)
				{
					session.Close();
				}
			}
		}

		protected int SaveMessageSendAttempt(Message message, MessageSendStatus status, System.Exception e)
		{
			DBSession session = DBSession.OpenNew(_credentials);
			try
			{
				using (session = session.Connect())
				{
	                // New messages are inserted; existing ones are attached before UpdateMessage so
	                // that the status changes are tracked and saved as an update.
	                if (message.IsTransient)
	                {
	                    // An insert is to be performed
	                    MessageDAO.Instance().Persist(session, message);
	                }
	                else
	                {
	                    // An update is to be performed
	                    session.Attach(message); 
	                }   // if else
	                UpdateMessage(message, status, e);

	                session.SaveChanges();
					return message.Id;
				}   // using
			}
			finally
			{
				if (session != null)
				{
					session.Close();
				}
			}
		}

		protected void SaveQueuedMessageSendAttempt(QueuedMessage queuedMessage, MessageSendStatus status, Exception e)
		{
			DBSession session = DBSession.OpenNew(_credentials);
			try
			{
			    using (session = session.Connect())
			    {
			        session.BeginTransaction();
			        try
			        {
			            Message message = queuedMessage.Message;
	                    // Attach comes before UpdateMessage so the status, retry count and
	                    // attachment changes are tracked by this session.
	                    session.Attach(message);
	                    UpdateMessage(message, status, e);
	                    
	                    // The queue entry is dropped once the message is sent or has no retries
	                    // left; otherwise its engine instance is cleared so that another pass can
	                    // pick it up again.
	                    if (status == MessageSendStatus.Sent || (status == MessageSendStatus.Failed && message.Status.SendRetriesRemainingCount < 1))
			            {
			                message.QueuedMessages.Remove(queuedMessage);
			            }
			            else
			            {
			                queuedMessage.EngineInstanceId = null;
			            }
			            session.CommitTransaction();
			        }
	                catch (Exception exc)
	                {
	                    Log.Error(exc);
	                    session.RollbackTransaction();
	                    // "throw exc" resets the stack trace; the original is kept only in the
	                    // logged entry.
	                    throw exc;
	                }   // catch 
			    }   // using
			}
			finally
			{
				if (session != null)
				{
					session.Close();
				}
			}
		}

		private void UpdateMessage(Message message, MessageSendStatus status, Exception e)
		{
            // A missing count is treated as 0, so a failure on a message that was never scheduled
            // leaves no retries.
            if (!message.Status.SendRetriesRemainingCount.HasValue)
            {
                message.Status.SendRetriesRemainingCount = 0;
            }   // if

            switch (status)
            {
                case MessageSendStatus.Sent:
                    message.Status.SendRetriesRemainingCount = 0;
                    if (SystemNotification.ConfigurationManager.GeneralConfiguration.RemoveAttachmentsAfterSuccessfulSend)
                    {
                        Log.Debug("Removing attachments from message after message was sent.");
                        message.Attachments.Clear();    // Remove reference to attachments, but do not delete them from db.
                    }   // if
                    break;
                case MessageSendStatus.Failed:
                    // The count never goes below 0. Example: 1 remaining, then a failure, leaves
                    // 0, which removes the queue entry and, if configured, the attachments.
                    if(message.Status.SendRetriesRemainingCount > 0)
                    {
                        message.Status.SendRetriesRemainingCount--;
                    }   // if
                    if (message.Status.SendRetriesRemainingCount < 1 && SystemNotification.ConfigurationManager.GeneralConfiguration.RemoveAttachmentsAfterFailedSend)
                    {
                        Log.Debug("Removing attachments from message after message failed to send.");
                        message.Attachments.Clear();    // Remove reference to attachments, but do not delete them from db.
                    }   // if
                    break;
                case MessageSendStatus.Scheduled:
                    // Scheduling gives the full retry budget, for example 1 with the default.
                    message.Status.SendRetriesRemainingCount = _maxRetries;
                    break;
            }   // switch

			// set message status update time
			DateTime now = DateTime.Now;
			message.Status.StatusDate = now;
		    message.Status.MessageSendStatus = status;
            message.Status.EngineName = _name;

			// log error
			if (status == MessageSendStatus.Failed)
			{
				ErrorSummary errorSummary = new ErrorSummary();
                // The text always starts with the error code name; the exception message is
                // appended only when one is given. A non-BaseException sets the code to empty;
                // when e is null the code stays unset.
                string eMessage = SystemNotificationErrorCode.FailedToSendMessage.ToString();
                if (e != null)
                {
                    eMessage += " - " + e.Message;
                    if (e is BaseException)
                    {
                        errorSummary.Code = ((BaseException)e).ErrorCode.Code;
                    }   // if
                    else
                    {
                        errorSummary.Code = "";
                    }   // if-else
                }   // if
                
			    errorSummary.ErrorMessage = eMessage;
				errorSummary.ErrorDate = now;

				message.Status.ErrorSummaries.Add(errorSummary);
			}
		}
	}
}
