/*
 * Turns a notification Message into a System.Net.Mail message and sends it with SmtpClient. Host,
 * port, SSL and login come from the provider's string settings. When the base class's test mode is
 * on, the message is only logged.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Mail;

	using BrariVan.Core.BOM.Notification;
	using BrariVan.Utility.Common.Logging;
	using BrariVan.Utility.Encryption;

	/// <summary>
	/// Sends e-mail messages through the SMTP server of its provider configuration.
	/// </summary>
	[Serializable]
	public class SmtpEmailProvider : EMailProvider {
		private const int DefaultSmtpPort = 25;

		public SmtpEmailProvider(NotificationConfigurationDictionary configurationSettings) : base(configurationSettings) {
		}

		/// <summary>
		/// A setting absent from the provider configuration gives null instead of throwing.
		/// </summary>
		private string GetSetting(string name) {
			string value;
			return _configurationSettings.TryGetValue(name, out value) ? value : null;
		}

		private bool GetFlag(string name) {
			bool value;
			// bool.TryParse accepts only true or false, in any letter case. A missing value, or
			// another value such as "yes" or "1", counts as false.
			return bool.TryParse(GetSetting(name), out value) && value;
		}

		/// <summary>
		/// Throws when the message has no well-formed sender or no well-formed recipient.
		/// </summary>
		public override void ValidateMessage(Message message) {
			if(message.FromAddress == null || message.ToAddresses.Count == 0) {
				throw new ArgumentException("The message needs a sender and a recipient.");
			}
			// These MailAddress objects are built only for their constructor's checks: a null,
			// empty or malformed address throws, and the objects are then dropped.
			new MailAddress(message.FromAddress.Address);
			foreach(ToAddress toAddress in message.ToAddresses) {
				new MailAddress(toAddress.Address);
			}
		}

		public override void SendNotification(Message message) {
			if(_testMode) {
				// Logs only the first recipient, or an empty string when there is none, and
				// returns without sending.
				Log.Debug(String.Format("Test mode, not sent: message {0} from {1} to {2}, subject \"{3}\".", message.Id, message.FromAddress.Address, message.ToAddresses.Count > 0 ? message.ToAddresses[0].Address : "", message.Subject));
				return;
			}

			using(MailMessage mailMessage = new MailMessage()) {
				mailMessage.From = new MailAddress(message.FromAddress.Address, message.FromAddress.DisplayName);
				foreach(ToAddress toAddress in message.ToAddresses) {
					mailMessage.To.Add(new MailAddress(toAddress.Address, toAddress.DisplayName));
				}
				mailMessage.Subject = message.Subject;
				mailMessage.Body = message.Body;
				mailMessage.IsBodyHtml = HtmlDecorator.IsHtml(message.Body);
				foreach(BrariVan.Core.BOM.Notification.Attachment attachment in message.Attachments) {
					// Each attachment reads from a MemoryStream over its bytes. Disposing the
					// MailMessage at the end of the using disposes its attachments and their
					// streams.
					mailMessage.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.FileData), attachment.FileName));
				}

				int port;
				// A missing or non-numeric port setting falls back to 25; for example "587" gives
				// 587 and "smtp" gives 25.
				if(!int.TryParse(GetSetting("port"), out port)) {
					port = DefaultSmtpPort;
				}
				using(SmtpClient client = new SmtpClient(GetSetting("host"), port)) {
					client.EnableSsl = GetFlag("enableSsl");
					if(GetFlag("authenticate")) {
						// The password setting goes through ComponentEncryption.DecryptData before
						// use. When authenticate is missing or false, no credentials are set on
						// the client.
						client.Credentials = new NetworkCredential(GetSetting("username"), ComponentEncryption.DecryptData(GetSetting("password")));
					}
					client.Send(mailMessage);
				}
			}
		}
	}
}
