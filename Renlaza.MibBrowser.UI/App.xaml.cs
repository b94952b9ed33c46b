/*
 * Starts the application by building the dependency container on startup and publishing it through
 * a static locator, so that controls created by XAML can fetch services. It then resolves the main
 * window from the container and shows it. Unhandled exceptions on the UI thread are shown in a
 * message box and marked handled, so the application keeps running.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Renlaza.MibBrowser.Core;

namespace Renlaza.MibBrowser.UI;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    
    public App ( )
    {
        DispatcherUnhandledException += App_DispatcherUnhandledException;
    }

    public IServiceProvider ServiceProvider { get; private set; }

    
    protected override void OnStartup (StartupEventArgs e)
    {
        var services = new ServiceCollection();
        ConfigureServices(services);
        ServiceProvider = services.BuildServiceProvider();
        // Must be assigned before the main window is resolved, because MibControl's constructor
        // reads it through GetService while the window's XAML is being built.
        ServiceLocator.Current = ServiceProvider;

        var mainWindow = ServiceProvider.GetRequiredService<MainWindow>();
        mainWindow.Show();
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton(typeof (MainWindow));
        services.AddMibBrowserCore ();
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show(e.Exception.Message ?? "", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

        // Marking the exception handled stops the dispatcher from ending the process after the
        // message box closes.
        e.Handled = true;

    }
}

public static class ServiceLocator
{
    public static IServiceProvider? Current { get; set; }

    /// <summary>
    /// Depends on Current having been set in OnStartup. It returns null when T is not registered.
    /// </summary>
    public static T? GetService<T> ( ) where T : notnull
    {
        return Current.GetService<T>();
    }
}
