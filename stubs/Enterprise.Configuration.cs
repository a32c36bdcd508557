// Stand-in for the maker's configuration framework: subsets are interfaces, their objects are property bags,
// and the configuration manager keeps them as XML through the server's settings service.
namespace Enterprise.Configuration {
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Enterprise.Configuration.Transport;

    public interface IObjectCreator {
        T CreateObject<T>();
    }

    public interface IConfigurationManager {
        T Load<T>();

        void Save<T>(T subset);

        void Modify<T>(Action<T> modify);
    }

    /// <summary>
    /// Makes an object for any subset interface.
    /// </summary>
    public sealed class SubsetTypeManager : IObjectCreator {
        public T CreateObject<T>() {
            return (T)SubsetObject.Create(typeof(T));
        }
    }

    /// <summary>
    /// Loads and saves subsets as XML through a settings service: each load makes a new object.
    /// </summary>
    public sealed class ConfigurationManager : IConfigurationManager {
        private readonly ISettingsService _settingsService;

        public ConfigurationManager(ISettingsService settingsService) {
            _settingsService = settingsService;
        }

        public T Load<T>() {
            return (T)SubsetXml.Read(_settingsService.GetSerializedSettings(typeof(T).AssemblyQualifiedName), typeof(T));
        }

        public void Save<T>(T subset) {
            _settingsService.SetSerializedSettings(typeof(T).AssemblyQualifiedName, SubsetXml.Write(subset, typeof(T)));
        }

        public void Modify<T>(Action<T> modify) {
            T subset = Load<T>();
            modify(subset);
            Save(subset);
        }
    }

    /// <summary>
    /// The property bag behind a subset interface: a property never set has its type's default,
    /// an empty list, or a new nested subset object.
    /// </summary>
    internal class SubsetObject : DispatchProxy {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        internal static object Create(Type subsetType) {
            return DispatchProxy.Create(subsetType, typeof(SubsetObject));
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args) {
            string property = targetMethod.Name.Substring("get_".Length);
            if (targetMethod.Name.StartsWith("set_", StringComparison.Ordinal)) {
                _values[property] = args[0];
                return null;
            }
            return _values.GetOrAdd(property, _ => DefaultValue(targetMethod.ReturnType));
        }

        private static object DefaultValue(Type type) {
            if (SubsetXml.IsList(type)) {
                return SubsetXml.NewList(type);
            }
            if (type.IsInterface) {
                return Create(type);
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Subset XML: the subset's element (its interface's name less the leading I) inside configuration,
    /// an element a property, a nested subset as an element with its own properties, a list as one element an item.
    /// </summary>
    internal static class SubsetXml {
        public static string ElementName(Type subsetType) {
            return subsetType.Name.Substring(1);
        }

        public static string Write(object subset, Type subsetType) {
            return new XElement("configuration", new XElement(ElementName(subsetType), Properties(subset, subsetType))).ToString();
        }

        public static object Read(string content, Type subsetType) {
            return Read(XDocument.Parse(content).Root.Elements().Single(), subsetType);
        }

        public static bool IsList(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>);
        }

        public static IList NewList(Type listType) {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(listType.GetGenericArguments()));
        }

        private static IEnumerable<PropertyInfo> PropertiesOf(Type subsetType) {
            return subsetType.GetInterfaces().Append(subsetType).SelectMany(type => type.GetProperties());
        }

        private static IEnumerable<XElement> Properties(object subset, Type subsetType) {
            return PropertiesOf(subsetType).Select(property => ToElement(property.Name, property.PropertyType, property.GetValue(subset)));
        }

        private static XElement ToElement(string name, Type type, object value) {
            if (value == null) {
                return null;
            }
            if (IsList(type)) {
                Type itemType = type.GetGenericArguments()[0];
                return new XElement(name, ((IEnumerable)value).Cast<object>().Select(item => ToElement(ElementName(itemType), itemType, item)));
            }
            return new XElement(name, type.IsInterface ? Properties(value, type) : value);
        }

        private static object Read(XElement element, Type subsetType) {
            object subset = SubsetObject.Create(subsetType);
            foreach (PropertyInfo property in PropertiesOf(subsetType)) {
                XElement value = element.Element(property.Name);
                if (value != null) {
                    property.SetValue(subset, FromElement(value, property.PropertyType));
                }
            }
            return subset;
        }

        private static object FromElement(XElement element, Type type) {
            if (IsList(type)) {
                IList list = NewList(type);
                foreach (XElement item in element.Elements()) {
                    list.Add(FromElement(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            if (type.IsInterface) {
                return Read(element, type);
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) {
                return Enum.Parse(type, element.Value);
            }
            return type == typeof(Guid) ? Guid.Parse(element.Value) : Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace Enterprise.Configuration.Transport {
    public interface ISettingsService {
        string GetSerializedSettings(string subsetName);

        void SetSerializedSettings(string subsetName, string content);
    }
}

namespace Enterprise.Configuration.Subsets.Updates {
    public enum UpdateSourceUsagePolicy {
        ConfigUpdateSources,
        SpecifiedUpdateSource
    }

    public enum UpdateResultCode {
        Successfully,
        NoAttemptToUpdate,
        SourceUnavailable
    }

    public interface IUpdateSourceSettings {
        UpdateSourceUsagePolicy UpdateSource { get; set; }

        string UserSpecifiedSource { get; set; }
    }

    public interface IUpdateStatus {
        UpdateResultCode? ResultCode { get; set; }
    }
}

namespace Enterprise.Configuration.Subsets.Miscellaneous {
    public interface IDebuggingSettings {
        bool IsAntiPhishingSilentDetectEnabled { get; set; }
    }
}
