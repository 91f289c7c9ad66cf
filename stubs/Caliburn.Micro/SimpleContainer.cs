// Stand-in for Caliburn.Micro's SimpleContainer: registrations by service type (instances, singletons,
// per-request types and handlers); types are built through their public constructor with the most
// parameters, each parameter resolved from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private sealed class Entry
        {
            public Type Service;
            public string Key;
            public Func<SimpleContainer, object> Create;
        }

        private readonly List<Entry> entries = new List<Entry>();

        public void Instance<TService>(TService implementation)
        {
            Register(typeof(TService), null, c => implementation);
        }

        public void Singleton<TImplementation>()
        {
            Singleton<TImplementation, TImplementation>();
        }

        public void Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object instance = null;
            bool built = false;
            Register(typeof(TService), null, c =>
            {
                if (!built)
                {
                    instance = c.BuildInstance(typeof(TImplementation));
                    built = true;
                }
                return instance;
            });
        }

        public void PerRequest<TService, TImplementation>() where TImplementation : TService
        {
            Register(typeof(TService), null, c => c.BuildInstance(typeof(TImplementation)));
        }

        public void Handler<TService>(Func<SimpleContainer, object> handler)
        {
            Register(typeof(TService), null, handler);
        }

        private bool HasHandler(Type service, string key)
        {
            return FindEntry(service, key) != null;
        }

        public T GetInstance<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }

        public object GetInstance(Type service, string key)
        {
            Entry entry = FindEntry(service, key);
            // Any unregistered service gives null in this stub, unlike Caliburn.Micro's
            // SimpleContainer, which answers an unregistered Func<T> with a factory for T and an
            // IEnumerable<T> with all instances registered for T.
            return entry?.Create(this);
        }

        private void Register(Type service, string key, Func<SimpleContainer, object> create)
        {
            lock (entries)
            {
                entries.Add(new Entry { Service = service, Key = key, Create = create });
            }
        }

        private Entry FindEntry(Type service, string key)
        {
            lock (entries)
            {
                return entries.LastOrDefault(e => e.Service == service && e.Key == key);
            }
        }

        private object BuildInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                return Activator.CreateInstance(type);
            }
            object[] args = constructor.GetParameters()
                .Select(p => HasHandler(p.ParameterType, null)
                    ? GetInstance(p.ParameterType, null)
                    : p.HasDefaultValue ? p.DefaultValue : null)
                .ToArray();
            return constructor.Invoke(args);
        }
    }
}
