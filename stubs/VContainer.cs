// Stand-in for VContainer's container API; a small real DI container (register, build, resolve; singleton, scoped or transient), not the library.
using System;
using System.Collections.Generic;

namespace VContainer
{
    public enum Lifetime
    {
        Transient,
        Singleton,
        // One instance per container scope; there are no child scopes here, so the root scope's one.
        Scoped
    }

    public interface IObjectResolver
    {
        T Resolve<T>();
    }

    public interface IContainerBuilder
    {
        RegistrationBuilder Register<T>(Lifetime lifetime);
        void RegisterBuildCallback(Action<IObjectResolver> container);
    }

    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly List<Type> InterfaceTypes = new List<Type>();
        internal object Instance;

        internal RegistrationBuilder(Type implementationType, Lifetime lifetime)
        {
            ImplementationType = implementationType;
            Lifetime = lifetime;
        }

        /// <summary>Exposes the registration as TInterface; once As is called, the implementation type itself is no longer resolvable.</summary>
        public RegistrationBuilder As<TInterface>()
        {
            InterfaceTypes.Add(typeof(TInterface));
            return this;
        }
    }

    public class ContainerBuilder : IContainerBuilder
    {
        private readonly List<RegistrationBuilder> _registrations = new List<RegistrationBuilder>();
        private readonly List<Action<IObjectResolver>> _buildCallbacks = new List<Action<IObjectResolver>>();

        public RegistrationBuilder Register<T>(Lifetime lifetime)
        {
            var registration = new RegistrationBuilder(typeof(T), lifetime);
            _registrations.Add(registration);
            return registration;
        }

        public void RegisterBuildCallback(Action<IObjectResolver> container) => _buildCallbacks.Add(container);

        /// <summary>Builds the container, then runs the build callbacks in registration order.</summary>
        public IObjectResolver Build()
        {
            var map = new Dictionary<Type, RegistrationBuilder>();
            foreach (var registration in _registrations)
            {
                if (registration.InterfaceTypes.Count == 0) map[registration.ImplementationType] = registration;
                foreach (var type in registration.InterfaceTypes) map[type] = registration;
            }

            var resolver = new ObjectResolver(map);
            foreach (var callback in _buildCallbacks) callback(resolver);
            return resolver;
        }

        private sealed class ObjectResolver : IObjectResolver
        {
            private readonly Dictionary<Type, RegistrationBuilder> _map;

            public ObjectResolver(Dictionary<Type, RegistrationBuilder> map) => _map = map;

            /// <summary>A transient registration gives a new instance each time; a singleton or scoped one the same one.</summary>
            public T Resolve<T>()
            {
                if (!_map.TryGetValue(typeof(T), out var registration))
                    throw new InvalidOperationException($"No registration for {typeof(T).FullName}");
                if (registration.Lifetime == Lifetime.Transient) return (T)Activator.CreateInstance(registration.ImplementationType);
                return (T)(registration.Instance ??= Activator.CreateInstance(registration.ImplementationType));
            }
        }
    }
}
