/*
 * WCF service contract for commanding a plugin's source: setting, initialising, closing and
 * raising it, and reading back its visibility, window handle, preview image and description.
 */
using System.ServiceModel;
using Visualization;
using Persistence.XSD;

namespace Plugins.ProcessCommunication {
    [ServiceContract]
    public interface PluginProcessContract {
        /// <summary>
        /// The Async and Sync variants are separate operations. None is marked IsOneWay, so every
        /// call, Async included, waits for the service to reply.
        /// </summary>
        [OperationContract]
        void SourceChangeAsync(sourceType source);

        [OperationContract]
        void SourceChangeSync(sourceType source);

        [OperationContract]
        void CloseSourceAsync();

        [OperationContract]
        void CloseSourceSync();

        [OperationContract]
        void BringSourceOnTopAsync();

        [OperationContract]
        void BringSourceOnTopSync();

        [OperationContract]
        bool isShown();

        [OperationContract]
        void Init(sourceType source);

        /// <summary>
        /// Ping carries no data. A call that completes shows only that the service endpoint
        /// answers.
        /// </summary>
        [OperationContract]
        void Ping();

        [OperationContract]
        int GetFormHandle();

        [OperationContract]
        byte[] GetPreviewImage();

        [OperationContract]
        SourceDescription GetSourceDescription();
    }
}
