/*
 * Checks that changes to the notification component's configuration are saved and then read back
 * by new configuration objects and by the next send. The class runs in the "Smtp" collection,
 * which gives it an SmtpServer to receive mail. Each test ends by restoring the shipped
 * configuration, so settings saved by one test do not reach the next. The typed views are checked
 * alongside raw edits to a ConfigurationSection saved through SaveConfiguration or
 * SaveRemoteConfiguration.
 */
using System;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.Configuration;
using BrariVan.Core.SystemNotification;
using Xunit;
using Notification = BrariVan.Core.SystemNotification.SystemNotification;

[Collection("Smtp")]
public class ConfigurationTests : IDisposable {
	private readonly SmtpServer _smtp;

	public ConfigurationTests(SmtpServer smtp) {
		_smtp = smtp;
	}

	/// <summary>
	/// xUnit disposes the test class instance after each test, so this runs after every test here.
	/// </summary>
	public void Dispose() {
		SmtpServer.RestoreShippedConfiguration();
	}

	[Fact]
	public void SmtpSettingsAreSavedWithTheirPasswordEncryptedAndUsedByTheNextSend() {
		SmtpConfiguration smtp = Notification.ConfigurationManager.SmtpConfiguration;
		// Only the port is kept from the current settings; it is compared with the saved one later
		// to show that saving the other fields leaves it unchanged.
		int port = smtp.PortNumber;
		smtp.HostName = "127.0.0.1";
		smtp.UserName = "mailer";
		smtp.Password = "secret";
		smtp.EnableSsl = true;
		smtp.SaveChanges();

		// A fresh object reads the saved settings, so these asserts show what was stored, with the
		// password given back decrypted.
		SmtpConfiguration saved = new SmtpConfiguration();
		Assert.Equal("127.0.0.1", saved.HostName);
		Assert.Equal(port, saved.PortNumber);
		Assert.Equal("mailer", saved.UserName);
		Assert.Equal("secret", saved.Password);
		Assert.True(saved.EnableSsl);
		// The raw attribute in the stored section is not the plain password.
		Assert.NotEqual("secret", Notification.Configuration.GetSubsection("notificationProviders").GetAttributeValue("Smtp", "password"));
		// With SSL turned on, the test expects the send to fail with SystemNotificationException;
		// turning SSL off again lets the same settings reach the test server.
		Assert.Throws<SystemNotificationException>(() => Email.Send("shop@example.com", "customer@example.com", "Over SSL", "Body"));

		saved.EnableSsl = false;
		saved.SaveChanges();
		Email.Send("shop@example.com", "customer@example.com", "Saved settings", "Body");
		// Waits for the test server to receive a message with this subject.
		_smtp.WaitForMail("Saved settings");
	}

	[Fact]
	public void ASavedAttachmentRuleIsSeenByTheNextSend() {
		GeneralConfiguration general = Notification.ConfigurationManager.GeneralConfiguration;
		Assert.False(general.RemoveAttachmentsAfterSuccessfulSend);
		general.RemoveAttachmentsAfterSuccessfulSend = true;
		general.SaveChanges();
		Assert.True(new GeneralConfiguration().RemoveAttachmentsAfterSuccessfulSend);
		// The test also expects the failed-send rule to read true after this save.
		Assert.True(new GeneralConfiguration().RemoveAttachmentsAfterFailedSend);

		Message message = ServiceTests.NewMessage("Rule " + Guid.NewGuid());
		message.Attachments.Add(new Attachment { FileName = "a.txt", FileData = new byte[] { 1 } });
		// Send returns the id under which the message was stored; the stored copy is then read
		// back with no attachments.
		int messageId = Email.Send(message);

		using(Notification service = SystemNotificationFactory.GetInstance(null)) {
			Assert.Empty(service.GetNotificationMessage(messageId).Attachments);
		}

		ConfigurationSection configuration = Notification.Configuration;
		// "yes" is not a bool literal, yet the test expects it to read as true rather than as the
		// false value seen before the change.
		configuration.GetSubsection("messageAttachmentRules").SetParameterValue("removeAttachmentsAfterSuccessfulSend", "yes");
		Notification.SaveConfiguration(configuration);
		Assert.True(new GeneralConfiguration().RemoveAttachmentsAfterSuccessfulSend);
	}

	[Fact]
	public void MonitorSettingsAreSavedAndFallBackToTheirDefaults() {
		NotificationMonitorConfiguration monitor = Notification.ConfigurationManager.NotificationMonitorConfiguration;
		monitor.SendTimeoutMinutes = 45;
		monitor.MessageBlockSize = 7;
		monitor.SaveChanges();

		NotificationMonitorConfiguration saved = Notification.ConfigurationManager.NotificationMonitorConfiguration;
		Assert.Equal(45, saved.SendTimeoutMinutes);
		Assert.Equal(7, saved.MessageBlockSize);
		// GetDefaultValues gives the shipped values, 30 minutes and 100 messages, separate from
		// the saved ones.
		NotificationMonitorConfiguration defaults = (NotificationMonitorConfiguration)saved.GetDefaultValues();
		Assert.Equal(30, defaults.SendTimeoutMinutes);
		Assert.Equal(100, defaults.MessageBlockSize);

		ConfigurationSection configuration = Notification.Configuration;
		// An attribute that is not a number makes MessageBlockSize fall back to its default of
		// 100.
		configuration.GetSubsection("NotificationMonitor").SetParameterAttributeValue("monitoringCycle", "messageBlockSize", "many");
		Notification.SaveConfiguration(configuration);
		Assert.Equal(100, Notification.ConfigurationManager.NotificationMonitorConfiguration.MessageBlockSize);
	}

	[Fact]
	public void TheComponentConfigurationsAreSavedApartFromTheShippedDefaults() {
		ConfigurationSection remote = Notification.RemoteConfiguration;
		remote.GetSubsection("DeploymentSpec").SetParameterValue("InstanceType", "Interceptor");
		Notification.SaveRemoteConfiguration(remote);

		// The remote section keeps its own copy: only it shows Interceptor, while the local
		// section, the defaults and the typed DeploymentSpec still show Local.
		Assert.Equal("Interceptor", Notification.RemoteConfiguration.GetSubsection("DeploymentSpec").GetStringParameterValue("InstanceType"));
		Assert.Equal("Local", Notification.Configuration.GetSubsection("DeploymentSpec").GetStringParameterValue("InstanceType"));
		Assert.Equal("Local", Notification.ConfigurationDefault.GetSubsection("DeploymentSpec").GetStringParameterValue("InstanceType"));
		Assert.Equal("Local", Notification.ConfigurationManager.DeploymentSpec.InstanceType);
		Assert.Equal("BrariVan.Core.SystemNotification", Notification.ConfigurationManager.OtherConfiguration.ComponentName);
		// Removes the component's .Remote file, found by its GetFileName path, so the saved
		// InstanceType does not stay for later tests.
		System.IO.File.Delete(RampComponentConfiguration.GetFileName("BrariVan.Core.SystemNotification", ".Remote"));
	}
}
