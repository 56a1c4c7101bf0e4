/*
 * Builds a room subregion from its XML element by wrapping each parameter child in a Parameter
 * that is given the sibling subregion sequence, and exposes the title parameter's value as Title.
 * Edits to that parameter are relayed as a Title property change, so bound views refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TorviVan.ConfigComponents.Rooms
{
    public class Subregion : ModelBase, INotifyPropertyChanged
    {
        bool _isValid;

        /// <summary>
        /// Null when the subregion has no parameter named title.
        /// </summary>
        public string Title => (from x in Children
                                where x is Parameter && x.Name == "title"
                                select x).Cast<Parameter>().FirstOrDefault()?.Value;

        public List<ModelBase> Parameters => (from x in Children
                                              where x is Parameter
                                              select x).ToList();

        public Subregion(XElement subregionNode, IEnumerable<Subregion> siblings) : base(null)
        {
            _node = subregionNode;
            // Each Parameter stores this siblings sequence and enumerates it on every title
            // validation.
            var parameters = new ObservableCollection<Parameter>(_node.Elements("parameter").Select(t => new Parameter(t, siblings)));
            Add(parameters);
            var titleParameter = (from x in Children
                                  where x is Parameter && x.Name == "title"
                                  select x).Cast<Parameter>().FirstOrDefault();
            if (titleParameter != null)
            {
                // Relays any change from the title parameter as a Title change.
                titleParameter.PropertyChanged += (s, e) => OnPropertyChanged("Title");
            }
        }
    }
}
