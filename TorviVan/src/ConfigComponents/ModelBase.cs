/*
 * Base node for the editable config tree shown in the console UI. Each node wraps one XElement in
 * _node and mirrors its id, name and type attributes, so setting one of those properties writes
 * straight into the XML document. Nodes form a tree through Children, and the validity properties
 * and GetDescendants walk that tree recursively. Subclasses must assign _node before any attribute
 * setter or Remove runs, because the base constructor only creates the empty Children collection.
 * Change notification goes through a thread-safe PropertyChanged event, and the Update*Layout
 * methods raise Id or Name notifications while guarding against re-entry.
 */
namespace TorviVan.ConfigComponents
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Linq;

    using Annotations;

    using Validation;

    /// <summary>
    /// The base class for the console config UI.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Validation method of the node.
        /// </summary>
        protected ValidationMethod IsValidMethod;

        /// <summary>
        /// All nodes in the tree.
        /// </summary>
        protected IEnumerable<ModelBase> AllModels;

        /// <summary>
        /// Nodes on the same level, checked for duplicate ids and names.
        /// </summary>
        protected IEnumerable<ModelBase> _siblings;

        private string _id;

        private string _name;

        private string _type;

        /// <summary>
        /// Node tool tip.
        /// </summary>
        protected string _tooltip;

        /// <summary>
        /// XML node.
        /// </summary>
        protected XElement _node;

        /// <summary>
        /// Static, so one guard is shared by every node. While any node is raising its Id
        /// notification, UpdateIdLayout calls made on any node from inside the handlers return at
        /// once, so handlers that refresh other nodes cannot recurse without end.
        /// </summary>
        private static bool _updatingId;

        /// <summary>
        /// The same shared re-entry guard as _updatingId, used for Name notifications.
        /// </summary>
        private static bool _updatingName;

        
        /// <summary>
        /// Delegate behind the PropertyChanged event; the event accessors replace it only by
        /// compare-and-swap, and OnPropertyChanged reads it once per raise.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// Gets the node tool tip.
        /// </summary>
        public string ToolTip => _tooltip;

        private System.Collections.ObjectModel.ObservableCollection<ModelBase> _children;

        /// <summary>
        /// Gets or sets child nodes of the current node.
        /// </summary>
        public ObservableCollection<ModelBase> Children
        {
            get
            {
                return this._children;
            }

            private set
            {
                this._children = value;
            }
        }

        private string _internalId;

        /// <summary>
        /// Gets or sets internal ID.
        /// </summary>
        public string InternalId 
        {
            get
            {
                return this._internalId;
            }

            set
            {
                this._internalId = value;
            }
        }

        private bool _isDoubleId;

        /// <summary>
        /// Gets or sets a value indicating whether ID is doubled or not.
        /// </summary>
        public bool IsDoubleId 
        {
            get
            {
                return this._isDoubleId;
            }

            set
            {
                this._isDoubleId = value;
            }
        }

        private bool _isDoubleName;

        /// <summary>
        /// Gets or sets a value indicating whether Name is doubled or not.
        /// </summary>
        public bool IsDoubleName
        {
            get
            {
                return this._isDoubleName;
            }

            set
            {
                this._isDoubleName = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelBase"/> class.
        /// </summary>
        /// <param name="validationMethod">Validation method of the node.</param>
        protected ModelBase(ValidationMethod validationMethod = null)
        {
            this.IsValidMethod = validationMethod;
            // Children exists from construction, so Add works at once; _node stays null here and
            // must be set by the subclass.
            this.Children = new ObservableCollection<ModelBase>();
        }

        /// <summary>
        /// Gets or sets node's id.
        /// </summary>
        public virtual string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Needs an "id" attribute on _node. XElement.Attribute returns null when the
                // attribute is missing, so this line then throws after _id has already changed; no
                // notification is raised here.
                _node.Attribute("id").Value = value;
            }
        }

        /// <summary>
        /// Gets or sets node's name.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // Same contract as Id: needs a "name" attribute, and the field is updated before
                // the XML.
                _node.Attribute("name").Value = value;
            }
        }

        /// <summary>
        /// Gets or sets node's type.
        /// </summary>
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                // Needs a "type" attribute; like Id and Name, it raises no change notification.
                _node.Attribute("type").Value = value;
            }
        }

        /// <summary>
        /// Removal of the node.
        /// </summary>
        public virtual void Remove()
        {
            // Detaches the element from its XML parent; XElement.Remove throws
            // InvalidOperationException when the element has no parent, a case Permission checks
            // for.
            _node.Remove();
        }

        /// <summary>
        /// Gets a value indicating whether node is valid.
        /// </summary>
        public virtual bool IsValid => true;

        /// <summary>
        /// Gets a value indicating whether all nodes are valid.
        /// </summary>
        public virtual bool IsAllChildrenValid => this.Children.All(x => x.IsAllChildrenValid);

        /// <summary>
        /// Gets a value indicating whether node and all its children is valid. 
        /// </summary>
        public bool IsValidAndChildrenValid => this.IsValid && this.Children.All(x => x.IsValidAndChildrenValid);

        /// <summary>
        /// Adding an item to the node child list.
        /// </summary>
        /// <param name="item">Node.</param>
        public void Add(ModelBase item)
        {
            // Only updates the UI collection; the item's XElement is not attached to _node here,
            // so callers add the XML themselves, as Plugins does.
            Children.Add(item);
        }

        /// <summary>
        /// Adding items to the node child list.
        /// </summary>
        /// <param name="items">Nodes.</param>
        public void Add(IEnumerable<ModelBase> items)
        {
            foreach (ModelBase modelBase in items)
            {
                // Items are added one at a time in sequence order, so each raises its own
                // collection change.
                Add(modelBase);
            }
        }

        /// <summary>
        /// Removal of an item in the list of child nodes.
        /// </summary>
        /// <param name="item">Node.</param>
        public void Remove(ModelBase item)
        {
            // The XML is detached before the model; if that removal throws, Children still holds
            // the item.
            item.Remove();
            Children.Remove(item);
        }

        /// <summary>
        /// Update ID.
        /// </summary>
        public virtual void UpdateIdLayout()
        {
            if (_updatingId)
            {
                return;
            }

            _updatingId = true;
            OnPropertyChanged("Id");
            _updatingId = false;
        }

        /// <summary>
        /// Update name.
        /// </summary>
        public virtual void UpdateNameLayout()
        {
            if (_updatingName)
            {
                return;
            }

            _updatingName = true;
            OnPropertyChanged("Name");
            _updatingName = false;
        }

        /// <summary>
        /// Recursively get all nodes of a specified type.
        /// </summary>
        /// <typeparam name="T">The type of nodes.</typeparam>
        /// <returns>A sequence of nodes of a specified type.</returns>
        public IEnumerable<T> GetDescendants<T>()
            where T : ModelBase
        {
            // OfType is deferred, so matches at this level are read when the result is enumerated,
            // while the loop below fixes at call time which children are recursed into. With
            // children [A(T), B, C(T)] and B holding D(T), the result is A, C, D.
            var list = Children.OfType<T>();

            foreach (ModelBase child in Children)
            {
                list = list.Concat(child.GetDescendants<T>());
            }

            return list;
        }

        /// <summary>
        /// Gets a node.
        /// </summary>
        public XElement Node => _node;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Combines the handler with a snapshot and publishes the result only if the field
                // still holds that snapshot; if another thread changed the field in between, the
                // loop retries with the newer value.
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, updated, original);
                } while (current != original);
            }

            remove
            {
                // Same retry loop for unsubscribing; removing a handler that was never added
                // leaves the delegate unchanged.
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, updated, original);
                } while (current != original);
            }
        }

        /// <summary>
        /// Triggers when the property changes.
        /// </summary>
        /// <param name="propertyName">Name of property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional reads the field once, so a concurrent unsubscribe cannot null
            // it between the check and the call; with no subscribers nothing happens.
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
