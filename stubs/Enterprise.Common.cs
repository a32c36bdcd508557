// Stand-in for the maker's Enterprise.Common framework: only the members that the test facade calls.
namespace Enterprise.Common {
    using System;
    using System.Diagnostics;

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NullIsOkAttribute : Attribute {
    }

    public static class Guard {
        public static void CheckTrue(bool condition, string message) {
            if (!condition) {
                throw new ArgumentException(message);
            }
        }

        public static void CheckInvariant(bool condition, string message) {
            if (!condition) {
                throw new InvalidOperationException(message);
            }
        }

        public static void CheckNotNull(object value, string name) {
            if (value == null) {
                throw new ArgumentNullException(name);
            }
        }

        public static void CheckNotEmpty(string value, string name) {
            CheckNotNull(value, name);
            CheckTrue(value.Length != 0, name + " must not be empty.");
        }
    }

    public static class Actions {
        public static void DoNothing<T>(T argument) {
        }
    }

    public static class StringExtensions {
        public static bool IsNullOrWhiteSpace(this string value) {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string GetDefaultIfNullOrWhiteSpace(this string value, string defaultValue) {
            return value.IsNullOrWhiteSpace() ? defaultValue : value;
        }
    }

    public sealed class ExecutionTimer {
        public TimeSpan ElapsedTime { get; private set; }

        public T MeasuredExecute<T>(Func<T> action) {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try {
                return action();
            } finally {
                ElapsedTime = stopwatch.Elapsed;
            }
        }
    }
}

namespace Enterprise.Common.Collections {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionExtensions {
        public static string JoinToString<T>(this IEnumerable<T> items, string separator) {
            return string.Join(separator, items);
        }

        public static void ReplaceContentWithRange<T>(this ICollection<T> collection, IEnumerable<T> items) {
            collection.Clear();
            foreach (T item in items) {
                collection.Add(item);
            }
        }

        public static DisposableCollection<T> ToDisposableCollection<T>(this IEnumerable<T> items) where T : IDisposable {
            return new DisposableCollection<T>(items.ToList());
        }
    }

    public sealed class DisposableCollection<T> : IEnumerable<T>, IDisposable where T : IDisposable {
        private readonly List<T> _items;

        internal DisposableCollection(List<T> items) {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator() {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public void Dispose() {
            _items.ForEach(item => item.Dispose());
        }
    }
}

namespace Enterprise.Common.Services {
    public interface IProvider {
        T GetService<T>();
    }
}

namespace Enterprise.Common.Logging {
    public interface IComponentLogger {
    }

    /// <summary>
    /// The plain logger that callers pass to the server API.
    /// </summary>
    public sealed class ComponentLogger : IComponentLogger {
    }
}

namespace Enterprise.Common.LiteContainer {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Enterprise.Common.Logging;

    public interface ILiteContainer : IDisposable {
        event Action ProvidersRegistrationCompleted;

        void Register<T>(Func<T> provider, string name = null);

        T Resolve<T>(string name = null);

        void OnProvidersRegistrationIsComplete();
    }

    public sealed class StrictXmlOverridableLiteContainerFactory {
        public StrictXmlOverridableLiteContainerFactory(IComponentLogger componentLogger) {
        }

        public ILiteContainer CreateContainer(string containerName) {
            return new LiteContainer();
        }
    }

    /// <summary>
    /// Creates each registered object once, on its first resolution, and disposes what it created.
    /// </summary>
    internal sealed class LiteContainer : ILiteContainer {
        private readonly Dictionary<(Type, string), Func<object>> _providers = new Dictionary<(Type, string), Func<object>>();
        private readonly Dictionary<(Type, string), object> _objects = new Dictionary<(Type, string), object>();

        public event Action ProvidersRegistrationCompleted = () => { };

        public void Register<T>(Func<T> provider, string name = null) {
            _providers.Add((typeof(T), name), () => provider());
        }

        public T Resolve<T>(string name = null) {
            lock (_objects) {
                if (!_objects.TryGetValue((typeof(T), name), out object value)) {
                    value = _providers[(typeof(T), name)]();
                    _objects.Add((typeof(T), name), value);
                }
                return (T)value;
            }
        }

        public void OnProvidersRegistrationIsComplete() {
            ProvidersRegistrationCompleted();
        }

        public void Dispose() {
            lock (_objects) {
                foreach (IDisposable created in _objects.Values.OfType<IDisposable>().Distinct()) {
                    created.Dispose();
                }
                _objects.Clear();
            }
        }
    }
}

namespace Enterprise.Common.LiteContainer.EagerInitialization {
    public interface IEagerObjectsInitializer {
        void InitializeEagerly<T>();
    }

    /// <summary>
    /// Resolves the objects named to it as soon as the container's registration is complete.
    /// </summary>
    public sealed class EagerObjectsInitializer : IEagerObjectsInitializer {
        private readonly ILiteContainer _container;

        public EagerObjectsInitializer(ILiteContainer container) {
            _container = container;
        }

        public void InitializeEagerly<T>() {
            _container.ProvidersRegistrationCompleted += () => _container.Resolve<T>();
        }
    }
}
