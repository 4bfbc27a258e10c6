// Stand-in for the maker's BrariVan.Utility.CodeGeneration and BrariVan.Utility.Common libraries,
// written from their callers in src/.
namespace BrariVan.Utility.CodeGeneration {
	using System;

	/// <summary>
	/// Names the DAO method that a generated service method delegates to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class DAOMethodAttribute : Attribute {
		public DAOMethodAttribute(string daoNamespace, string daoMethod, string serviceMethod) {
			DAONamespace = daoNamespace;
			DAOMethod = daoMethod;
			ServiceMethod = serviceMethod;
		}

		public string DAONamespace { get; private set; }
		public string DAOMethod { get; private set; }
		public string ServiceMethod { get; private set; }
	}
}

namespace BrariVan.Utility.Common {
	using System;

	public static class ValueUtility {
		public static bool IsEmptyOrNullString(string value) {
			return String.IsNullOrEmpty(value);
		}

		public static bool IsNotEmptyOrNullString(string value) {
			return !String.IsNullOrEmpty(value);
		}

		public static void AssertNotNullObject(string name, object value) {
			if(value == null) {
				throw new ArgumentNullException(name);
			}
		}
	}

	/// <summary>
	/// The bytes that a web method returns.
	/// </summary>
	[Serializable]
	public class WebServicePayload {
		public byte[] Payload { get; set; }
	}
}
