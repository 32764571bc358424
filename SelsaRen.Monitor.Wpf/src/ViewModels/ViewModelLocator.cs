
using CommonServiceLocator;
using Unity.ServiceLocation;

using SelsaRen.Monitor.Shared;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    using Unity = SelsaRen.Monitor.Shared.DI.Unity;
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes the <see cref="ViewModelLocator"/> class.
        /// </summary>
        static ViewModelLocator()
        {
            // Create run time view models
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(Unity.Container));
                        
            // Runs once per AppDomain, on first use of the locator, before any instance is
            // resolved.
            RegisterViewModels();
        }

        /// <summary>
        /// Register view models
        /// </summary>
        private static void RegisterViewModels()
        {
            // Types are registered without a lifetime manager, so Unity builds a new instance on
            // every resolve; only Main is cached.
            Unity.RegisterType<MainViewModel>();
            Unity.RegisterType<RegisterServerViewModel>();
            Unity.RegisterType<LocateServiceViewModel>();
            Unity.RegisterType<PurgeDataViewModel>();
            Unity.RegisterType<ManageDatabasesViewModel>();
        }


        public static MainViewModel s_mainModel;
        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public static MainViewModel Main
        {
            get
            {
                // Not thread-safe; two threads arriving together could each create a
                // MainViewModel.
                if (s_mainModel == null)
                {
                    s_mainModel = ServiceLocator.Current.GetInstance<MainViewModel>();
                }

                return s_mainModel;
            }
        }

        /// <summary>
        /// Gets the RegisterServer property.
        /// </summary>
        public RegisterServerViewModel RegisterServer
        {
            get
            {
                // Each read returns a new view model, so repeated bindings do not share state.
                return ServiceLocator.Current.GetInstance<RegisterServerViewModel>();
            }
        }
    
        /// <summary>
        /// Gets the LocateService property.
        /// </summary>
        public LocateServiceViewModel LocateService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LocateServiceViewModel>();
            }
        }
        /// <summary>
        /// Gets the Options property.
        /// </summary>
        public OptionsViewModel Options
        {
            get
            {
                // OptionsViewModel is not registered above; this depends on Unity resolving a
                // concrete class without registration.
                return ServiceLocator.Current.GetInstance<OptionsViewModel>();
            }
        }
        /// <summary>
        /// Cleans up this instance.
        /// </summary>
        public static void Cleanup()
        {
           
        }
               
    }
}
