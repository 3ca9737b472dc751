// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): BootstrapperBase, which configures the
// application's container at start and shows the root view model. Written from the application's
// calls (ASDA_Safe/Bootstrapper.cs).
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        /// <summary>
        /// useApplication: hook the running WPF Application (its Startup event).
        /// </summary>
        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>
        /// Runs Configure once and, with an application, makes its Startup call OnStartup.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            if (useApplication && Application.Current != null)
            {
                Application.Current.Startup += OnStartup;
            }
            Configure();
        }

        /// <summary>
        /// Called when the application starts; show the root view here.
        /// </summary>
        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Called by Initialize; register the services here.
        /// </summary>
        protected virtual void Configure()
        {
        }

        /// <summary>
        /// Resolves a service; without a container, a new instance of a concrete class, else null.
        /// </summary>
        protected virtual object GetInstance(Type service, string key)
        {
            return service.IsAbstract ? null : Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        /// <summary>
        /// Injects services into an existing instance; without a container there is nothing to inject.
        /// </summary>
        protected virtual void BuildUp(object instance)
        {
        }

        /// <summary>
        /// Resolves TViewModel and the IWindowManager through GetInstance and shows the model's
        /// view as the application's main window.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>()
        {
            object rootModel = GetInstance(typeof(TViewModel), null);
            WindowManager windowManager = GetInstance(typeof(IWindowManager), null) as WindowManager ?? new WindowManager();
            windowManager.ShowMainWindow(rootModel);
        }
    }
}
