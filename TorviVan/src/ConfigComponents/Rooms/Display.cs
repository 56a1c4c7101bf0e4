/*
 * Wraps one display XML element as a model node whose children are its parameter, subregion and
 * controller-inputs models, and keeps that XML in step when subregions or controller inputs are
 * added. Validation is exposed both through IsValid and through IDataErrorInfo. The "Id" column
 * check groups all sibling displays by Id and sets or clears IsDoubleId on each of them, so the
 * duplicate flag that IsValid reads is refreshed only when something asks the indexer about "Id".
 * Title is read from the child parameter named "title", and changes to that parameter are raised
 * again as a Title change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Rooms
{
    public class Display : ModelBase, IDataErrorInfo
    {

        /// <summary>
        /// The "Id" indexer enumerates this afresh on each check, so a live query passed in here
        /// also sees displays added later.
        /// </summary>
        private IEnumerable<Display> _siblings;
        
        #region Properties

        /// <summary>
        /// The "Id" indexer sets this on every display in a duplicate group and clears it when that
        /// display's group has one member. IsValid returns false while it is set.
        /// </summary>
        public bool IsDoubleId
        {
            get;
            set;
        }

        public string Title
        {
            get
            {
                // Precondition: the display has a parameter child named "title". Otherwise
                // FirstOrDefault yields null and reading Value throws.
                return Children.Where(x => x is Parameter && x.Name == "title").Cast<Parameter>().FirstOrDefault().Value;
            }
        }

        private bool IsTitleValid
        {
            get { return Validation.ValidationMethods.EmptyStringValidation(Title); }
        }

        private bool IsIdValid
        {
            get { return Validation.ValidationMethods.NumberIDValidation(Id); }
        }

        private bool IsTypeValid
        {
            get { return Validation.ValidationMethods.EmptyStringValidation(Type); }
        }

        public IEnumerable<ModelBase> Parameters
        {
            get { return Children.Where(x => x is Parameter); }
            set { }
        }

        public IEnumerable<ModelBase> Subregions
        {
            get { return Children.Where(x => x is Subregion); }
        }

        public ModelBase ControllerInputs
        {
            get { return Children.FirstOrDefault(x => x is ControllerInputs); }
        }

        #endregion

        public Display(XElement displayNode, IEnumerable<Display> siblings)
            :base(null)
        {
            _node = displayNode;
            // Both the "id" and the "type" attribute must exist. Attribute returns null for a
            // missing one, and reading Value on that null throws.
            Id = displayNode.Attribute("id").Value;
            Type = displayNode.Attribute("type").Value;
            var parameters = new ObservableCollection<Parameter>(
                displayNode.
                    Elements("parameter").
                    Select(t => new Parameter(t))
                );
            // Each Subregion gets a deferred query over Children as its siblings, so the query
            // reflects whatever subregions have been added by the time it is enumerated.
            var subregions = displayNode.Elements("subregion").Select(t => new Subregion(t, Children.Where(x=> x is Subregion).Cast<Subregion>()));
            // Adds an empty controller-inputs element if none exists. The query below then always
            // yields a ControllerInputs model, so ControllerInputs is non-null for
            // AddControllerInput.
            if (displayNode.Element("controller-inputs") == null)
                displayNode.Add(new XElement("controller-inputs"));
            var controllerInputs = displayNode.Elements("controller-inputs").Select(t => new ControllerInputs(t)).FirstOrDefault();
            Add(parameters);
            Add(controllerInputs);
            Add(subregions);
            _siblings = siblings;
            // Runs after the parameters are added as children. If there is no title parameter, no
            // handler is attached and no Title change is ever raised.
            var title = Children.Where(x => x is Parameter && x.Name == "title").Cast<Parameter>().FirstOrDefault();
            if (title != null)
                title.PropertyChanged += (s,e) => OnPropertyChanged("Title");
        }
        /// <summary>
        /// Add new ControllerInput
        /// </summary>
        public void AddControllerInput()
        {
            //Create new ControllerInput
            XElement newElement = new XElement("controller-input", 
                new XAttribute("id", string.Empty),
                new XAttribute("matrixoutputid", string.Empty),
                new XAttribute("matrixid", string.Empty)
                );
            //Add to display's models collection
            this.ControllerInputs.Children.Add(new ControllerInput(newElement, this.ControllerInputs.Children));
            //Add to display's controller-inputs node's models collection  
            (ControllerInputs as ControllerInputs).AddNode(newElement);
            // Raised only after both the model and the XML node are in place.
            this.OnPropertyChanged("ControllerInputs");
        }
        /// <summary>
        /// Remove ControllerInput
        /// </summary>
        public void RemoveControllerInput(ControllerInput controllerInput)
        {
            // Goes through Remove on the ControllerInputs node, unlike AddControllerInput, which
            // updates Children and the XML node separately. No property change is raised here.
            this.ControllerInputs.Remove(controllerInput);
        }

        public Subregion AddNewSubregion()
        {
            // A new element is built on each call, so two new subregions never share one XML node.
            var newElement = CreateSubregionNode();
            //Add node to models collection
            var subregion = new Subregion(newElement, Children.Where(x=>x is Subregion).Cast<Subregion>());
            // The model is added first and the XML node is then appended to this display's
            // element. Both steps are needed for the subregion to be listed in Subregions and to
            // be present in the XML.
            Add(subregion);
            //Add XML node
            _node.Add(newElement);
            OnPropertyChanged("Subregions");
            return subregion;
        }

        public void RemoveSubregion(Subregion subregion)
        {
            // Nothing here touches _node, so removing the XML element, if that happens, is left to
            // Remove.
            Remove(subregion);
            OnPropertyChanged("Subregions");
        }

        public static XElement CreateSubregionNode()
        {
            // The outer new XElement(XElement) is the copy constructor, so the result is a copy of
            // a "subregion" element with default parameters: a title placeholder, left 0, top 0,
            // width 4200 and height 2100.
            return new XElement(
                new XElement("subregion", new object[] {
                    new XElement("parameter", new object[]{new XAttribute("name", "title"), "<subregion name>" }), 
                    new XElement("parameter", new object[]{new XAttribute("name", "left"), "0" }),
                    new XElement("parameter", new object[]{new XAttribute("name", "top"), "0"}),
                    new XElement("parameter", new object[]{new XAttribute("name", "width"), "4200"}),
                    new XElement("parameter", new object[]{new XAttribute("name", "height"), "2100"})
                })
            );
        }

        public override bool IsValid
        {
            get
            {
                // The checks run in this order: a non-numeric Id fails first, then the duplicate
                // flag from the last "Id" indexer run, then an empty title or type.
                if (!ValidationMethods.NumberIDValidation(Id))
                    return false;
                if (IsDoubleId)
                    return false;
                if (IsTitleValid && IsTypeValid)
                    return true;
                return false;
            }
        }

        public override bool IsAllChildrenValid
        {
            // Children are checked only when the display itself is valid, so an invalid display
            // returns false without visiting them.
            get { return IsValid ? base.IsAllChildrenValid : false; }
            
        }

        public string this[string columnName]
        {
            get
            {
                string error = null;
                // Asking for "Id" changes state on every sibling, not just this display, calling
                // UpdateIdLayout on each one that is flagged or unflagged.
                if (columnName == "Id")
                {
                    if (!IsIdValid)
                        error = "Display Id must contain only numbers, e.g. \"123\"";

                    //Find display with the same id
                    var conflicts = _siblings
                        .GroupBy(t => t.Id)
                        .Select(g => new { Count = g.Count(), Items = g.ToList() });

                    // Example: siblings with Ids "1", "2", "1" form groups "1" (count 2) and "2"
                    // (count 1). Both "1" displays get IsDoubleId = true, and if this display is
                    // among them the uniqueness message replaces the numeric one. A "2" display
                    // that was flagged earlier is cleared.
                    foreach (var group in conflicts)
                    {
                        if (group.Count > 1)
                        {
                            if (group.Items.Contains(this))
                                error = "Id must be unique and not empty";
                            foreach (var item in group.Items)
                            {
                                item.IsDoubleId = true;
                                item.UpdateIdLayout();
                            }

                            continue;
                        }

                        foreach (var item in group.Items)
                        {
                            if (!item.IsDoubleId)
                                continue;
                            item.IsDoubleId = false;
                            item.UpdateIdLayout();
                        }
                    }
                }
                if (columnName == "Type")
                {
                    if (!IsTypeValid)
                        error = "This field must not be empty";
                }
                // Null means no error for that column. Any column other than "Id" or "Type" always
                // gets null.
                return error;
            }
        }

        private string error;
        public string Error
        {
            get { return error; }
            private set { error = value; }
        }
    }
}
