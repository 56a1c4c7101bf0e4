/*
 * Operations for opening, changing and closing displayed sources from sourceType data, drawing
 * lines, querying sources by ID and shutting the agent down.
 */
using Persistence.XSD;
using Persistence.XSD.Command;
using Visualization;

namespace Interfaces
{
    public interface IShowAgent
    {
        void AddSource(sourceType source);
        void AddSources(sourceType[] sources);
        void CloseSource(sourceType source);
        void CloseAllSources();
        void SourceChange(sourceType source);
        void CloseShowAgent();
        void DrawLine(lineType[] line);

        /// <summary>
        /// These lookups have the same signatures as those in IMainProcessPing.
        /// </summary>
        string[] GetSourceIDs();
        SourceDescription GetSourceDescription(string id);
        byte[] GetSourceImage(string id);
    }
}
