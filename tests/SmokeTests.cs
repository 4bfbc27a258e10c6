using System;
using BrariVan.Core.SystemNotification;
using BrariVan.Core.BOM.Notification;
using Xunit;

public class SmokeTests {
	[Fact]
	public void Schedule() {
		int id = Email.Schedule("a@example.com", "b@example.com", "s", "b", DateTime.Now.AddHours(1));
		using (var s = SystemNotificationFactory.GetInstance(null)) {
			Message m = s.GetNotificationMessage(id);
			Assert.Equal(MessageSendStatus.Scheduled, m.Status.MessageSendStatus);
			Assert.Single(m.QueuedMessages);
			Assert.Equal(3, m.Status.SendRetriesRemainingCount);
		}
	}
}
