/*
 * Wraps one permission element that pairs a displayId attribute with a subregionId attribute; the
 * two properties mirror those attributes and write changes straight into the XML.
 * CreatePermissionNode builds a detached element of that shape for a caller to attach, and Remove
 * accepts such a detached node without throwing.
 */
namespace TorviVan.ConfigComponents.Securitys
{
    using System.Xml.Linq;

    /// <summary>
    /// Permission class.
    /// </summary>
    public class Permission : ModelBase
    {
        private string _displayId;

        private string _subregionsId;

        /// <summary>
        /// Gets or sets display id.
        /// </summary>
        public string DisplayId
        {
            get
            {
                return _displayId;
            }

            set
            {
                _displayId = value;
                // A missing "displayId" attribute makes Attribute return null, and this line then
                // throws.
                _node.Attribute("displayId").Value = _displayId;
            }
        }

        /// <summary>
        /// Gets or sets subregion id.
        /// </summary>
        public string SubregionsId
        {
            get
            {
                return _subregionsId;
            }

            set
            {
                _subregionsId = value;
                // The XML attribute is "subregionId", while the property is named SubregionsId.
                _node.Attribute("subregionId").Value = _subregionsId;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Permission"/> class.
        /// </summary>
        /// <param name="permissionNode">permission node.</param>
        public Permission(XElement permissionNode)
            : base()
        {
            _node = permissionNode;
            // _node must be set first because the setters write back into it; here they rewrite
            // each attribute with its own value. Both attributes must exist, or construction
            // throws.
            DisplayId = _node.Attribute("displayId").Value;
            SubregionsId = _node.Attribute("subregionId").Value;
        }

        /// <summary>
        /// Creates permission node.
        /// </summary>
        /// <param name="displayId">display Id.</param>
        /// <param name="subregionId">subregion Id.</param>
        /// <returns>Permission node.</returns>
        public static XElement CreatePermissionNode(string displayId, string subregionId)
        {
            // Returns an element with no parent; placing it in the document is left to the caller.
            return new XElement(
                new XElement(
                    "permission",
                    new XAttribute("displayId", displayId),
                    new XAttribute("subregionId", subregionId)));
        }

        /// <summary>
        /// Removal of the node if it is attached to a parent.
        /// </summary>
        public override void Remove()
        {
            // A detached node, such as a fresh CreatePermissionNode result, is left as it is
            // instead of letting XElement.Remove throw.
            if (_node.Parent != null)
                base.Remove();
        }
    }
}
