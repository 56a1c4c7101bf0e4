/*
 * WCF service contract for controlling sources in another process. Callers create, change, close
 * or raise a source by source or id, ask whether it is shown, and fetch its window handle, preview
 * bytes or description.
 */
using System.ServiceModel;
using Persistence.XSD;
using Visualization;

namespace Matrox.ProcessCommunication
{
    [ServiceContract]
    public interface IMatroxProcessContract
    {
        [OperationContract]
        void SourceChangeAsync(sourceType source);

        [OperationContract]
        void SourceChangeSync(sourceType source);

        [OperationContract]
        void CloseSourceAsync(string id);

        [OperationContract]
        void CloseSourceSync(string id);

        [OperationContract]
        void BringSourceOnTopAsync(string id);

        [OperationContract]
        void BringSourceOnTopSync(string id);

        [OperationContract]
        bool IsShown(string id);

        [OperationContract]
        void CreateAndInitSource(sourceType source);

        /// <summary>
        /// Takes and returns nothing, so a call that completes without fault shows the endpoint
        /// answers.
        /// </summary>
        [OperationContract]
        void Ping();

        [OperationContract]
        int GetFormHandle(string id);

        [OperationContract]
        void CloseAllSources();

        [OperationContract]
        byte[] GetSourcePreview(string id);

        [OperationContract]
        SourceDescription GetSourceDescription(string id);
    }
}
