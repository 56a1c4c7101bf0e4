/*
 * Builds the Plugins branch of the visualizer tree in one of two ways. It either wraps the Video,
 * Videowall and Web child elements of an existing Plugins element, or it creates a new element
 * holding one default child of each kind.
 */
namespace TorviVan.ConfigComponents.Visualizer
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Plugins class
    /// </summary>
    public class Plugins : ModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Plugins"/> class.
        /// </summary>
        /// <param name="node">XML node.</param>
        public Plugins(XElement node)
            : base()
        {
            _node = node;

            // Children end up grouped by kind, all Video first, then Videowall, then Web, whatever
            // order the elements have in the XML.
            var video = new ObservableCollection<Video>(_node.Elements("Video").Select(t => new Video(t)));
            var videowall = new ObservableCollection<Videowall>(_node.Elements("Videowall").Select(t => new Videowall(t)));
            var web = new ObservableCollection<Web>(_node.Elements("Web").Select(t => new Web(t)));


            Add(video);
            Add(videowall);
            Add(web);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Plugins"/> class.
        /// </summary>
        public Plugins()
            : base()
        {
            XElement xnodePlugins = new XElement("Plugins");

            var video = new Video();
            xnodePlugins.Add(video.Node);
            Add(video);

            var videowall = new Videowall();
            xnodePlugins.Add(videowall.Node);
            Add(videowall);

            var web = new Web();
            xnodePlugins.Add(web.Node);
            Add(web);

            _node = xnodePlugins;
        }
    }
}
