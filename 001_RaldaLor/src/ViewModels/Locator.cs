using GalaSoft.MvvmLight.Ioc;

namespace RaldaLor.ViewModels
{

    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class Locator
    {
        /// <summary>
        /// Initializes a new instance of the Locator class.
        /// </summary>
        public Locator()
        {
            // Registers the view models with the shared SimpleIoc container when the locator is
            // created.
            SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<ArchiveCachedPasswordViewModel>();
            SimpleIoc.Default.Register<ArchiveSavedPasswordViewModel>();
        }

        /// <summary>
        /// Registers the view models again if resolving MainWindowViewModel throws, e.g. when the
        /// locator constructor has not run.
        /// </summary>
        public static void RegisterInstance()
        {
            bool skipRegistration = false;
            try
            {
                var mainVM = SimpleIoc.Default.GetInstance<MainWindowViewModel>();
                // A resolved, non-null instance leaves skipRegistration false, so registration
                // below still runs.
                if (mainVM == null)
                {
                    skipRegistration = true;
                }
            }
            catch
            {
                skipRegistration = false;
            }

            // Reached after an exception or a non-null instance; only a null instance skips it.
            if (!skipRegistration)
            {
                SimpleIoc.Default.Register<MainWindowViewModel>();
                SimpleIoc.Default.Register<ArchiveCachedPasswordViewModel>();
                SimpleIoc.Default.Register<ArchiveSavedPasswordViewModel>();
            }
        }

        /// <summary>
        /// Resolves the shared MainWindowViewModel instance from SimpleIoc.
        /// </summary>
        public MainWindowViewModel MainWindowVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<MainWindowViewModel>();
            }
        }

        public ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
            }
        }

        public ArchiveSavedPasswordViewModel ArchiveSavedPasswordVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ArchiveSavedPasswordViewModel>();
            }
        }
    }
}
