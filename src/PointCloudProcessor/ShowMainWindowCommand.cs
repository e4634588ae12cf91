/*
 * Command that can always run and brings the main window forward, or creates and shows a new one
 * if none is loaded.
 */
using System;
using System.Windows.Input;

namespace PointCloudProcessor
{
    public class ShowMainWindowCommand : ICommand
    {
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            App.ActivateMainWindow();
        }
    }
}
