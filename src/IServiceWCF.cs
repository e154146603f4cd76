/*
 * Defines the WCF contract that the GUI uses over net.tcp to query, start and stop a monitored
 * service, and the State values that CheckState reports.
 */
namespace WindowsServiceGUI
{
    using System.ServiceModel;
    
    [ServiceContract()]
    public interface IServiceWCF
    {
        /// <summary>
        /// One-way: the call returns without waiting for the service to act or reply.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void StartService();

        [OperationContract(IsOneWay=true)]
        void StopService();

        [OperationContract()]
        string GetActiveThreads();

        [OperationContract()]
        State CheckState();

        [OperationContract()]
        void PrepareForTakeover();

        [OperationContract()]
        bool CheckIntegrityOfPartner();
    }

    public enum State
    {
        Initializing,
        Listening,
        Running,
        Shutting_Down,
        Preparing_Takeover,
        Waiting_for_Takeover,
        Ready_For_Takeover,
        Stopped
    }
}
