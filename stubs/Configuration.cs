// Stand-in for the maker's BrariVan.Core.Configuration library, written from its callers in src/.
// A component's configuration is an XML file in the application's bin directory: the shipped
// "<component>.Configuration.xml" holds the defaults, and saved changes go to
// "<component>.Configuration.Saved.xml" (remote: "<component>.Configuration.Remote.xml").
namespace BrariVan.Core.Configuration {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml;

	using BrariVan.Framework.ErrorHandling;

	[Serializable]
	public sealed class ConfigurationErrorCode : ErrorCode {
		private ConfigurationErrorCode(string code) : base(code) {
		}

		[DefaultErrorMessage("The configuration could not be loaded: {0}")]
		public static readonly ConfigurationErrorCode ConfigurationBoostrapError = new ConfigurationErrorCode("Core.Configuration.001");
	}

	[Serializable]
	public class ConfigurationException : BaseException {
		public ConfigurationException(ErrorCode code, params object[] parameters) : base(code, parameters) {
		}

		protected ConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
		}
	}

	/// <summary>
	/// A named parameter with a value and attributes.
	/// </summary>
	public class ConfigurationParameter {
		public ConfigurationParameter(string name) {
			Name = name;
			Attributes = new Dictionary<string, string>();
		}

		public string Name { get; private set; }
		public string Value { get; set; }
		public Dictionary<string, string> Attributes { get; private set; }

		/// <summary>
		/// Gets the attribute's value, or null when the parameter has no such attribute.
		/// </summary>
		public string GetAttributeValue(string attributeName) {
			string value;
			return Attributes.TryGetValue(attributeName, out value) ? value : null;
		}
	}

	/// <summary>
	/// A named section of parameters and subsections.
	/// </summary>
	public class ConfigurationSection {
		public ConfigurationSection(string name) {
			Name = name;
			Parameters = new List<ConfigurationParameter>();
			Subsections = new List<ConfigurationSection>();
		}

		public string Name { get; private set; }
		public List<ConfigurationParameter> Parameters { get; private set; }
		public List<ConfigurationSection> Subsections { get; private set; }

		public ConfigurationSection GetSubsection(string name) {
			return Subsections.FirstOrDefault(s => s.Name == name);
		}

		public ConfigurationParameter GetParameter(string name) {
			return Parameters.FirstOrDefault(p => p.Name == name);
		}

		public string GetStringParameterValue(string parameterName) {
			ConfigurationParameter parameter = GetParameter(parameterName);
			return parameter == null ? null : parameter.Value;
		}

		public string GetAttributeValue(string parameterName, string attributeName) {
			return GetParameter(parameterName).GetAttributeValue(attributeName);
		}

		public void SetParameterValue(string parameterName, string value) {
			GetOrAddParameter(parameterName).Value = value;
		}

		public void SetParameterAttributeValue(string parameterName, string attributeName, string value) {
			GetOrAddParameter(parameterName).Attributes[attributeName] = value;
		}

		private ConfigurationParameter GetOrAddParameter(string parameterName) {
			ConfigurationParameter parameter = GetParameter(parameterName);
			if(parameter == null) {
				parameter = new ConfigurationParameter(parameterName);
				Parameters.Add(parameter);
			}
			return parameter;
		}

		/// <summary>
		/// Takes the other section's parameters and subsections into this section object and its
		/// subsection objects, so that references to them see the other's values.
		/// </summary>
		internal void CopyFrom(ConfigurationSection other) {
			Parameters.Clear();
			Parameters.AddRange(other.Parameters);
			foreach(ConfigurationSection otherSubsection in other.Subsections) {
				ConfigurationSection subsection = GetSubsection(otherSubsection.Name);
				if(subsection == null) {
					Subsections.Add(otherSubsection);
				}
				else {
					subsection.CopyFrom(otherSubsection);
				}
			}
		}

		internal static ConfigurationSection Read(XmlElement element) {
			ConfigurationSection section = new ConfigurationSection(element.GetAttribute("name"));
			foreach(XmlElement child in element.ChildNodes.OfType<XmlElement>()) {
				if(child.Name == "section") {
					section.Subsections.Add(Read(child));
					continue;
				}
				ConfigurationParameter parameter = new ConfigurationParameter(child.GetAttribute("name"));
				foreach(XmlAttribute attribute in child.Attributes) {
					if(attribute.Name == "value") {
						parameter.Value = attribute.Value;
					}
					else if(attribute.Name != "name") {
						parameter.Attributes[attribute.Name] = attribute.Value;
					}
				}
				section.Parameters.Add(parameter);
			}
			return section;
		}

		internal void Write(XmlWriter writer) {
			writer.WriteStartElement("section");
			writer.WriteAttributeString("name", Name);
			foreach(ConfigurationParameter parameter in Parameters) {
				writer.WriteStartElement("parameter");
				writer.WriteAttributeString("name", parameter.Name);
				if(parameter.Value != null) {
					writer.WriteAttributeString("value", parameter.Value);
				}
				foreach(KeyValuePair<string, string> attribute in parameter.Attributes) {
					writer.WriteAttributeString(attribute.Key, attribute.Value ?? "");
				}
				writer.WriteEndElement();
			}
			foreach(ConfigurationSection subsection in Subsections) {
				subsection.Write(writer);
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Reads and saves the configuration files of a component.
	/// </summary>
	public static class RampComponentConfiguration {
		public static string ConfigurationFolder {
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? ""); }
		}

		public static string GetFileName(string componentName, string kind) {
			return Path.Combine(ConfigurationFolder, componentName + ".Configuration" + kind + ".xml");
		}

		private static ConfigurationSection Load(string fileName) {
			try {
				XmlDocument document = new XmlDocument();
				document.Load(fileName);
				return ConfigurationSection.Read(document.DocumentElement);
			}
			catch(Exception e) when(e is IOException || e is XmlException) {
				throw new ConfigurationException(ConfigurationErrorCode.ConfigurationBoostrapError, e.Message);
			}
		}

		private static ConfigurationSection LoadSavedOrDefault(string componentName, string kind) {
			string fileName = GetFileName(componentName, kind);
			return File.Exists(fileName) ? Load(fileName) : GetComponentConfigurationDefault(componentName);
		}

		private static void Save(string componentName, string kind, ConfigurationSection section) {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using(XmlWriter writer = XmlWriter.Create(GetFileName(componentName, kind), settings)) {
				section.Write(writer);
			}
		}

		public static ConfigurationSection GetComponentConfiguration(string componentName) {
			return LoadSavedOrDefault(componentName, ".Saved");
		}

		public static ConfigurationSection GetComponentRemoteConfiguration(string componentName) {
			return LoadSavedOrDefault(componentName, ".Remote");
		}

		public static ConfigurationSection GetComponentConfigurationDefault(string componentName) {
			return Load(GetFileName(componentName, ""));
		}

		public static void SaveComponentConfiguration(string componentName, ConfigurationSection componentConfiguration) {
			Save(componentName, ".Saved", componentConfiguration);
		}

		public static void SaveComponentRemoteConfiguration(string componentName, ConfigurationSection componentConfiguration) {
			Save(componentName, ".Remote", componentConfiguration);
		}
	}

	/// <summary>
	/// The flags of the values changed since a handler was loaded; a flag never set reads false.
	/// </summary>
	public class ConfigurationUpdateFlagCollection {
		private readonly Dictionary<string, bool> _flags = new Dictionary<string, bool>();

		public bool this[string key] {
			get { return _flags.ContainsKey(key) && _flags[key]; }
			set { _flags[key] = value; }
		}

		internal void Clear() {
			_flags.Clear();
		}
	}

	/// <summary>
	/// Base of a component's configuration handlers: it loads the component configuration, and
	/// SaveChanges hands the latest saved configuration to SaveChangesCore and then saves it.
	/// </summary>
	public abstract class ConfigurationDataHandler {
		private readonly string _componentName;

		protected ConfigurationDataHandler(string componentName) {
			_componentName = componentName;
			ComponentRootSection = RampComponentConfiguration.GetComponentConfiguration(componentName);
			ConfigurationUpdateFlags = new ConfigurationUpdateFlagCollection();
		}

		public ConfigurationSection ComponentRootSection { get; private set; }

		protected ConfigurationUpdateFlagCollection ConfigurationUpdateFlags { get; private set; }

		public abstract ConfigurationDataHandler GetDefaultValues();

		protected abstract void SaveChangesCore(ConfigurationSection latestComponentRootSection);

		public void SaveChanges() {
			ConfigurationSection latest = RampComponentConfiguration.GetComponentConfiguration(_componentName);
			SaveChangesCore(latest);
			RampComponentConfiguration.SaveComponentConfiguration(_componentName, latest);
			ConfigurationUpdateFlags.Clear();
		}

		/// <summary>
		/// Puts the default configuration's values into this handler's sections.
		/// </summary>
		public void RestoreDefaultValues() {
			ComponentRootSection.CopyFrom(RampComponentConfiguration.GetComponentConfigurationDefault(_componentName));
		}
	}

	/// <summary>
	/// The deployment settings of a component, from its configuration's DeploymentSpec section.
	/// </summary>
	public class ComponentDeploymentSpec {
		public ComponentDeploymentSpec(string componentName) {
			ConfigurationSection section = RampComponentConfiguration.GetComponentConfiguration(componentName).GetSubsection("DeploymentSpec");
			ImplementationClass = section.GetStringParameterValue("ImplementationClass");
			InstanceType = section.GetStringParameterValue("InstanceType");
			ObserverClass = section.GetStringParameterValue("ObserverClass");
		}

		public string ImplementationClass { get; private set; }
		public string InstanceType { get; private set; }
		public string ObserverClass { get; private set; }
	}

	/// <summary>
	/// The component's internal configuration settings.
	/// </summary>
	public class OtherComponentConfiguration {
		protected OtherComponentConfiguration(string componentName) {
			ComponentName = componentName;
		}

		public string ComponentName { get; private set; }
	}
}
