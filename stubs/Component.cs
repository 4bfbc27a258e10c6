// Stand-in for the maker's BrariVan.Framework.Component library, written from its callers in src/.
namespace BrariVan.Framework.Component {
	using System;

	/// <summary>
	/// A service of the component framework; services are disposed after use.
	/// </summary>
	public interface IService : IDisposable {
	}

	public enum ComponentInstanceType {
		Any,
		Local
	}

	/// <summary>
	/// Describes a running service instance.
	/// </summary>
	[Serializable]
	public class InstanceInformation {
		public string ComponentName { get; set; }
		public string InstanceType { get; set; }
		public string Host { get; set; }
		public int Port { get; set; }
		public bool IsRunning { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ComponentMethodTypeAttribute : Attribute {
		public ComponentMethodTypeAttribute(string methodType) {
			MethodType = methodType;
		}

		public string MethodType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ComponentNameAttribute : Attribute {
		public ComponentNameAttribute(string name) {
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ComponentTypeAttribute : Attribute {
		public ComponentTypeAttribute(string type) {
			Type = type;
		}

		public string Type { get; private set; }
	}
}
