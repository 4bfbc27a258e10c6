// Stand-in for the maker's BrariVan.Core.BOM.Common library, written from its callers in src/.
namespace BrariVan.Core.BOM.Common {
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A file kept in file storage, by its URI, with the name it is shown under.
	/// </summary>
	[Serializable]
	public class BaseAttachment {
		public string URI { get; set; }
		public string Name { get; set; }
	}

	[Serializable]
	public class BaseAttachmentCollection : Collection<BaseAttachment> {
	}
}
