// Stand-in for the maker's BrariVan.Framework.ErrorHandling library, written from its callers in src/.
namespace BrariVan.Framework.ErrorHandling {
	using System;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization;

	/// <summary>
	/// Marks a static error code field with the message that BaseException shows for it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DefaultErrorMessageAttribute : Attribute {
		public DefaultErrorMessageAttribute(string message) {
			Message = message;
		}

		public string Message { get; private set; }
	}

	/// <summary>
	/// An error code; each one is a static field of ErrorCode or of a subclass.
	/// </summary>
	[Serializable]
	public class ErrorCode {
		[DefaultErrorMessage("The component failed to initialize.")]
		public static readonly ErrorCode ComponentInitializationError = new ErrorCode("Framework.Component.001");

		protected ErrorCode(string code) {
			Code = code;
		}

		public string Code { get; private set; }

		/// <summary>
		/// Gets the message of the field that holds this code, or null.
		/// </summary>
		public string DefaultErrorMessage {
			get {
				FieldInfo field = Field;
				DefaultErrorMessageAttribute attribute = field == null ? null : (DefaultErrorMessageAttribute)Attribute.GetCustomAttribute(field, typeof(DefaultErrorMessageAttribute));
				return attribute == null ? null : attribute.Message;
			}
		}

		private FieldInfo Field {
			get {
				return GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
					.FirstOrDefault(f => f.GetValue(null) is ErrorCode && ((ErrorCode)f.GetValue(null)).Code == Code);
			}
		}

		/// <summary>
		/// The name of the field that holds this code, such as "FailedToSendMessage".
		/// </summary>
		public override string ToString() {
			FieldInfo field = Field;
			return field == null ? Code : field.Name;
		}
	}

	/// <summary>
	/// Base of the framework's exceptions: the message is the error code's default message with
	/// {0}, {1}... filled from the parameters.
	/// </summary>
	[Serializable]
	public class BaseException : Exception {
		private readonly ErrorCode _errorCode;
		private readonly object[] _parameters;

		public BaseException() {
		}

		public BaseException(ErrorCode code, params object[] parameters) : this(null, code, parameters) {
		}

		public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(null, wrappedException) {
			_errorCode = code;
			_parameters = parameters ?? new object[0];
		}

		public BaseException(Exception wrappedException) : base(null, wrappedException) {
		}

		protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) {
			_errorCode = (ErrorCode)info.GetValue("ErrorCode", typeof(ErrorCode));
			_parameters = (object[])info.GetValue("Parameters", typeof(object[]));
		}

		public ErrorCode ErrorCode {
			get { return _errorCode; }
		}

		public override string Message {
			get {
				string message = _errorCode == null ? null : _errorCode.DefaultErrorMessage;
				if(message == null) {
					return InnerException != null ? InnerException.Message : base.Message;
				}
				try {
					return String.Format(message, _parameters);
				}
				catch(FormatException) {
					// Fewer parameters than placeholders: the message is shown as it is.
					return message;
				}
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("ErrorCode", _errorCode);
			info.AddValue("Parameters", _parameters);
		}
	}
}
