using System;
using System.Windows;
using System.Windows.Threading;

namespace UIComponents
{
    /// <summary>
    /// Lists the tasks of the model, refreshed when it opens and every three seconds while open.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DispatcherTimer _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public MainWindowModel Model { get; } = new MainWindowModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = Model;
            Model.Refresh();
            _refreshTimer.Tick += (sender, e) => Model.Refresh();
            _refreshTimer.Start();
            Closed += (sender, e) => _refreshTimer.Stop();
        }
    }
}
