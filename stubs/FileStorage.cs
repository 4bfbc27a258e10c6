// Stand-in for the maker's BrariVan.Core.FileStorage service: each repository is a folder below
// the FileStorage folder of the application's bin directory.
namespace BrariVan.Core.FileStorage {
	using System;
	using System.IO;

	using BrariVan.Core.Credential;

	public class FileContent {
		public byte[] RawBytes { get; set; }
	}

	public static class FileStoragePath {
		/// <summary>
		/// Gets the path inside a repository of a URI such as "filestorage:///reports/a.pdf".
		/// </summary>
		public static string GetFileStoragePath(string uri) {
			return Uri.UnescapeDataString(new Uri(uri).AbsolutePath).TrimStart('/');
		}
	}

	public static class FileStorageFactory {
		public static FileStorage GetInstance(SecurityCredentials credentials) {
			return new FileStorage();
		}
	}

	public class FileStorage : IDisposable {
		public static string RootFolder {
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? "", "FileStorage"); }
		}

		public FileContent Get(string repositoryName, string path) {
			FileContent content = new FileContent();
			content.RawBytes = File.ReadAllBytes(Path.Combine(RootFolder, repositoryName, path));
			return content;
		}

		public void Dispose() {
		}
	}
}
