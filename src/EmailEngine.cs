/*
 * Sends e-mail through a provider object created by reflection from the provider configuration,
 * and records each outcome through the base class's persistence helpers. A send validates first,
 * asks the provider to deliver, then saves a Sent or Failed status and returns the stored message
 * id. Scheduling validates and queues the message instead of delivering it. Queued sends skip
 * validation and update their queue entry after the attempt, and provider or validation errors
 * surface as SystemNotificationException with a specific error code.
 */
using System;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common.Logging;

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// This class defines a specific notification engine that provides underlying delivery 
    /// functionality for a specific type of communication, such as e-mail.
	/// </summary>
	[Serializable]
	public class EmailEngine : NotificationEngine
	{
		/// <summary>
		/// Key in the provider configuration holding the type name that is loaded as the e-mail
		/// provider.
		/// </summary>
		private const string _implementationClassKeyName = "implementationClass";

        private EMailProvider _emailProvider;

        public EmailEngine(SecurityCredentials credentials, NotificationConfigurationDictionary engineConfiguration, NotificationConfigurationDictionary providerConfiguration)
            : base(credentials, engineConfiguration, providerConfiguration)
		{
			_name = "Email";
			_providerConfiguration = providerConfiguration;

            if (engineConfiguration.ContainsKey(_maxRetriesName))
            {
                try
                {
                    _maxRetries = int.Parse(engineConfiguration[_maxRetriesName]);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to read {0} value.  Using default of {1}", _maxRetriesName, _defaultMaxRetries);
                    _maxRetries = _defaultMaxRetries;
                }   // if-catch
            }   // if

			string className = "";
			try
			{
				className = providerConfiguration[_implementationClassKeyName];
                Type providerClass = Type.GetType(className);
                // The provider type needs a constructor taking the provider configuration
                // dictionary and must derive from EMailProvider; if Type.GetType cannot resolve
                // the name it returns null and CreateInstance throws, which the catch reports
                // together with the name that was read.
                _emailProvider = (EMailProvider)Activator.CreateInstance(providerClass, providerConfiguration);
			}
			catch (Exception e)
			{
			    Log.Error(e);
			    throw new SystemNotificationException(
			        e, SystemNotificationErrorCode.FailedToCreateNotificationProvider, className);
			}			
		}

        //public methods
        public override int SendNotification(Message message)
        {
			// Validation runs before the try, so an invalid message throws InvalidMessage without
			// any send attempt being saved.
			ValidateMessage(message);

		    try
		    {
                Log.Debug("Sending notification message");
                _emailProvider.SendNotification(message);

		        // Because this save sits inside the try, an exception thrown by it also reaches
		        // the catch, which then records a Failed attempt.
		        return SaveMessageSendAttempt(message, MessageSendStatus.Sent, null);
		    }
		    catch (Exception e)
		    {
                Log.Error(e);
		        SaveMessageSendAttempt(message, MessageSendStatus.Failed, e);

		        throw new SystemNotificationException(
		            e, SystemNotificationErrorCode.FailedToSendMessage, null);
		    }
        }

        /// <summary>
        /// Sends a specific notification message from the message queue.
        /// </summary>
        /// <param name="queuedMessage">Queued message to send.</param>
        public override void SendQueuedNotification(QueuedMessage queuedMessage)
        {
            try
            {
                Log.Debug("Sending queued notification message");
                // Queued messages are not validated here; SaveQueuedMessageSendAttempt removes the
                // queue entry when the message is sent or has no retries left, and otherwise
                // clears the entry's engine instance id.
                _emailProvider.SendNotification(queuedMessage.Message);

                SaveQueuedMessageSendAttempt(queuedMessage, MessageSendStatus.Sent, null);
            }
            catch (Exception e)
            {
                Log.Error(e);
                SaveQueuedMessageSendAttempt(queuedMessage, MessageSendStatus.Failed, e);

                throw new SystemNotificationException(
                    e, SystemNotificationErrorCode.FailedToSendMessage, null);
            }
        }

        public override int ScheduleNotification(Message message, DateTime scheduleDate)
        {
            ValidateMessage(message);
            message.Status.ScheduledSendDate = scheduleDate;
            // SaveNewScheduledMessage resets the remaining retries to the engine's maximum and
            // adds a queue entry carrying this date before persisting, and its result is the
            // stored message id.
            return SaveNewScheduledMessage(message);
        }
        
		/// <summary>
		/// Validates a given e-mail message.
		/// </summary>
		/// <param name="message">Message.</param>
		public override void ValidateMessage(Message message)
		{
			try
			{
			    // delegate to EMailProvider
			    _emailProvider.ValidateMessage(message);
			}
			catch (Exception e)
			{
			    Log.Error(e);
			    if (message != null)
			    {
				    Log.Error("Invalid message.  MessageId: {0}", message.Id);
			    }
				throw new SystemNotificationException(
				    e, SystemNotificationErrorCode.InvalidMessage, null);
			}
		}

		/// <summary>
		/// Validates a given e-mail message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <returns>Boolean value indicating if a message is valid or not.</returns>
		public override bool IsValidMessage(Message message)
		{
			// ValidateMessage wraps every provider error in a SystemNotificationException, so
			// catching only that type turns any validation failure into false.
			try
			{
			    // delegate to EMailProvider
			    ValidateMessage(message);
                return true;
			}
			catch (SystemNotificationException e)
			{
                Log.Error(e);
				if (message != null)
				{
				    Log.Warn("Invalid message.  MessageId: {0}", message.Id);
				}
			    return false;
			}
		}
	}
}
