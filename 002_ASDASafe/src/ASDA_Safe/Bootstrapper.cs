/*
 * Sets up the Caliburn.Micro application: it keeps a single instance of the program running,
 * registers services and view models in a SimpleContainer, and opens MainDialogViewModel as the
 * root window. The framework calls Configure during Initialize and then resolves views through the
 * three container overrides.
 */
using ValvoRix;
using ASDA_Safe.ViewModels;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;

namespace ASDA_Safe
{
    public class Bootstrapper : BootstrapperBase
    {
        SimpleContainer _container = new SimpleContainer();
        private static Mutex _mutex;

        /// <summary>
        /// Passing true makes the base class attach to the WPF Application's events, and Initialize
        /// runs Configure before any OnStartup call.
        /// </summary>
        public Bootstrapper() : base(true)
        {
            Initialize();
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            bool hasHandle;
            // A second process gets hasHandle false on the named mutex and shuts down before any
            // window opens. The static field keeps the owned handle open for the process's
            // lifetime.
            _mutex = new Mutex(true, "hAlteVex", out hasHandle);
            if (!hasHandle)
            {
                MessageBox.Show("AlteVex is already executing.", "AlteVex", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                return;
            }

            DisplayRootViewFor<MainDialogViewModel>();
        }

        protected override void Configure()
        {    
            // Window manager and event aggregator are shared singletons.
            _container.Singleton<IWindowManager, WindowManager>().Singleton<IEventAggregator, EventAggregator>();

            // Every class in this assembly whose name ends in "ViewModel" is registered per
            // request, keyed by its full type name, so each resolve creates a new instance.
            GetType().Assembly.GetTypes()
            .Where(type => type.IsClass)
            .Where(type => type.Name.EndsWith("ViewModel"))
            .ToList()
            .ForEach(viewModelType => _container.RegisterPerRequest(
               viewModelType, viewModelType.ToString(), viewModelType));  
            }

        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

    }
}
