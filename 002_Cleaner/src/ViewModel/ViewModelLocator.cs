/*
 * Builds a service provider with MainViewModel, ReporterViewModel and BigFileSettingViewModel as
 * singletons, installs it as Ioc.Default, and exposes each through a property, so every lookup
 * returns the same instance.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Cleaner.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            IServiceCollection services = new ServiceCollection();

            services.AddSingleton<MainViewModel>((_) => new MainViewModel());
            services.AddSingleton<ReporterViewModel>((_) => new ReporterViewModel());
            services.AddSingleton<BigFileSettingViewModel>((_) => new BigFileSettingViewModel());
            // Ioc.Default accepts configuration only once, so creating a second ViewModelLocator
            // throws here.
            Ioc.Default.ConfigureServices(services.BuildServiceProvider());
            
        }
        public MainViewModel MainViewModel => Ioc.Default.GetRequiredService<MainViewModel>();
        public ReporterViewModel ReporterViewModel => Ioc.Default.GetRequiredService<ReporterViewModel>();
        public BigFileSettingViewModel BigFileSettingViewModel => Ioc.Default.GetRequiredService<BigFileSettingViewModel>();
    }
}
