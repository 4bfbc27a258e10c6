/*
 * Serializable string-keyed settings map; EMailProvider reads its optional "testMode" entry.
 */
namespace BrariVan.Core.SystemNotification {
	using System;
	using System.Collections.Generic;

	[Serializable]
	public class NotificationConfigurationDictionary : Dictionary<string, string> {

		public NotificationConfigurationDictionary() : base() {
		}
	}
}
