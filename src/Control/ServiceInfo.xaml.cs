namespace WindowsServiceGUI.Control
{
    using System;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Data;

    /// <summary>
    /// Interaction logic for ServiceInfo.xaml
    /// </summary>
    public partial class ServiceInfo : UserControl
    {
        /// <summary>
        /// The tcp factory
        /// </summary>
        private ChannelFactory<IServiceWCF> tcpFactory { get; set; }

        /// <summary>
        /// The current state
        /// </summary>
        private State currentState { get; set; }

        /// <summary>
        /// The proxy
        /// </summary>
        private IServiceWCF proxy { get; set; }
    
        /// <summary>
        /// The connection
        /// </summary>
        private string connection { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceInfo" /> class.
        /// </summary>
        public ServiceInfo()
        {
            this.InitializeComponent();
            // Replaced by the first successful status check, which always runs before currentState
            // is read.
            this.currentState = State.Stopped;
        }

        /// <summary>
        /// Initializes the connection.
        /// </summary>
        /// <param name="_connection">The connection.</param>
        /// <param name="description">The description.</param>
        public void InitializeConnection(string _connection, string description)
        {
            this.connection = _connection;
            this.ServiceLabel.Content = this.connection;
            this.StatusLabel.Content = description + " Status";
            this.ActivateServiceText.Text = "Start " + description + " Service";
            this.DeactivateServiceText.Text = "Stop " + description + " Service";
            // Creating the channel does not contact the service, so a wrong address or a down host
            // only surfaces on the first proxy call in Update.
            this.EstablishConnection();
        }

        /// <summary>
        /// Establishes the connection.
        /// </summary>
        private void EstablishConnection()
        {
            NetTcpBinding tcpBinding = new NetTcpBinding();
            this.tcpFactory = new ChannelFactory<IServiceWCF>(tcpBinding, new EndpointAddress(this.connection));
            this.proxy = this.tcpFactory.CreateChannel();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            bool connected = this.CheckIntegrityOfConnection();
            if (connected)
            {
                try
                {
                    // Must run before UpdateThreads, which decides from currentState whether to fetch
                    // the job list.
                    this.CheckServiceStatus();

                    this.UpdateThreads();
                }
                catch (Exception e) when (e is CommunicationException || e is TimeoutException)
                {
                    // The service stopped or timed out after the probe above; shown as unreachable.
                    this.ErrorMessage.Text = "Error: Could not connect to service!";
                    this.NotConnected();
                }
            }
            else
            {
                // Cleared again by UpdateThreads on the next tick that connects.
                this.ErrorMessage.Text = "Error: Could not connect to service!";
                this.NotConnected();
            }
        }

        /// <summary>
        /// Checks the integrity of connection.
        /// </summary>
        /// <returns>Returns true, if connection is established, otherwise false.</returns>
        private bool CheckIntegrityOfConnection()
        {
            try
            {
                // Aborting the factory in the catch below leaves it Closed, so the following tick
                // rebuilds the factory and proxy here.
                if (this.tcpFactory.State == CommunicationState.Closed)
                {
                    this.EstablishConnection();
                }

                // The result is discarded; this only probes reachability so an unreachable service
                // throws before the partner check. CheckServiceStatus calls CheckState again.
                this.proxy.CheckState();
                // A failed partner check only changes the icon; the method still returns true and
                // the status is shown.
                if (this.proxy.CheckIntegrityOfPartner())
                {
                    this.ConnectionImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/connected.png"));
                }
                else
                {
                    this.ConnectionImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/not_connected.png"));
                }
            }
            catch (Exception e)
            {
                // A faulted channel cannot be reused, so the factory is aborted only when it is
                // still open and the exception text mentions Faulted. Other failures keep the same
                // proxy for the next retry.
                if (this.tcpFactory.State == CommunicationState.Opened && e.ToString().Contains("Faulted"))
                {
                    this.tcpFactory.Abort();
                }

                this.ConnectionImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/not_connected.png"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the state of the service.
        /// </summary>
        private void CheckServiceStatus()
        {
            this.currentState = this.proxy.CheckState();

            // Transitional states hide both buttons and show the loading image with text. Only
            // Running and Listening offer Stop.
            if (this.currentState == State.Initializing)
            {
                this.VisualizeStatus(false, false, null, "Initializing...");
            }
            else if (this.currentState == State.Running)
            {
                this.VisualizeStatus(false, true, "pack://application:,,,/Resources/Ok.png", null);
            }
            else if (this.currentState == State.Shutting_Down)
            {
                this.VisualizeStatus(false, false, null, "Shutting down...");
            }
            else if (this.currentState == State.Listening)
            {
                this.VisualizeStatus(false, true, "pack://application:,,,/Resources/listening.png", null);
            }
            else if (this.currentState == State.Waiting_for_Takeover)
            {
                this.VisualizeStatus(false, false, null, "Waiting for takeover...");
            }
            else if (this.currentState == State.Preparing_Takeover)
            {
                this.VisualizeStatus(false, false, null, "Preparing takeover...");
            }
            else if (this.currentState == State.Ready_For_Takeover)
            {
                this.VisualizeStatus(false, false, null, "Ready for takeover...");
            }
            else
            {
                // Covers Stopped and any value not listed above, the only case that offers Start.
                this.VisualizeStatus(true, false, "pack://application:,,,/Resources/notok.png", null);
            }
        }

        /// <summary>
        /// Visualizes the status.
        /// </summary>
        /// <param name="showActivateButton">if set to <c>true</c>, shows Activate Button; otherwise, hides it.</param>
        /// <param name="showDeactivateButton">if set to <c>true</c>, shows Deactivate Button; otherwise, hides it.</param>
        /// <param name="statusImageUri">The pack URI of the status image, or null to hide it.</param>
        /// <param name="infoText">The information text.</param>
        private void VisualizeStatus(bool showActivateButton, bool showDeactivateButton, string statusImageUri, string infoText)
        {
            // Hidden rather than Collapsed keeps the layout from shifting as buttons appear and
            // disappear.
            this.ButtonActivateService.Visibility = showActivateButton ? Visibility.Visible : Visibility.Hidden;
            this.ButtonDeactivateService.Visibility = showDeactivateButton ? Visibility.Visible : Visibility.Hidden;

            if (statusImageUri != null)
            {
                this.StatusImage.Visibility = System.Windows.Visibility.Visible;
                this.StatusImage.Source = new BitmapImage(new Uri(statusImageUri));
            }
            else
            {
                this.StatusImage.Visibility = System.Windows.Visibility.Hidden;
            }

            if (infoText != null)
            {
                this.IdleImage.Visibility = System.Windows.Visibility.Visible;
                this.Info.Content = infoText;
            }
            else
            {
                this.IdleImage.Visibility = Visibility.Hidden;
                this.Info.Content = string.Empty;
            }
        }

        /// <summary>
        /// Updates the threads.
        /// </summary>
        private void UpdateThreads()
        {
            // Jobs are listed only while Running or Shutting_Down; every other state empties the
            // grid.
            if (this.currentState == State.Running || this.currentState == State.Shutting_Down)
            {
                string activeThreadsList = this.proxy.GetActiveThreads();

                DataTable threadsTable = new DataTable();
                threadsTable.Columns.Add("start_time", typeof(DateTime));
                threadsTable.Columns.Add("type", typeof(string));

                // Rows are separated by '#' and fields by '§' as start time then type.
                // "T1§Import#T2§Export#" gives "T1§Import", "T2§Export" and a trailing "", which
                // is skipped.
                string[] rows = activeThreadsList.Split('#');
                string[] parts;

                // An empty reply splits into a single empty entry and clears the grid. A reply
                // starting with '#' is also shown as empty.
                if (rows[0] != string.Empty)
                {
                    foreach (string entry in rows)
                    {
                        if (entry != string.Empty)
                        {
                            parts = entry.Split('§');
                            // Parsed with the current culture. An entry without '§' or with an
                            // unparsable time throws, and the exception leaves Update uncaught.
                            threadsTable.Rows.Add(DateTime.Parse(parts[0]), parts[1]);
                        }                            
                    }

                    this.CurrentThreads.ItemsSource = threadsTable.DefaultView;
                }
                else
                {
                    this.CurrentThreads.ItemsSource = null;
                }
            }
            else
            {
                this.CurrentThreads.ItemsSource = null;
            }

            if (this.ErrorMessage != null && this.ErrorMessage.Text != string.Empty)
            {
                this.ErrorMessage.Text = string.Empty;
            }
        }

        /// <summary>
        /// The not connected function.
        /// </summary>
        private void NotConnected()
        {
            this.CurrentThreads.ItemsSource = null;
            // While unreachable, both buttons are hidden so no command is sent to a service whose
            // state is unknown.
            this.VisualizeStatus(false, false, "pack://application:,,,/Resources/unclear.png", null);
        }

        /// <summary>
        /// The handler of the activation button click event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ButtonActivate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hidden at once so it cannot be pressed twice before the next tick. StartService is
            // one-way and returns without waiting for the service.
            this.ButtonActivateService.Visibility = System.Windows.Visibility.Hidden;
            try
            {
                this.proxy.StartService();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                // The channel faulted or the service went away since the last tick.
                this.ErrorMessage.Text = "Error: Could not connect to service!";
            }
        }

        /// <summary>
        /// The handler of the deactivation button click event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void ButtonDeactivate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button stays visible until the next status check hides it.
            try
            {
                this.proxy.StopService();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                // The channel faulted or the service went away since the last tick.
                this.ErrorMessage.Text = "Error: Could not connect to service!";
            }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void CloseConnection()
        {
            // Only an opened factory is closed; a faulted or already closed one is left as is.
            // Close can throw, which MainWindow catches.
            if (this.tcpFactory.State == System.ServiceModel.CommunicationState.Opened)
            {
                this.tcpFactory.Close();
            }
        }
    }
}
