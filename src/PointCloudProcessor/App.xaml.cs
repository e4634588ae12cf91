using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Threading;
using System.Threading.Tasks;
using H.NotifyIcon;
using Logging;
using Quabevel;

namespace PointCloudProcessor
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    /// 
    public partial class App : Application
    {

        // Ensures that only one processing process is running
        public static TaskbarIcon Icon;
        public static UIComponents.MainWindow PCWindow;
        /// <summary>
        /// Kept in a static field so the named mutex stays owned for the whole process lifetime.
        /// </summary>
        public static Mutex EnsureSingleProcessMutex = null;

        public App()
        {
            // Catch exceptions that reach to the Toplevel dispatcher
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            Debugging.InitLogging(Logging.EventTracker.Product.ProcessingService,
                System.Reflection.Assembly.GetExecutingAssembly()?.GetName()?.Name);
        }

        // https://stackoverflow.com/questions/9884533/wpf-application-with-tray-icon-only-shutdown-on-windows-logoff

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The event handler properly handles all exceptions
            // we capture them again so that they are not 
            // propagated up, so setting Handled should normally not be necessary
            LoggingSentry.CaptureExceptionAndMessage(e.Exception);
            // With Handled set, WPF keeps the dispatcher running and the tray process does not
            // terminate.
            e.Handled = true;
        }

        public bool AskShutdown()
        {
            // With no running conversion nothing can be lost, so no question is asked.
            if (!PointCloudConverterService.IsProcessing)
                return true;

            // Ask the user if they want to quit converter whilst in the process of converting
            var result = MessageBox.Show("Point clouds are still being processed. Shutting down the converter will stop conversion, " +
                                            "which cannot be resumed later. Are you sure you want to quit the converter?", "Items are still being processed",
                                            MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Cancel,
                                            System.Windows.MessageBoxOptions.DefaultDesktopOnly);

            // Only an explicit Yes allows shutdown; any other result keeps the app running.
            return result == MessageBoxResult.Yes;
        }

        public static void ActivateMainWindow()
        {
            // A closed WPF window can't be shown again, so a new one is created when none is
            // loaded.
            if (PCWindow != null && PCWindow.IsLoaded)
            {
                PCWindow.WindowState = WindowState.Normal;
                PCWindow.Activate();
            }
            else
            {
                PCWindow = new UIComponents.MainWindow();
                PCWindow.Model.CanInsert = false;
                PCWindow.Show();
            }
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);



            EnsureSingleProcessMutex = new Mutex(false, ConverterCommunicationModels.ComGUIDs.PresenceGUID);
            // WaitOne(0) tests ownership without blocking; false means another process already
            // holds the mutex.
            if (!EnsureSingleProcessMutex.WaitOne(0, false))
            {
                // the GUI of the Quabevel Converter running in the taskbar
                // will open a new instance of the app as soon as its icon is clicked
                // If the service part of the Quabevel Converter is already running (mutex exists),
                // the app needs to close itself
                Shutdown();
                return;
            }

            var config = new GlobalConfig();
            // Parse the command line arguments
            var quietStart = false;
            for (int i = 0; i < e.Args.Length; i++)
            {
                switch (e.Args[i])
                {
                    case "/S":
                        config.AutoShutdown = true;
                        break;
                    case "/P":
                        // /P takes the next argument as a numeric product id; a missing or
                        // non-numeric value leaves the product unset and is not consumed.
                        if (i + 1 < e.Args.Length && int.TryParse(e.Args[i + 1], out var productId))
                        {
                            EnvConfig.SetProduct((EnvConfig.ProductType)productId);
                            // Skips the consumed value so it is not read as a switch.
                            i++;
                        }
                        break;
                    case "/Q":
                        // quiet start: the main window is not opened
                        quietStart = true;
                        break;
                } // switch
            }


            // Falls back to Viewer when no valid /P was given.
            if (!EnvConfig.IsProductDefined())
                EnvConfig.SetProduct(EnvConfig.ProductType.Viewer);

            // The tray icon is the resource declared in App.xaml; balloons from the service go
            // through App.Icon.
            Icon = FindResource("NotifyIcon") as TaskbarIcon;
            Icon.ForceCreate();

            var text = "The Quabevel converter started in a background process.";
            if (EnvConfig.Product != EnvConfig.ProductType.Viewer)
                text += " You can continue working on your project or close " + EnvConfig.ProductHost + ".";

            Icon.ShowNotification("Converter Started", text, H.NotifyIcon.Core.NotificationIcon.Info);


            // The arguments also reach the host builder as configuration; the switches above are
            // read separately.
            _host = Host.CreateDefaultBuilder(e.Args)
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<PointCloudConverterService>();
                    services.AddHostedService<TaskServer>();
                    services.AddSingleton<TaskQueue>();
                    services.AddSingleton<GlobalConfig>(_ => config);
                    services.Configure<HostOptions>(opts =>
                    {
                        // Hosted services get up to 20 seconds to stop.
                        opts.ShutdownTimeout = TimeSpan.FromSeconds(20);
                    });
                })
                .Build();

            var lifetime = _host.Services.GetService<IHostApplicationLifetime>();
            // When the host stops on its own, such as auto shutdown on an empty queue, the WPF app
            // is shut down on the UI thread.
            lifetime.ApplicationStopping.Register(() =>
            {
                Dispatcher.Invoke(ShutdownApp);
            });

            // The host runs on a thread pool thread so OnStartup returns and the WPF dispatcher
            // keeps processing.
            Task.Run(() => _host.Run());

            if (!quietStart)
            {
                // Not started quietly, so the main window is shown
                ActivateMainWindow();
            }
        }


        private IHost _host;

        /// <summary>
        /// shuts down the hosted services and the application itself.
        /// </summary>
        public async Task ShutdownServices()
        {
            // Stops the hosted services first; the converter service marks its current item as
            // Cancelled before the app exits.
            await _host.StopAsync();
            ShutdownApp();
        }

        /// <summary>
        /// only shutsdown the application
        /// </summary>
        public void ShutdownApp()
        {
            base.Shutdown();
            EventTracker.Inst.Deinit();
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // Asks Windows to cancel the logoff or shutdown when the user declines.
            if (!AskShutdown())
                e.Cancel = true;
        }
    }
}
