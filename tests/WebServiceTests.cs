/*
 * Tests the notification web service wrapper against the shared SMTP fixture. A successful send
 * returns the message id binary-serialized in its payload, and validating a message with an empty
 * recipient raises InvalidMessage.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.SystemNotification;
using Xunit;

[Collection("Smtp")]
public class WebServiceTests {
	private readonly SmtpServer _smtp;

	public WebServiceTests(SmtpServer smtp) {
		_smtp = smtp;
	}

	[Fact]
	public void SendNotificationReturnsTheMessageIdInItsPayload() {
		SystemNotificationWebService webService = new SystemNotificationWebService();
		Message message = ServiceTests.NewMessage("Web service " + System.Guid.NewGuid());

		// The payload carries the result as serialized bytes, not as a typed value.
		byte[] payload = webService.SendNotification(null, NotificationEngineType.Email, message).Payload;

		// message.Id is read after the call, so the send has set the id on the object that was
		// passed in.
		Assert.Equal(message.Id, new BinaryFormatter().Deserialize(new MemoryStream(payload)));
		_smtp.WaitForMail(message.Subject);
	}

	[Fact]
	public void AnInvalidMessageRaisesInvalidMessage() {
		Message message = ServiceTests.NewMessage("Invalid");
		// An empty recipient address must fail validation.
		message.ToAddresses[0].Address = "";

		SystemNotificationException e = Assert.Throws<SystemNotificationException>(() => new SystemNotificationWebService().ValidateMessage(null, "Email", message));

		Assert.Equal(SystemNotificationErrorCode.InvalidMessage, e.ErrorCode);
	}
}
