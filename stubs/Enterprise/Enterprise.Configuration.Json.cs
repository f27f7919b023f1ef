// Stand-in for the product's configuration service: settings subsets read from one JSON file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Enterprise.Configuration
{
    /// <summary>
    /// Settings subsets by interface over a JSON file: <c>Load&lt;T&gt;()</c> gives a proxy implementing T over the
    /// object found under the key <c>typeof(T).Name</c> (a missing key or property gives the defaults).
    /// <c>Save</c> and <c>Modify</c> keep the subset in memory (the file is not written); a later <c>Load</c> sees it.
    /// After <c>KeepChangesIn</c> the kept subsets are also written to that file and read back from it by a later run.
    /// Each <c>Load</c> returns a new copy; <c>CreateObject</c> gives one with all defaults.
    /// </summary>
    public sealed class JsonConfiguration : IConfigurationManager, IConfigurationLoader, global::Common.UserScanExclusion.ISubsetTypeManager, IObjectCreator
    {
        private static readonly JsonDocumentOptions DocumentOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        internal static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly object _lock = new object();
        private readonly JsonObject _file;
        private JsonObject _kept = new JsonObject();
        private string _keptPath;
        private readonly Dictionary<Type, Storage.ISubsetStorage> _storages = new Dictionary<Type, Storage.ISubsetStorage>();

        public JsonConfiguration(string settingsPath)
        {
            if (settingsPath == null)
            {
                throw new ArgumentNullException(nameof(settingsPath));
            }

            var node = JsonNode.Parse(File.ReadAllText(settingsPath), documentOptions: DocumentOptions);
            _file = node as JsonObject ?? throw new InvalidDataException("The settings file must hold a JSON object: " + settingsPath);
        }

        public TSubset Load<TSubset>()
        {
            lock (_lock)
            {
                var type = typeof(TSubset);
                if (_storages.TryGetValue(type, out var storage))
                {
                    return (TSubset)storage.Load().Subset;
                }

                if (!_kept.TryGetPropertyValue(type.Name, out var json))
                {
                    json = Find(_file, type.Name);
                }

                return (TSubset)SubsetProxy.FromJson(json, type);
            }
        }

        public void Save<TSubset>(TSubset subset)
        {
            lock (_lock)
            {
                _kept[typeof(TSubset).Name] = SubsetProxy.ToJson(subset, typeof(TSubset));
                if (_keptPath != null)
                {
                    File.WriteAllText(_keptPath, _kept.ToJsonString(new JsonSerializerOptions(SerializerOptions) { WriteIndented = true }));
                }
            }
        }

        public void Modify<TSubset>(Action<TSubset> modification)
        {
            lock (_lock)
            {
                var subset = Load<TSubset>();
                modification(subset);
                Save(subset);
            }
        }

        /// <summary>Keeps the saved subsets in the file from now on, starting from those a previous run kept there.</summary>
        public void KeepChangesIn(string path)
        {
            lock (_lock)
            {
                _keptPath = path;
                if (File.Exists(path))
                {
                    _kept = (JsonObject)JsonNode.Parse(File.ReadAllText(path), documentOptions: DocumentOptions);
                }
            }
        }

        /// <summary>From now on the storage's subset is loaded from the storage, not from the file.</summary>
        public void Register(Storage.ISubsetStorage storage)
        {
            lock (_lock)
            {
                _storages[storage.SettingsType] = storage;
            }
        }

        /// <summary>A new settings object of the interface with every property at its default (for subset providers).</summary>
        public T CreateObject<T>()
        {
            return (T)SubsetProxy.FromJson(null, typeof(T));
        }

        internal static JsonNode Find(JsonObject json, string name)
        {
            if (json == null)
            {
                return null;
            }

            if (json.TryGetPropertyValue(name, out var value))
            {
                return value;
            }

            return json.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }

    /// <summary>The object behind a loaded subset: property values by name, read lazily from the JSON.</summary>
    public class SubsetProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private JsonObject _json;

        internal static object Create(Type interfaceType, JsonObject json)
        {
            var proxy = (SubsetProxy)DispatchProxy.Create(interfaceType, typeof(SubsetProxy));
            proxy._json = json == null ? null : (JsonObject)json.DeepClone();
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name;
            lock (_values)
            {
                if (name.StartsWith("get_", StringComparison.Ordinal) && args.Length == 0)
                {
                    var property = name.Substring(4);
                    if (!_values.TryGetValue(property, out var value))
                    {
                        value = FromJson(JsonConfiguration.Find(_json, property), targetMethod.ReturnType);
                        _values[property] = value;
                    }

                    return value;
                }

                if (name.StartsWith("set_", StringComparison.Ordinal) && args.Length == 1)
                {
                    _values[name.Substring(4)] = args[0];
                    return null;
                }
            }

            throw new NotSupportedException("A settings subset only has properties: " + targetMethod.DeclaringType?.Name + "." + name);
        }

        /// <summary>Turns a JSON value into a value of the given type; a missing value gives the default.</summary>
        internal static object FromJson(JsonNode node, Type type)
        {
            var elementType = GetListElementType(type);
            if (elementType != null)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                if (node is JsonArray array)
                {
                    foreach (var item in array)
                    {
                        list.Add(FromJson(item, elementType));
                    }
                }

                if (type.IsArray)
                {
                    var result = Array.CreateInstance(elementType, list.Count);
                    list.CopyTo(result, 0);
                    return result;
                }

                return list;
            }

            if (type.IsInterface)
            {
                return Create(type, node as JsonObject);
            }

            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            return node.Deserialize(type, JsonConfiguration.SerializerOptions);
        }

        /// <summary>Turns a value of the given type into JSON (interfaces by their properties).</summary>
        internal static JsonNode ToJson(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }

            var elementType = GetListElementType(type);
            if (elementType != null)
            {
                var array = new JsonArray();
                foreach (var item in (IEnumerable)value)
                {
                    array.Add(ToJson(item, elementType));
                }

                return array;
            }

            if (type.IsInterface)
            {
                var json = new JsonObject();
                foreach (var property in GetInterfaceProperties(type))
                {
                    if (property.GetIndexParameters().Length == 0 && property.CanRead && !json.ContainsKey(property.Name))
                    {
                        json[property.Name] = ToJson(property.GetValue(value), property.PropertyType);
                    }
                }

                return json;
            }

            return JsonSerializer.SerializeToNode(value, type, JsonConfiguration.SerializerOptions);
        }

        private static IEnumerable<PropertyInfo> GetInterfaceProperties(Type type)
        {
            return new[] { type }.Concat(type.GetInterfaces()).SelectMany(t => t.GetProperties());
        }

        /// <summary>The element type of an array, List&lt;T&gt; or list/collection/enumerable interface; null otherwise.</summary>
        private static Type GetListElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            if (!type.IsGenericType || type == typeof(string))
            {
                return null;
            }

            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>) ||
                definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
            {
                return type.GetGenericArguments()[0];
            }

            return null;
        }
    }
}
