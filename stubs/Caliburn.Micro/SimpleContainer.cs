// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): SimpleContainer, the small dependency
// container the bootstrapper fills. Written from the application's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>
    /// Registrations of a service type (and optional key) to a way of creating its instance.
    /// </summary>
    public class SimpleContainer
    {
        private class Entry
        {
            public Type Service;
            public string Key;
            public Func<object> Create;
        }

        private readonly List<Entry> entries = new List<Entry>();

        /// <summary>
        /// One shared TImplementation, created on first request, is returned for TService.
        /// </summary>
        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object instance = null;
            object sync = new object();
            entries.Add(new Entry
            {
                Service = typeof(TService),
                Create = () =>
                {
                    lock (sync)
                    {
                        if (instance == null)
                        {
                            instance = BuildInstance(typeof(TImplementation));
                        }
                        return instance;
                    }
                }
            });
            return this;
        }

        /// <summary>
        /// Every request for service (and key) creates a new implementation.
        /// </summary>
        public SimpleContainer RegisterPerRequest(Type service, string key, Type implementation)
        {
            entries.Add(new Entry { Service = service, Key = key, Create = () => BuildInstance(implementation) });
            return this;
        }

        /// <summary>
        /// The instance registered for the service and key; a null key matches any key of the
        /// service. A concrete class that is not registered is built directly; otherwise null.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            Entry entry = entries.FirstOrDefault(e => e.Service == service && (key == null || e.Key == key));
            if (entry != null)
            {
                return entry.Create();
            }
            if (service.IsClass && !service.IsAbstract)
            {
                return BuildInstance(service);
            }
            return null;
        }

        /// <summary>
        /// Called only from the bootstrapper's override, which the stand-in's BootstrapperBase never calls.
        /// </summary>
        public IEnumerable<object> GetAllInstances(Type service)
        {
            throw new NotSupportedException("SimpleContainer.GetAllInstances is not used by this application.");
        }

        /// <summary>
        /// Called only from the bootstrapper's override, which the stand-in's BootstrapperBase never calls.
        /// </summary>
        public void BuildUp(object instance)
        {
            throw new NotSupportedException("SimpleContainer.BuildUp is not used by this application.");
        }

        private bool IsRegistered(Type service)
        {
            return entries.Any(e => e.Service == service);
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved from the
        /// registrations; a class without such a constructor needs a parameterless one.
        /// </summary>
        private object BuildInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => IsRegistered(p.ParameterType)));
            if (constructor == null)
            {
                return Activator.CreateInstance(type);
            }
            object[] args = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(args);
        }
    }
}
