/*
 * WCF contract through which a change command is sent to a client.
 */
using System.ServiceModel;
using Persistence.XSD.Command;

namespace Interfaces
{
    [ServiceContract]
    public interface ILongPollClient
    {
        [OperationContract]
        void SendChangeCommand(commandType command);

        /// <summary>
        /// Takes and returns nothing, so a call only shows the endpoint answers.
        /// </summary>
        [OperationContract]
        void Ping();
    }
}
