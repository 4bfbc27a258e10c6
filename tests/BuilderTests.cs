/*
 * Builds notification messages through TemplateMessageBuilder, HtmlDecorator and
 * TruncationDecorator and checks the results. NewBuilder opens a session on the in-process store
 * and reads a template by name and recipient type from the notification service. It then gives the
 * builder that session, a fixed sender and recipient, a token map and attachments from the
 * "documents" file repository. The token maps return fixed strings, so the expected subjects and
 * bodies can be spelt out in full. PlainBuilder gives the decorators a known body without any
 * template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrariVan.Core.BOM.Common;
using BrariVan.Core.BOM.Notification;
using BrariVan.Core.DataAccess;
using BrariVan.Core.SystemNotification;
using Xunit;
using Notification = BrariVan.Core.SystemNotification.SystemNotification;

public class BuilderTests {
	/// <summary>
	/// Each entry maps a template token name to a delegate that gives its text; the
	/// OrderConfirmation test expects all four values in the subject and body.
	/// </summary>
	private class OrderTokenMap : NotificationTemplateTokenMap {
		protected override void InitializeFormattedValueDelegateMap() {
			_formattedValueDelegateMap["OrderNumber"] = () => "42";
			_formattedValueDelegateMap["OrderDate"] = () => "2026-12-14";
			_formattedValueDelegateMap["CustomerName"] = () => "Jane";
			_formattedValueDelegateMap["CustomerEmail"] = () => "jane@example.com";
		}
	}

	/// <summary>
	/// A builder with no template: its message holds only the given body, so a decorator's output
	/// can be checked against it.
	/// </summary>
	private class PlainBuilder : MessageBuilder {
		private readonly string _body;

		public PlainBuilder(string body) {
			_body = body;
		}

		public override Message BuildMessage() {
			return new Message { Body = _body };
		}
	}

	private static TemplateMessageBuilder NewBuilder(string templateName, int recipientType, NotificationTemplateTokenMap tokenMap, BaseAttachmentCollection attachments, bool isTextMessage) {
		DBSession session = DBSession.OpenNew(null).Connect();
		ToAddressCollection to = new ToAddressCollection();
		to.Add("jane@example.com", "Jane");
		// The service is disposed once the template is read, while the session stays open and is
		// handed to the builder.
		using(Notification service = SystemNotificationFactory.GetInstance(null)) {
			Template template = service.GetTemplate(session, templateName, recipientType);
			return new TemplateMessageBuilder(session, new FromAddress { Address = "shop@example.com" }, to, template, tokenMap, attachments, "documents", isTextMessage);
		}
	}

	[Fact]
	public void AnEmailTemplateGetsItsTokensReplacedAndTheAttachmentsThatCanBeLoaded() {
		Directory.CreateDirectory(Path.Combine(BrariVan.Core.FileStorage.FileStorage.RootFolder, "documents", "terms"));
		File.WriteAllText(Path.Combine(BrariVan.Core.FileStorage.FileStorage.RootFolder, "documents", "terms", "terms.txt"), "Terms");
		BaseAttachmentCollection attachments = new BaseAttachmentCollection();
		attachments.Add(new BaseAttachment { URI = "filestorage:///terms/terms.txt", Name = "Terms.txt" });
		attachments.Add(new BaseAttachment { URI = "filestorage:///terms/missing.txt", Name = "Missing.txt" });

		Message message = NewBuilder("OrderConfirmation", 1, new OrderTokenMap(), attachments, false).BuildMessage();

		Assert.Equal("Order number 42 for Jane", message.Subject);
		Assert.Equal("Order number: 42\nOrder date: 2026-12-14\nWe will write to jane@example.com.", message.Body);
		Assert.Equal("shop@example.com", message.FromAddress.Address);
		Assert.Equal("jane@example.com", message.ToAddresses.Single().Address);
		// Only the attachment whose file exists is in the message, so an attachment that cannot be
		// loaded is dropped instead of failing the build.
		Assert.Equal("Terms.txt", message.Attachments.Single().FileName);
		Assert.Equal("Terms", System.Text.Encoding.ASCII.GetString(message.Attachments[0].FileData));
	}

	/// <summary>
	/// Lacks OrderDate, CustomerName and CustomerEmail, which the OrderConfirmation template uses,
	/// so the build hits a missing key.
	/// </summary>
	private class OrderNumberOnlyTokenMap : NotificationTemplateTokenMap {
		protected override void InitializeFormattedValueDelegateMap() {
			_formattedValueDelegateMap["OrderNumber"] = () => "42";
		}
	}

	[Fact]
	public void AValueTokenThatTheMapLacksFailsTheBuild() {
		Assert.Throws<KeyNotFoundException>(() => NewBuilder("OrderConfirmation", 1, new OrderNumberOnlyTokenMap(), new BaseAttachmentCollection(), false).BuildMessage());
	}

	[Fact]
	public void ATextMessageHasNoSubjectAndIsCutToItsLength() {
		TemplateMessageBuilder builder = NewBuilder("OrderShipped", 2, new OrderTokenMap(), null, true);
		// The expected body is exactly 30 characters, and "Your order 42 of 2026-12-14 ha" ends
		// mid-word, so the cut falls on the length and not on a word boundary.
		builder.MaxTextMessageLength = 30;

		Message message = builder.BuildMessage();

		Assert.Equal("", message.Subject);
		Assert.Equal("Your order 42 of 2026-12-14 ha", message.Body);
	}

	[Fact]
	public void HtmlDecoratorWrapsTheBodyWithLinks() {
		// The C# literal holds the UNC path \\server\share\terms.txt, and the body has one line
		// break.
		string body = new HtmlDecorator(new PlainBuilder("Visit www.example.com today" + Environment.NewLine + "Write to help@example.com or open \\\\server\\share\\terms.txt now")).BuildMessage().Body;

		Assert.True(HtmlDecorator.IsHtml(body));
		Assert.False(HtmlDecorator.IsHtml("Plain"));
		Assert.EndsWith("</FONT></DIV></BODY></HTML>", body);
		Assert.Contains("Visit <a href=\"http://www.example.com\">http://www.example.com</a> today<br>", body);
		Assert.Contains("Write to <a href=\"mailto:help@example.com\">mailto:help@example.com</a> or", body);
		Assert.Contains("open <a href=\"file:///\\\\server\\share\\terms.txt\">\\\\server\\share\\terms.txt</a> now", body);

		string captioned = HtmlDecorator.WrapInHtml("Dear Jane," + Environment.NewLine + Environment.NewLine + "www.example.com" + Environment.NewLine + "Our terms" + Environment.NewLine + "\\\\server\\terms.txt");
		Assert.Contains("<br><a href=\"http://www.example.com\">http://www.example.com</a><br>", captioned);
		// With WrapInHtml, the line just before a UNC path becomes that link's text, while the
		// bare www line keeps its own address as the text.
		Assert.Contains("<a href=\"file:///\\\\server\\terms.txt\">Our terms</a>", captioned);
	}

	[Fact]
	public void TruncationDecoratorCutsTheBody() {
		Assert.Equal("Hello", new TruncationDecorator(new PlainBuilder("Hello world"), 5).BuildMessage().Body);
		// A null body stays null instead of throwing.
		Assert.Null(new TruncationDecorator(new PlainBuilder(null), 5).BuildMessage().Body);
	}
}
