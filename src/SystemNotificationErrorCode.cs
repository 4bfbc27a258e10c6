/*
 * Fixed set of error codes for the notification subsystem. Each code is a static singleton built
 * from a string in the Core.SystemNotification series, numbered 001 to 009. Each one carries a
 * default message template through its attribute, and a {0} in a template marks where one
 * parameter supplied with the code is expected.
 */
namespace BrariVan.Core.SystemNotification {
	using System;

	using BrariVan.Framework.ErrorHandling;

	[Serializable]
	public sealed class SystemNotificationErrorCode : ErrorCode {
		/// <summary>
		/// The constructor is private and the class is sealed, so the static fields declared here
		/// are the only codes of this type.
		/// </summary>
		private SystemNotificationErrorCode(string code) : base(code) {
		}

		/// <summary>
		/// This template expects one parameter naming the engine that was requested; the engine,
		/// provider and poll-instance codes below follow the same one-parameter form.
		/// </summary>
		[DefaultErrorMessage("The requested notification engine cound not be found: {0}")]
		public static readonly SystemNotificationErrorCode NotificationEngineNotFound = new SystemNotificationErrorCode("Core.SystemNotification.001");

		/// <summary>
		/// Templates without a placeholder, like this one, need no parameters.
		/// </summary>
		[DefaultErrorMessage("The requested notification message failed to send.")]
		public static readonly SystemNotificationErrorCode FailedToSendMessage = new SystemNotificationErrorCode("Core.SystemNotification.002");

		[DefaultErrorMessage("Configuration section for the specified engine was not found: {0}")]
		public static readonly SystemNotificationErrorCode NotificationProviderConfigurationNotFound = new SystemNotificationErrorCode("Core.SystemNotification.003");

		[DefaultErrorMessage("Failed to create notification engine: {0}")]
		public static readonly SystemNotificationErrorCode FailedToCreateNotificationEngine = new SystemNotificationErrorCode("Core.SystemNotification.004");

        [DefaultErrorMessage("Failed to create notification provider: {0}")]
        public static readonly SystemNotificationErrorCode FailedToCreateNotificationProvider = new SystemNotificationErrorCode("Core.SystemNotification.005");

        [DefaultErrorMessage("Invalid message.  The notification provider was unable to validate message.")]
        public static readonly SystemNotificationErrorCode InvalidMessage = new SystemNotificationErrorCode("Core.SystemNotification.006");

        [DefaultErrorMessage("Failed to get messages to process.  The poll engine encountered an error attempting to retrive queued messages for the engine instance {0}.")]
        public static readonly SystemNotificationErrorCode FailedToGetMessagesToProcess = new SystemNotificationErrorCode("Core.SystemNotification.007");

        [DefaultErrorMessage("The polling engine encountered an error attempting to reset old queued messages which had not been sent.")]
        public static readonly SystemNotificationErrorCode FailedToResetOldMessages = new SystemNotificationErrorCode("Core.SystemNotification.008");

        [DefaultErrorMessage("The polling engine encountered an error attempting to reset old queued messages which had not been sent.")]
        public static readonly SystemNotificationErrorCode FailedToMarkMessagesToSend = new SystemNotificationErrorCode("Core.SystemNotification.009");
        }
}
