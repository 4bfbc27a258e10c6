/*
 * Gives the notification service its data access, each DAO being a single shared instance got from
 * Instance(). Messages go through the caller's DBSession. Templates, content elements and content
 * element groups all come from one XML file, which is deserialized on first use and then kept in a
 * static field. The content DAOs return a new collection on each call, but its items are the
 * cached objects themselves, so changing an item changes what every later call sees.
 */
namespace BrariVan.Core.DAO.Notification {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;

	using BrariVan.Core.BOM.Notification;
	using BrariVan.Core.DataAccess;

	/// <summary>
	/// Stores and reads messages through the data session.
	/// </summary>
	public class MessageDAO {
		private static readonly MessageDAO _instance = new MessageDAO();

		public static MessageDAO Instance() {
			return _instance;
		}

		/// <summary>
		/// Inserts a new message or updates a stored one when the session saves its changes.
		/// </summary>
		public void Persist(DBSession session, Message message) {
			session.Attach(message);
		}

		public Message FindById(DBSession session, int messageId) {
			return session.Get<Message>(messageId);
		}
	}

	/// <summary>
	/// The templates, content elements and content element groups of the data file
	/// NotificationData.xml in the application's bin directory.
	/// </summary>
	public class NotificationData {
		/// <summary>
		/// Stays null until a load succeeds and is never reset afterwards, so later edits to the
		/// file are not seen while the app domain runs.
		/// </summary>
		private static NotificationData _data;

		public List<Template> Templates { get; set; }
		public ContentElementCollection ContentElements { get; set; }
		public ContentElementGroupInfoCollection ContentElementGroups { get; set; }

		internal static NotificationData Data {
			get {
				if(_data == null) {
					// When the app domain has no relative search path, the ?? puts the file
					// directly in the base directory; otherwise the file is looked for in that
					// folder under it.
					string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? "", "NotificationData.xml");
					using(FileStream stream = File.OpenRead(fileName)) {
						// If opening or deserializing throws, _data stays null and the next access
						// tries the load again.
						_data = (NotificationData)new XmlSerializer(typeof(NotificationData)).Deserialize(stream);
					}
				}
				return _data;
			}
		}
	}

	public class TemplateDAO {
		private static readonly TemplateDAO _instance = new TemplateDAO();

		public static TemplateDAO Instance() {
			return _instance;
		}

		/// <summary>
		/// Gets the template with the given name and recipient type, or null.
		/// </summary>
		public Template GetTemplate(DBSession session, String templateName, Int32 recipientType) {
			// The name match is case-sensitive. If two templates share a name and recipient type,
			// the one listed first in the file wins.
			return NotificationData.Data.Templates.FirstOrDefault(t => t.Name == templateName && t.RecipientType == recipientType);
		}
	}

	public class ContentElementGroupDAO {
		private static readonly ContentElementGroupDAO _instance = new ContentElementGroupDAO();

		public static ContentElementGroupDAO Instance() {
			return _instance;
		}

		public ContentElementGroupInfoCollection FindAllInfos(DBSession session) {
			ContentElementGroupInfoCollection infos = new ContentElementGroupInfoCollection();
			foreach(ContentElementGroupInfo group in NotificationData.Data.ContentElementGroups) {
				infos.Add(group);
			}
			return infos;
		}
	}

	public class ContentElementDAO {
		private static readonly ContentElementDAO _instance = new ContentElementDAO();

		public static ContentElementDAO Instance() {
			return _instance;
		}

		public ContentElementCollection GetAll(DBSession session) {
			ContentElementCollection elements = new ContentElementCollection();
			foreach(ContentElement element in NotificationData.Data.ContentElements) {
				elements.Add(element);
			}
			return elements;
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForSubject(DBSession session) {
			return FindInfos(e => e.IsAvailableForSubject);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForSubjectByGroup(DBSession session, Int32 contentElementGroupId) {
			return FindInfos(e => e.IsAvailableForSubject && e.ContentElementGroupId == contentElementGroupId);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForBody(DBSession session) {
			return FindInfos(e => e.IsAvailableForBody);
		}

		public ContentElementInfoCollection FindContentElementInfosAvailableForBodyByGroup(DBSession session, Int32 contentElementGroupId) {
			return FindInfos(e => e.IsAvailableForBody && e.ContentElementGroupId == contentElementGroupId);
		}

		private static ContentElementInfoCollection FindInfos(Func<ContentElement, bool> filter) {
			ContentElementInfoCollection infos = new ContentElementInfoCollection();
			// Matches keep file order and stay ContentElement objects, though they are added as
			// infos. For example, take elements in groups 1, 3 and 3 where only the last is
			// available for the body: the body-by-group call with 3 returns that one element, and
			// with 1 it returns an empty collection.
			foreach(ContentElement element in NotificationData.Data.ContentElements.Where(filter)) {
				infos.Add(element);
			}
			return infos;
		}
	}
}
