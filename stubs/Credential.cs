// Stand-in for the maker's BrariVan.Core.Credential library: a plain holder of the caller's
// identity; sign-in is not rebuilt.
namespace BrariVan.Core.Credential {
	using System;

	[Serializable]
	public class SecurityCredentials {
		public string UserName { get; set; }
	}
}
