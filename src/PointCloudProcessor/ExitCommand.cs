/*
 * Quits the application: the command can always run, asks the user to confirm while a conversion
 * is running, then stops the hosted services and the application.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace PointCloudProcessor
{
    public class ExitCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            var app = (Application.Current as App);
            if (!app.AskShutdown()) return;
            // Stopping the host first lets the processing service mark its current item as
            // cancelled before the application exits.
            await app.ShutdownServices();
        }
    }
}
