/*
 * WCF contract for pinging the main process and looking up its sources by ID.
 */
using System.ServiceModel;
using Visualization;

namespace Interfaces
{
    [ServiceContract]
    public interface IMainProcessPing
    {
        [OperationContract]
        void Ping();

        /// <summary>
        /// These IDs are the keys the following lookups take.
        /// </summary>
        [OperationContract]
        string[] GetSourceIDs();

        [OperationContract]
        SourceDescription GetSourceDescription(string id);

        [OperationContract]
        byte[] GetSourceImage(string id);
    }
}
