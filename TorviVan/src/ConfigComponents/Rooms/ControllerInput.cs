/*
 * Models a controller-input element with its own id, a matrix id and a matrix output id, each kept
 * in a field and mirrored into the element's attributes. IsIdValid applies NumberIDValidation to
 * Id and MatrixOutputId. IsValid applies the non-negative number check installed by the
 * constructor to all three and adds the duplicate flag. The IDataErrorInfo indexer gives
 * per-column messages and flags duplicate ids across all siblings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Exceptions;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Rooms
{
    public class ControllerInput : ModelBase, IDataErrorInfo
    {
        public string MatrixOutputId
        {
            get { return _matrixOutputId; }
            set
            {
                // A null value is stored and written as an empty string, since XAttribute.Value
                // does not accept null.
                if (value == null)
                    value = string.Empty;
                _matrixOutputId = value;
                _node.Attribute("matrixoutputid").Value = value;
            }
        }

        public string MatrixId
        {
            get { return _matrixId; }
            set
            {
                if (value == null)
                    value = string.Empty;
                _matrixId = value;
                _node.Attribute("matrixid").Value = value;
            }
        }

        public bool IsIdValid
        {
            get { return ValidationMethods.NumberIDValidation(Id) && ValidationMethods.NumberIDValidation(MatrixOutputId); }
        }

        private string _matrixId;
        private string _matrixOutputId;

        public ControllerInput(XElement controllerInputNode, IEnumerable<ModelBase> siblings)
            : base(null)
        {
            _node = controllerInputNode;
            // All three attributes must exist or reading Value throws. The matrix values go
            // through their setters, which write the text they just read back unchanged.
            Id = _node.Attribute("id").Value;
            MatrixOutputId = _node.Attribute("matrixoutputid").Value;
            MatrixId = _node.Attribute("matrixid").Value;

            // IsValid calls this delegate, so it has to be set before IsValid is read. The
            // siblings are stored last and are read only by the indexer.
            IsValidMethod = ValidationMethods.NotNegativeNumberValidation;
            _siblings = siblings;
        }

        public override bool IsValid
        {
            get
            {
                // All three identifiers must pass the non-negative number check, as their error
                // texts ask, and the id must not be shared with a sibling.
                if (IsValidMethod(MatrixOutputId) && IsValidMethod(MatrixId) && IsValidMethod(Id) && !IsDoubleId)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Has no child objects of its own, so it reduces to IsValid.
        /// </summary>
        public override bool IsAllChildrenValid
        {
            get { return IsValid; }
        }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get 
            {
                string result = null;
                if (columnName == "Id")
                {
                    if (!ValidationMethods.NotNegativeNumberValidation(Id))
                        result = "Enter a positive number, e.g. 100";
                    // Grouping every sibling by Id marks or clears IsDoubleId on all of them, not
                    // just this input: with Ids 1, 1 and 2, both inputs with 1 are flagged and get
                    // UpdateIdLayout, and the one with 2 is cleared if it was flagged.
                    var groupedItems = from t in _siblings
                                       group t by t.Id
                                       into g
                                       select new { Count = g.Count(), Items = g.ToList() };
                    foreach (var item in groupedItems)
                    {
                        if (item.Count > 1)
                        {
                            // When this input shares its Id, this message replaces the number
                            // message set above, because it is assigned later.
                            if (item.Items.Contains(this))
                                result = "Id must be unique and not empty";
                            foreach (ModelBase controllerInput in item.Items)
                            {
                                controllerInput.IsDoubleId = true;
                                controllerInput.UpdateIdLayout();
                            }
                        }
                        else
                        {
                            foreach (ModelBase controllerInput in item.Items)
                            {
                                if (controllerInput.IsDoubleId)
                                {
                                    controllerInput.IsDoubleId = false;
                                    controllerInput.UpdateIdLayout();
                                }
                            }
                        }
                    }
                }
                if (columnName == "MatrixId")
                {
                    if (!ValidationMethods.NotNegativeNumberValidation(MatrixId))
                        result = "Enter a positive number, e.g. 100";
                }
                if (columnName == "MatrixOutputId")
                {
                    if (!ValidationMethods.NotNegativeNumberValidation(MatrixOutputId))
                        result = "Enter a positive number, e.g. 100";
                }
                return result;
            }
        }

        public string Error { get; private set; }

        #endregion
    }
}
