/*
 * Runs integration tests of the Email facade and the notification service against the shared SMTP
 * server fixture. Each test sends or schedules a message, then loads it back through a new service
 * instance to check its stored status, retries, queue entries, attachments and error summaries.
 * Some tests change the saved configuration, such as the SMTP port or the instance type. Dispose
 * deletes the saved configuration after each test, so the next test starts from the shipped
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Configuration;
using BrariVan.Core.DataAccess;
using BrariVan.Core.SystemNotification;
using Xunit;
using Notification = BrariVan.Core.SystemNotification.SystemNotification;

[Collection("Smtp")]
public class ServiceTests : IDisposable {
	/// <summary>
	/// One server per "Smtp" collection, injected by xUnit into each test instance.
	/// </summary>
	private readonly SmtpServer _smtp;

	public ServiceTests(SmtpServer smtp) {
		_smtp = smtp;
	}

	/// <summary>
	/// xUnit builds a new instance per test, so this runs after every test and undoes any saved
	/// configuration change.
	/// </summary>
	public void Dispose() {
		SmtpServer.RestoreShippedConfiguration();
	}

	internal static Message NewMessage(string subject) {
		Message message = new Message();
		message.FromAddress = new FromAddress { Address = "shop@example.com", DisplayName = "Shop" };
		message.ToAddresses.Add("customer@example.com", "Customer");
		message.Subject = subject;
		message.Body = "Body of " + subject;
		return message;
	}

	/// <summary>
	/// Reads through a separate service instance, so assertions see what was stored rather than the
	/// object the test holds.
	/// </summary>
	private static Message GetMessage(int messageId) {
		using(Notification service = SystemNotificationFactory.GetInstance(null)) {
			return service.GetNotificationMessage(messageId);
		}
	}

	/// <summary>
	/// Binding to port 0 lets the OS choose a free port, and stopping the listener leaves that port
	/// closed. Saving it as the SMTP port makes later sends fail to connect.
	/// </summary>
	private static void PointSmtpAtClosedPort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		SmtpConfiguration smtp = Notification.ConfigurationManager.SmtpConfiguration;
		smtp.PortNumber = closedPort;
		smtp.SaveChanges();
	}

	[Fact]
	public void SendDeliversTheMailAndStoresTheMessageSentWithItsAttachment() {
		// The Guid keeps this subject unique, so WaitForMail finds this test's mail among the
		// others in the shared mail directory.
		Message message = NewMessage("Send " + Guid.NewGuid());
		message.Attachments.Add(new Attachment { FileName = "terms.txt", FileData = new byte[] { 65, 66 } });

		int messageId = Email.Send(message);

		string mail = _smtp.WaitForMail(message.Subject);
		Assert.Contains("From: \"Shop\" <shop@example.com>", mail);
		Assert.Contains("To: \"Customer\" <customer@example.com>", mail);
		Assert.Contains("Body of " + message.Subject, mail);
		Assert.Contains("terms.txt", mail);
		Message stored = GetMessage(messageId);
		Assert.Equal(MessageSendStatus.Sent, stored.Status.MessageSendStatus);
		Assert.Equal("Email", stored.Status.EngineName);
		Assert.Single(stored.Attachments);

		// A scheduled message that was stored and loaded back can also be sent directly, which
		// moves its status to Sent.
		Message scheduled = GetMessage(Email.Schedule(NewMessage("Stored " + Guid.NewGuid()), DateTime.Now.AddHours(2)));
		Email.Send(scheduled);
		Assert.Equal(MessageSendStatus.Sent, GetMessage(scheduled.Id).Status.MessageSendStatus);
	}

	[Fact]
	public void ScheduleStoresTheMessageWithOneQueueEntryAndTheConfiguredRetries() {
		DateTime sendDate = DateTime.Now.AddHours(2);
		int messageId = Email.Schedule("shop@example.com", "customer@example.com", "Later", "Body", sendDate);

		Message stored = GetMessage(messageId);
		Assert.Equal(MessageSendStatus.Scheduled, stored.Status.MessageSendStatus);
		// Expects the shipped configuration to allow 3 retries.
		Assert.Equal(3, stored.Status.SendRetriesRemainingCount);
		Assert.Equal(sendDate, stored.QueuedMessages.Single().ScheduledSendDate);
		// The loaded queue entry points back to the same Message instance.
		Assert.Same(stored, stored.QueuedMessages[0].Message);
	}

	[Fact]
	public void SendQueuedDeliversTheMailAndDropsTheQueueEntry() {
		Message message = NewMessage("Queued " + Guid.NewGuid());
		// Scheduling for now makes the entry due at once, and the test sends it directly instead
		// of waiting for a scheduler.
		int messageId = Email.Schedule(message, DateTime.Now);

		Email.SendQueuedNotification(GetMessage(messageId).QueuedMessages[0]);

		_smtp.WaitForMail(message.Subject);
		Message stored = GetMessage(messageId);
		Assert.Equal(MessageSendStatus.Sent, stored.Status.MessageSendStatus);
		Assert.Empty(stored.QueuedMessages);
	}

	[Fact]
	public void AFailedQueuedSendWithRetriesLeftKeepsItsQueueEntry() {
		int messageId = Email.Schedule(NewMessage("Retry"), DateTime.Now);
		// Closing the port only after scheduling lets the message be stored first.
		PointSmtpAtClosedPort();

		SystemNotificationException e = Assert.Throws<SystemNotificationException>(() => Email.SendQueuedNotification(GetMessage(messageId).QueuedMessages[0]));

		Assert.Equal(SystemNotificationErrorCode.FailedToSendMessage, e.ErrorCode);
		Message stored = GetMessage(messageId);
		Assert.Equal(MessageSendStatus.Failed, stored.Status.MessageSendStatus);
		// The failure uses up one retry, so 3 becomes 2, and the entry stays queued with no engine
		// instance id.
		Assert.Equal(2, stored.Status.SendRetriesRemainingCount);
		Assert.Null(stored.QueuedMessages.Single().EngineInstanceId);
	}

	[Fact]
	public void ARefusedSendLeavesTheMessageFailedWithAnErrorSummaryAndNoAttachments() {
		PointSmtpAtClosedPort();
		Message message = NewMessage("Refused");
		message.Attachments.Add(new Attachment { FileName = "a.txt", FileData = new byte[] { 1 } });

		SystemNotificationException e = Assert.Throws<SystemNotificationException>(() => Email.Send(message));

		Assert.Equal(SystemNotificationErrorCode.FailedToSendMessage, e.ErrorCode);
		// message.Id is set even though Send threw, so the message was stored before delivery
		// failed.
		Message stored = GetMessage(message.Id);
		Assert.Equal(MessageSendStatus.Failed, stored.Status.MessageSendStatus);
		// The summary starts with the error code's name.
		Assert.StartsWith("FailedToSendMessage - ", stored.Status.ErrorSummaries.Single().ErrorMessage);
		Assert.Empty(stored.Attachments);
	}

	[Fact]
	public void ValidationRejectsAMessageWithoutAWellFormedRecipientAndStoresNothing() {
		Message message = NewMessage("Invalid");
		message.ToAddresses[0].Address = "not an address";

		Assert.True(Email.IsValidMessage(NewMessage("Valid")));
		Assert.False(Email.IsValidMessage(message));
		// Returns without throwing for a valid message.
		Email.ValidateMessage(NewMessage("Valid"));
		SystemNotificationException e = Assert.Throws<SystemNotificationException>(() => Email.Send(message));
		Assert.Equal(SystemNotificationErrorCode.InvalidMessage, e.ErrorCode);
		// The message is still transient, so it was never stored.
		Assert.True(message.IsTransient);
	}

	[Fact]
	public void AnUnknownEngineNameRaisesNotificationEngineNotFound() {
		using(Notification service = SystemNotificationFactory.GetInstance(null)) {
			SystemNotificationException e = Assert.Throws<SystemNotificationException>(() => service.SendNotification("Fax", NewMessage("Fax")));
			Assert.Equal(SystemNotificationErrorCode.NotificationEngineNotFound, e.ErrorCode);
			// The message names the engine that was not found.
			Assert.Equal("The requested notification engine cound not be found: Fax", e.Message);
		}
	}

	[Fact]
	public void TemplatesAndContentElementsComeFromTheDataFile() {
		using(Notification service = SystemNotificationFactory.GetInstance(null))
		using(DBSession session = DBSession.OpenNew(null).Connect()) {
			Assert.Equal("{OrderNumberLabel} {OrderNumber} for {CustomerName}", service.GetTemplate(session, "OrderConfirmation", 1).Subject);
			// A missing version gives null, not an exception.
			Assert.Null(service.GetTemplate(session, "OrderConfirmation", 2));
			Assert.Equal(new[] { "Order", "Customer" }, service.FindAllContentElementGroupInfos(session).Select(g => g.Name));
			Assert.Equal(4, service.FindAllContentElements(session).Count);
			// Element 1 is offered for both subject and body, 3 only for subject, and 2 and 4 only
			// for body. The group ids narrow each list.
			Assert.Equal(new[] { 1, 3 }, service.FindContentElementInfosAvailableForSubject(session).Select(i => i.Id));
			Assert.Equal(new[] { 3 }, service.FindContentElementInfosAvailableForSubjectByGroup(session, 2).Select(i => i.Id));
			Assert.Equal(new[] { 1, 2, 4 }, service.FindContentElementInfosAvailableForBody(session).Select(i => i.Id));
			Assert.Equal(new[] { 1, 2 }, service.FindContentElementInfosAvailableForBodyByGroup(session, 1).Select(i => i.Id));
		}
	}

	[Fact]
	public void MapiSendPutsTheMessageInTheDefaultProfilesOutbox() {
		Message message = NewMessage("Mapi " + Guid.NewGuid());

		Assert.True(Email.SendClientSideMapiMailMessage(message));

		// MAPI sends are written as files in the Default profile's folder under the outbox root.
		string outbox = Path.Combine(Mapi.MapiSession.OutboxRoot, "Default");
		Assert.Contains(Directory.GetFiles(outbox).Select(File.ReadAllText), m => m.Contains("Subject: " + message.Subject) && m.Contains("To: customer@example.com"));
	}

	[Fact]
	public void TheFactoryRunsTheService() {
		Assert.True(SystemNotificationFactory.IsRunning);
		Assert.Equal("Local", SystemNotificationFactory.GetInstanceInformation().InstanceType);
	}

	/// <summary>
	/// Runs in a new application domain, whose factory reads the saved deployment spec.
	/// </summary>
	private static void SendThroughTheConfiguredInstance() {
		using(Notification service = SystemNotificationFactory.GetInstance(null)) {
			// The callback runs in the other domain, so results come back through AppDomain data.
			AppDomain.CurrentDomain.SetData("type", service.GetType().Name);
		}
		AppDomain.CurrentDomain.SetData("id", Email.Send(NewMessage("Intercepted")));
	}

	[Fact]
	public void TheInterceptorInstanceTypeRunsTheCallsThroughItsDelegator() {
		// The running factory in this domain has already read its configuration, so a new domain
		// is needed for it to read the saved Interceptor setting.
		ConfigurationSection configuration = Notification.Configuration;
		configuration.GetSubsection("DeploymentSpec").SetParameterValue("InstanceType", "Interceptor");
		Notification.SaveConfiguration(configuration);
		// Reuses this domain's setup so the new domain finds the same assemblies and configuration
		// files.
		AppDomain domain = AppDomain.CreateDomain("Interceptor", null, AppDomain.CurrentDomain.SetupInformation);
		try {
			domain.DoCallBack(SendThroughTheConfiguredInstance);
			Assert.Equal("SystemNotificationInterceptor", domain.GetData("type"));
			Assert.True((int)domain.GetData("id") > 0);
			_smtp.WaitForMail("Intercepted");
		}
		finally {
			// Unloading in finally disposes of the domain even when an assertion fails.
			AppDomain.Unload(domain);
		}
	}
}
