namespace WindowsServiceGUI
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;
    using WindowsServiceGUI.Properties;

    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The timer for updating
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Both controls need their proxy before the first Update below.
            this.masterService.InitializeConnection(Settings.Default.master_service, "Master");
            this.fallbackService.InitializeConnection(Settings.Default.fallback_service, "Fallback");

            // Shows status before the first tick. The calls are synchronous, so an unreachable
            // service delays the window appearing.
            this.masterService.Update();
            this.fallbackService.Update();
            
            this.Loaded += this.MainWindow_Loaded;
        }

        /// <summary>
        /// The Main window loaded event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.timer = new DispatcherTimer();
            // Ticks run on the UI thread and call both services synchronously, so a slow service
            // stalls the window. Ticks never overlap.
            this.timer.Interval = TimeSpan.FromMilliseconds(1000);
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }

        /// <summary>
        /// The timer callback handler for updating the current view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.masterService.Update();
            this.fallbackService.Update();
        }

        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Null when the window closes before Loaded has fired.
                if (this.timer != null)
                {
                    this.timer.Stop();
                }

                // Exceptions are swallowed so closing never fails. If the master close throws, the
                // fallback close is skipped.
                this.masterService.CloseConnection();
                this.fallbackService.CloseConnection();
            }
            catch (Exception)
            {
            }
        }
    }
}
