using System;
using System.Web.Services;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Credential;

namespace BrariVan.Core.SystemNotification
{
	/// <summary>
	/// This static class provides proxy signatures to the underlying SystemNotification class for the convenience of performing
	/// e-mail delivery tasks.
	/// </summary>
	public static class Email
	{
		/// <summary>
		/// Sends an e-mail message.
		/// </summary>
		/// <param name="fromAddress">From address.</param>
		/// <param name="toAddress">To address.</param>
		/// <param name="subject">E-mail message subject.</param>
		/// <param name="body">E-mail message body.</param>
		/// <returns>Message ID.</returns>
		public static int Send(string fromAddress, string toAddress, string subject, string body)
		{
			// Each call takes a new SystemNotification from the factory with null credentials and
			// disposes it before returning, so no instance is shared between calls.
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				Message message = BuildMessage(fromAddress, toAddress, subject, body);
				return sysNotifications.SendNotification(NotificationEngineType.Email, message);
			}
		}
		/// <summary>
		/// Sends an e-mail message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <returns>Message ID.</returns>
		public static int Send(Message message)
		{
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				return sysNotifications.SendNotification(NotificationEngineType.Email, message);
			}
		}

		/// <summary>
		/// Schedules an e-mail message for a later delivery.
		/// </summary>
		/// <param name="fromAddress">From address.</param>
		/// <param name="toAddress">To address.</param>
		/// <param name="subject">E-mail message subject.</param>
		/// <param name="body">E-mail message body.</param>
		/// <param name="scheduleDate">Date and time of delivery.</param>
		/// <returns>Message ID.</returns>
		public static int Schedule(string fromAddress, string toAddress, string subject, string body, DateTime scheduleDate)
		{
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				Message message = BuildMessage(fromAddress, toAddress, subject, body);
				return sysNotifications.ScheduleNotification(NotificationEngineType.Email, message, scheduleDate);
			}
		}

        /// <summary>
        /// Sends a specific notification message from the message queue.
        /// </summary>
        /// <param name="queuedMessage">Queued message to send.</param>
        public static void SendQueuedNotification(QueuedMessage queuedMessage)
        {
            using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
            {
                sysNotifications.SendQueuedNotification(NotificationEngineType.Email, queuedMessage);
            }
        }

		/// <summary>
		/// Schedules an e-mail message for a later delivery.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="scheduleDate">Date and time of delivery.</param>
		/// <returns>Message ID.</returns>
		public static int Schedule(Message message, DateTime scheduleDate)
		{
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				return sysNotifications.ScheduleNotification(NotificationEngineType.Email, message, scheduleDate);
			}
		}

		/// <summary>
		/// Sends an e-mail message using the client-side MAPI 
		/// component.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <returns>True, if message is sent, false otherwise.</returns>
		public static bool SendClientSideMapiMailMessage(Message message)
		{
			using (SystemNotification sysNotifications
				= SystemNotificationFactory.GetInstance(null))
			{
				// Empty strings are passed for the two extra arguments of the MAPI send.
				return sysNotifications.SendClientSideMapiMailMessage
					(message, string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// Validates a given e-mail message.
		/// </summary>
		/// <param name="message">Message.</param>
		public static void ValidateMessage(Message message)
		{
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				sysNotifications.ValidateMessage(NotificationEngineType.Email, message);
			}
		}

		/// <summary>
		/// Validates a given e-mail message.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <returns>Boolean value indicating if a message is valid or not.</returns>
		public static bool IsValidMessage(Message message)
		{
			using (SystemNotification sysNotifications = SystemNotificationFactory.GetInstance(null))
			{
				return sysNotifications.IsValidMessage(NotificationEngineType.Email, message);
			}
		}

	    #region Private Methods

		private static Message BuildMessage(string fromAddress, string toAddress, string subject, string body)
		{
			Message message = new Message();
			// The creation time is local time, the same clock NotificationEngine uses for status
			// dates.
			message.CreateDate = DateTime.Now;

			FromAddress from = new FromAddress();
			from.DisplayName = string.Empty;
			from.Address = fromAddress;
			message.FromAddress = from;
			// The recipient goes in with an empty display name, matching the empty sender display
			// name.
			message.ToAddresses.Add(toAddress, String.Empty);

			message.Subject = subject;
			message.Body = body;
			return message;
		}
		#endregion
	}
}
