namespace BrariVan.Core.BOM.Notification {
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A message template, found by its name and recipient type; its subject, body and text
	/// message hold the label and value tokens of content elements.
	/// </summary>
	[Serializable]
	public class Template {
		public string Name { get; set; }
		public int RecipientType { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public string TextMessage { get; set; }
		public bool ShouldIncludeAttachments { get; set; }
	}

	/// <summary>
	/// What a template editor shows of a content element.
	/// </summary>
	[Serializable]
	public class ContentElementInfo {
		public int Id { get; set; }
		public string LocalizedName { get; set; }
		public string LabelToken { get; set; }
		public string ValueToken { get; set; }
		public int ContentElementGroupId { get; set; }
	}

	/// <summary>
	/// A piece of content that a template can hold: its label token stands for its localized
	/// name, its value token for a value of the caller's token map.
	/// </summary>
	[Serializable]
	public class ContentElement : ContentElementInfo {
		public bool IsAvailableForSubject { get; set; }
		public bool IsAvailableForBody { get; set; }
	}

	[Serializable]
	public class ContentElementGroupInfo {
		public int Id { get; set; }
		public string Name { get; set; }
	}

	[Serializable]
	public class ContentElementCollection : Collection<ContentElement> {
	}

	[Serializable]
	public class ContentElementInfoCollection : Collection<ContentElementInfo> {
	}

	[Serializable]
	public class ContentElementGroupInfoCollection : Collection<ContentElementGroupInfo> {
	}
}
