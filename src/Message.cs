namespace BrariVan.Core.BOM.Notification {
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// A notification message with its sender, recipients, content, attachments, send status and
	/// queue entries.
	/// </summary>
	[Serializable]
	public class Message {
		public Message() {
			ToAddresses = new ToAddressCollection();
			Status = new MessageStatus();
			QueuedMessages = new QueuedMessageCollection(this);
			Attachments = new AttachmentCollection();
		}

		/// <summary>
		/// The id given when the message is first stored; 0 until then.
		/// </summary>
		public int Id { get; set; }

		public bool IsTransient {
			get { return Id == 0; }
		}

		public DateTime CreateDate { get; set; }
		public FromAddress FromAddress { get; set; }
		public ToAddressCollection ToAddresses { get; private set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public MessageStatus Status { get; set; }

		/// <summary>
		/// Over SOAP a queue entry travels as the QueuedMessage that holds its message.
		/// </summary>
		[XmlIgnore]
		public QueuedMessageCollection QueuedMessages { get; private set; }

		public AttachmentCollection Attachments { get; private set; }
	}

	public enum MessageSendStatus {
		Scheduled,
		Sent,
		Failed
	}

	[Serializable]
	public class MessageStatus {
		public MessageStatus() {
			ErrorSummaries = new ErrorSummaryCollection();
		}

		public DateTime? ScheduledSendDate { get; set; }
		public int? SendRetriesRemainingCount { get; set; }
		public DateTime StatusDate { get; set; }
		public MessageSendStatus MessageSendStatus { get; set; }
		public string EngineName { get; set; }
		public ErrorSummaryCollection ErrorSummaries { get; private set; }
	}

	/// <summary>
	/// A message's entry in the send queue.
	/// </summary>
	[Serializable]
	public class QueuedMessage {
		private Message _message;

		/// <summary>
		/// Setting the message also enters this queue entry in the message's QueuedMessages.
		/// </summary>
		public Message Message {
			get { return _message; }
			set {
				_message = value;
				if(value != null && !value.QueuedMessages.Contains(this)) {
					value.QueuedMessages.Add(this);
				}
			}
		}

		public DateTime StatusDate { get; set; }
		public DateTime? ScheduledSendDate { get; set; }
		public int? EngineInstanceId { get; set; }
	}

	/// <summary>
	/// The queue entries of one message; an entry added here gets that message.
	/// </summary>
	[Serializable]
	public class QueuedMessageCollection : Collection<QueuedMessage> {
		private readonly Message _message;

		public QueuedMessageCollection(Message message) {
			_message = message;
		}

		protected override void InsertItem(int index, QueuedMessage item) {
			base.InsertItem(index, item);
			item.Message = _message;
		}
	}

	[Serializable]
	public class FromAddress {
		public string Address { get; set; }
		public string DisplayName { get; set; }
	}

	[Serializable]
	public class ToAddress {
		public string Address { get; set; }
		public string DisplayName { get; set; }
	}

	[Serializable]
	public class ToAddressCollection : Collection<ToAddress> {
		public void Add(string address, string displayName) {
			ToAddress toAddress = new ToAddress();
			toAddress.Address = address;
			toAddress.DisplayName = displayName;
			Add(toAddress);
		}

		public void Add(ToAddressCollection toAddresses) {
			foreach(ToAddress toAddress in toAddresses) {
				Add(toAddress);
			}
		}
	}

	[Serializable]
	public class Attachment {
		public string FileName { get; set; }
		public byte[] FileData { get; set; }
	}

	[Serializable]
	public class AttachmentCollection : Collection<Attachment> {
	}

	[Serializable]
	public class ErrorSummary {
		public string Code { get; set; }
		public string ErrorMessage { get; set; }
		public DateTime ErrorDate { get; set; }
	}

	[Serializable]
	public class ErrorSummaryCollection : Collection<ErrorSummary> {
	}
}
