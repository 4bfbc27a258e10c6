/*
 * Serializable read-only view over a given NotificationEngine list; it wraps rather than copies,
 * so changes to that list show through.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using System.Collections.ObjectModel;
	
	[Serializable]
	public class NotificationEngineCollection : ReadOnlyCollection<NotificationEngine> {
		public NotificationEngineCollection(System.Collections.Generic.IList<NotificationEngine> notificationEngines) : base(notificationEngines) {
		}
	}
}
