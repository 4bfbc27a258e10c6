/*
 * Checks that exception messages come from their error code's text filled with the given
 * parameters and survive a binary serialization round trip. Checks that the token map finds a
 * token with or without braces. Checks that the SMTP provider's testMode setting skips delivery
 * only for a true value. Each send points at loopback port 1, so a real delivery attempt is
 * expected to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.SystemNotification;
using BrariVan.Framework.ErrorHandling;
using Xunit;

public class FrameworkTests {
	[Fact]
	public void AnExceptionsMessageIsItsCodesMessageFilledFromTheParameters() {
		// The parameter "Fax" fills the code's message template.
		Assert.Equal("Failed to create notification engine: Fax", new SystemNotificationException(SystemNotificationErrorCode.FailedToCreateNotificationEngine, "Fax").Message);
		// With an inner exception and a null parameter list, the message is the code's plain text
		// and the inner exception's text is not used.
		Assert.Equal("The requested notification message failed to send.", new SystemNotificationException(new Exception("inner"), SystemNotificationErrorCode.FailedToSendMessage, null).Message);
		// A general framework ErrorCode is accepted as well as a SystemNotificationErrorCode.
		Assert.Equal("The component failed to initialize.", new SystemNotificationException(new Exception("inner"), ErrorCode.ComponentInitializationError).Message);

		// Serializing and deserializing must restore both the error code and the already formatted
		// message.
		BinaryFormatter formatter = new BinaryFormatter();
		MemoryStream stream = new MemoryStream();
		formatter.Serialize(stream, new SystemNotificationException(SystemNotificationErrorCode.NotificationEngineNotFound, "Fax"));
		stream.Position = 0;
		SystemNotificationException copy = (SystemNotificationException)formatter.Deserialize(stream);
		Assert.Equal("Core.SystemNotification.001", copy.ErrorCode.Code);
		Assert.Equal("The requested notification engine cound not be found: Fax", copy.Message);
	}

	/// <summary>
	/// Fills the base class's delegate map, so each token's value is computed when it is looked up.
	/// </summary>
	private class OrderTokenMap : NotificationTemplateTokenMap {
		protected override void InitializeFormattedValueDelegateMap() {
			_formattedValueDelegateMap["OrderNumber"] = () => "42";
			// A delegate returning null is read back as an empty string, as the OrderDate
			// assertion below shows.
			_formattedValueDelegateMap["OrderDate"] = () => null;
		}
	}

	[Fact]
	public void TheTokenMapLooksUpATokenWithOrWithoutBraces() {
		OrderTokenMap map = new OrderTokenMap();

		Assert.Equal("42", map["{OrderNumber}"]);
		Assert.Equal("42", map["OrderNumber"]);
		Assert.Equal("", map["{OrderDate}"]);
		// A token with no delegate throws rather than giving an empty string.
		Assert.Throws<KeyNotFoundException>(() => map["{CustomerName}"]);
	}

	private static Message NewMessage() {
		Message message = new Message();
		message.FromAddress = new FromAddress { Address = "shop@example.com" };
		message.ToAddresses.Add("customer@example.com", "");
		return message;
	}

	/// <summary>
	/// Nothing listens on port 1, so Send returns normally only when test mode skips delivery.
	/// </summary>
	private static void Send(string testMode) {
		NotificationConfigurationDictionary settings = new NotificationConfigurationDictionary();
		settings.Add("host", "127.0.0.1");
		settings.Add("port", "1");
		settings.Add("testMode", testMode);
		new SmtpEmailProvider(settings).SendNotification(NewMessage());
	}

	[Fact]
	public void TestModeSendsNothingAndOnlyATrueValueTurnsItOn() {
		// Both capitalisations count as true, while "yes" and "false" leave test mode off and the
		// send fails.
		Send("True");
		Send("true");
		Assert.ThrowsAny<Exception>(() => Send("yes"));
		Assert.ThrowsAny<Exception>(() => Send("false"));
	}
}
