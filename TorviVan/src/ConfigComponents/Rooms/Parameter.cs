/*
 * Represents one parameter element inside a room subregion. Its text is mirrored into the XML
 * node, and IsValid combines duplicate flags with a per-name validator. A parameter named title
 * also checks its title against the sibling subregions passed to it. Every subregion in a group
 * that shares a title gets marked, and a duplicate state is recorded that makes IsValid fail.
 * Changing the title raises PropertyChanged, which Subregion relays as a Title change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Rooms
{
    /// <summary>
    /// A named room parameter whose tooltip, validator and hidden flag come from
    /// ParameterProperties.ParametersDictionary; a name missing from that dictionary makes the
    /// constructors throw.
    /// </summary>
    public sealed class Parameter : ModelBase, INotifyPropertyChanged, IDataErrorInfo
    {
        private IEnumerable<ModelBase> _siblings;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsHidden { get; private set; }
        public bool IsDoubleId { get; set; }

        /// <summary>
        /// Static, so one flag is shared by every Parameter instance. While it is true, IsValid
        /// returns false for all of them, not just the title that caused it.
        /// </summary>
        private static bool IsDoubleValue { get; set; }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _node.Value = value;
                // Only the title parameter raises the event. Subregion reacts to any
                // PropertyChanged from it, so the "Parameter" name is not inspected there.
                if (Name == "title") OnPropertyChanged("Parameter");
            }
        }

        /// <summary>
        /// The siblings sequence is kept only for the title uniqueness check in the indexer. The
        /// one-argument constructor leaves it null, which skips that check.
        /// </summary>
        public Parameter(XElement parameterNode, IEnumerable<ModelBase> siblings) : base(null)
        {
            _node = parameterNode;
            _siblings = siblings;
            Name = parameterNode.Attribute("name").Value;
            _value = parameterNode.Value;
            // Name has to be set first because it is the dictionary key.
            ParameterProperties properties = ParameterProperties.ParametersDictionary[Name];
            IsValidMethod = properties.Validation;
            _tooltip = properties.ToolTip;
            IsHidden = properties.IsHidden;
        }

        public Parameter(XElement parameterNode) : base(null)
        {
            _node = parameterNode;
            Name = parameterNode.Attribute("name").Value;
            _value = parameterNode.Value;
            ParameterProperties properties = ParameterProperties.ParametersDictionary[Name];
            IsValidMethod = properties.Validation;
            _tooltip = properties.ToolTip;
            IsHidden = properties.IsHidden;
        }

        public override bool IsAllChildrenValid => IsValid;

        public override bool IsValid
        {
            get
            {
                // The duplicate flags are checked before the validator. A null validator accepts
                // any value.
                if (IsDoubleId)
                {
                    return false;
                }
                if (IsDoubleValue)
                {
                    return false;
                }
                if (IsValidMethod == null)
                {
                    return true;
                }
                return IsValidMethod(Value);
            }
        }

        /// <summary>
        /// The error text shown for Value comes from this empty-string check, which is separate
        /// from the per-name validator that IsValid uses.
        /// </summary>
        private bool IsValueValid => ValidationMethods.EmptyStringValidation(Value);

        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                string error = null;
                if (columnName == "Value")
                {
                    if (!IsValueValid)
                    {
                        error = ToolTip;
                    }
                    if (_siblings != null && Name.Equals("title"))
                    {
                        // Non-Subregion siblings are dropped, and the rest are grouped by their
                        // current Title. For example, titles A, A, B give groups A (count 2) and B
                        // (count 1).
                        var items = (from t in _siblings
                                     select new { t = t, subregion = t as Subregion } into e
                                     where e.subregion != null
                                     group e.t by e.subregion.Title into g
                                     select new { Name = g.Key, Count = g.Count(), Items = g.ToList() }).ToList();

                        foreach (var itemsGroup in items)
                        {
                            if (itemsGroup.Count > 1)
                            {
                                // Error text goes only to the parameter whose value equals the
                                // duplicated title. All subregions in that group are flagged
                                // either way.
                                if (itemsGroup.Name == Value)
                                {
                                    error = "Title must be unique and not empty";
                                    IsDoubleValue = true;
                                }
                                foreach (var item in itemsGroup.Items)
                                {
                                    item.IsDoubleId = true;
                                    item.UpdateIdLayout();
                                }
                            }
                            else
                            {
                                foreach (var item in itemsGroup.Items)
                                {
                                    // Only subregions flagged earlier are reset and refreshed.
                                    if (item.IsDoubleId)
                                    {
                                        item.IsDoubleId = false;
                                        // Counts groups that are still duplicated, so the shared
                                        // flag clears only when none remain. For example, renaming
                                        // one A to C in A, A, B leaves three single groups, the
                                        // count is 0, and IsDoubleValue becomes false.
                                        var count = (from otherGroup in items where otherGroup.Count > 1 select otherGroup).Count();
                                        if (count == 0) IsDoubleValue = false;
                                        item.UpdateIdLayout();
                                    }
                                }
                            }
                        }
                    }
                }
                return error;
            }
        }
    }
}
