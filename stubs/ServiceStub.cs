// Stand-in for the watched Windows service, which is not part of this project: it serves the GUI's
// IServiceWCF contract on net.tcp as master or fallback so that the GUI can be run and tried.
namespace WindowsServiceGUI.Stubs
{
    using System;
    using System.ServiceModel;
    using System.Threading;

    /// <summary>
    /// The stand-in service: one instance, answering calls concurrently.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceStub : IServiceWCF
    {
        /// <summary>
        /// The address of the partner service
        /// </summary>
        private readonly string partner;

        /// <summary>
        /// The job types started on StartService
        /// </summary>
        private readonly string[] jobTypes;

        /// <summary>
        /// The current state
        /// </summary>
        private volatile State state = State.Stopped;

        /// <summary>
        /// The running jobs as GetActiveThreads returns them
        /// </summary>
        private volatile string activeThreads = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceStub" /> class.
        /// </summary>
        /// <param name="partner">The address of the partner service.</param>
        /// <param name="jobTypes">The job types.</param>
        public ServiceStub(string partner, string[] jobTypes)
        {
            this.partner = partner;
            this.jobTypes = jobTypes;
        }

        /// <summary>
        /// Hosts the stub: ServiceStub.exe OWN_ADDRESS PARTNER_ADDRESS [JOB_TYPE ...]
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        public static void Main(string[] args)
        {
            string[] jobTypes = new string[args.Length - 2];
            Array.Copy(args, 2, jobTypes, 0, jobTypes.Length);
            ServiceHost host = new ServiceHost(new ServiceStub(args[1], jobTypes));
            host.AddServiceEndpoint(typeof(IServiceWCF), new NetTcpBinding(), args[0]);
            host.Open();
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Initializes, then listens while the partner runs, else runs one job per job type.
        /// </summary>
        public void StartService()
        {
            // The work runs beside the call so that the caller's session is free to ask for the state.
            this.state = State.Initializing;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(2000);
                if (this.PartnerState() == State.Running)
                {
                    this.state = State.Listening;
                    return;
                }

                string threads = string.Empty;
                foreach (string jobType in this.jobTypes)
                {
                    threads += DateTime.Now.ToString() + "§" + jobType + "#";
                }

                this.activeThreads = threads;
                this.state = State.Running;
            });
        }

        /// <summary>
        /// Ends the jobs while shutting down when running, then stops.
        /// </summary>
        public void StopService()
        {
            if (this.state != State.Running)
            {
                this.state = State.Stopped;
                return;
            }

            this.state = State.Shutting_Down;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(2000);
                this.activeThreads = string.Empty;
                this.state = State.Stopped;
            });
        }

        /// <summary>
        /// Gets the running jobs, each as START§TYPE#.
        /// </summary>
        /// <returns>The running jobs.</returns>
        public string GetActiveThreads()
        {
            return this.activeThreads;
        }

        /// <summary>
        /// Checks the state.
        /// </summary>
        /// <returns>The current state.</returns>
        public State CheckState()
        {
            return this.state;
        }

        /// <summary>
        /// Ends the jobs, then waits ready for takeover.
        /// </summary>
        public void PrepareForTakeover()
        {
            this.activeThreads = string.Empty;
            this.state = State.Ready_For_Takeover;
        }

        /// <summary>
        /// Checks whether the partner answers.
        /// </summary>
        /// <returns>Returns true, if the partner answers CheckState, otherwise false.</returns>
        public bool CheckIntegrityOfPartner()
        {
            return this.PartnerState() != null;
        }

        /// <summary>
        /// Asks the partner for its state.
        /// </summary>
        /// <returns>The partner's state, or null when it does not answer.</returns>
        private State? PartnerState()
        {
            ChannelFactory<IServiceWCF> factory = new ChannelFactory<IServiceWCF>(new NetTcpBinding(), new EndpointAddress(this.partner));
            try
            {
                return factory.CreateChannel().CheckState();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                factory.Abort();
            }
        }
    }
}
