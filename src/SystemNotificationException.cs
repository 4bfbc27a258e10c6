/*
 * Notification-specific exception whose constructors pass an error code, its parameters and any
 * wrapped exception straight to BaseException; the protected constructor supports serialization.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using System.Runtime.Serialization;

	using BrariVan.Framework.ErrorHandling;

	/// <summary>
	/// The debugger treats this class as non-user code, so Just My Code stepping skips it.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerNonUserCode]
	public class SystemNotificationException : BaseException {

		public SystemNotificationException() {
		}
		public SystemNotificationException(ErrorCode code, params object[] parameters) : base(code, parameters) {
		}
		public SystemNotificationException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) {
		}
		public SystemNotificationException(Exception wrappedException) : base(wrappedException) {
		}
		protected SystemNotificationException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
}
