/*
 * MatrixInput keeps a matrix input XML element in sync with its model: setting MatrixId also
 * rewrites the element's "matrixid" attribute. Validity comes from the name, id and matrix id
 * checks plus the IsDoubleId flag. The IDataErrorInfo indexer returns the error text for one
 * property. When it is asked about "Id", it also groups every sibling by Id and sets or clears
 * IsDoubleId on each, so duplicate state is refreshed only when that lookup runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.Rooms
{
    /// <summary>
    /// Matrix input data model
    /// </summary>
    public class MatrixInput : ModelBase, IDataErrorInfo
    {
        public string UniqueIdToolTip
        {
            get { return "Id must be unique and not empty"; }
        }

        public string Error { get; private set; }

        private string _matrixid;
        public string MatrixId
        {
            get { return _matrixid; }
            set
            {
                _matrixid = value;
                // _node must already hold an element with a "matrixid" attribute, or this line
                // throws a NullReferenceException.
                _node.Attribute("matrixid").Value = value;
            }
        }

        public MatrixInput(XElement matrixInputNode, IEnumerable<ModelBase> siblings) : base(null)
        {
            // This must come before MatrixId is set below, because the MatrixId setter writes into
            // _node.
            _node = matrixInputNode;

            // Attribute(...).Value throws if the element lacks the "id" attribute, and the same
            // holds for "name" and "matrixid".
            Id = _node.Attribute("id").Value;
            Name = _node.Attribute("name").Value;
            MatrixId = _node.Attribute("matrixid").Value;

            // The joined string is blank only when all three values are empty or whitespace. For
            // example, Id "", Name " " and MatrixId "" give " ", so this branch runs, but any
            // single non-space character skips it.
            if (string.IsNullOrWhiteSpace(Id + Name + MatrixId))
            {
                IsValidMethod = ValidationMethods.EmptyStringValidation;
                _tooltip = "This field must not be empty";
            }

            // The stored sequence is enumerated again on each "Id" lookup, so the grouping
            // reflects its contents at that moment.
            _siblings = siblings;
        }

        /// <summary>
        /// Matrix input name validation check.
        /// </summary>
        public bool IsNameValid
        {
            get
            {
                if (ValidationMethods.MatrixInputNameValidation(Name))
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Id field validation check.
        /// </summary>
        public bool IsIdValid { get { return ValidationMethods.NotNegativeNumberValidation(Id); } }

        /// <summary>
        /// Matrix Id field validation check.
        /// </summary>
        public bool IsMatrixIdValid
        {
            get
            {
                if (ValidationMethods.NumberIDValidation(MatrixId))
                {
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Boolean indicating the state of the children validity (valid/invalid).
        /// </summary>
        public override bool IsAllChildrenValid
        {
            get
            {
                // IsDoubleId is changed only by the indexer's "Id" branch, so a new duplicate
                // lowers this result only after that error has been requested.
                if (IsNameValid && IsIdValid && IsMatrixIdValid && !IsDoubleId)
                    return true;
                else return false;
            }
        }

        /// <summary>
        /// Gets the error message for the property with the given name.
        /// </summary>
        /// <param name="columnName">Name of the property whose error message
        /// is to be retrieved.</param>
        public string this[string columnName]
        {
            get
            {
                string error = null;

                if (columnName == "Id")
                {
                    if (!IsIdValid) error = "Enter a positive number, e.g. 100";

                    // For example, sibling Ids "1", "1" and "2" give a group "1" of count 2, where
                    // both members are flagged, and a group "2" of count 1, whose member is
                    // cleared if it was flagged.
                    var groups = _siblings
                            .GroupBy(t => t.Id)
                            .Select(g => new { Count = g.Count(), Items = g.ToList() });

                    foreach (var group in groups)
                    {
                        if (group.Count > 1)
                        {
                            // The duplicate message is assigned after the positive-number check,
                            // so it replaces that message when both apply.
                            if (group.Items.Contains(this)) error = "Id must be unique and not empty";

                            foreach (var input in group.Items)
                            {
                                input.IsDoubleId = true;
                                input.UpdateIdLayout();
                            }
                        }
                        else
                            foreach (var input in group.Items)
                            {
                                // Only inputs that were flagged are reset, so UpdateIdLayout runs
                                // only when the state actually changes.
                                if (input.IsDoubleId)
                                {
                                    input.IsDoubleId = false;
                                    input.UpdateIdLayout();
                                }
                            }
                    }
                }

                if (columnName == "Name")
                {
                    if (!IsNameValid)
                        error = "Matrix input name must contain only numbers and english letters, e.g. \"123ABC\"";
                    // This check runs after the name-format check, so a blank name shows the
                    // empty-field message.
                    if (string.IsNullOrWhiteSpace(Name))
                        error = "This field must not be empty";
                }

                if (columnName == "MatrixId")
                {
                    // The same rule as IsMatrixIdValid, so the text shown and the validity agree.
                    if (!ValidationMethods.NumberIDValidation(MatrixId)) error = "Enter a positive number, e.g. 100";
                }

                // Null means no error, which is also the result for any column name not handled
                // above.
                return error;
            }
        }
    }
}
