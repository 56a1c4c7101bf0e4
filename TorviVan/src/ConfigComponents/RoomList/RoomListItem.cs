/*
 * Models one room element of the room list and acts as its validation source through
 * IDataErrorInfo. Id and Name pass through to the linked Room when one is set, Url and RepoUrl
 * write into the element's attributes, and the Id check groups all siblings by Id to flag or clear
 * duplicates on every sibling, not only this one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.Exceptions;
using TorviVan.Validation;

namespace TorviVan.ConfigComponents.RoomList
{
    public class RoomListItem : ModelBase, IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Id and Name changes are copied onto this Room only while it is non-null, so the
        /// assignments in the constructor reach no Room.
        /// </summary>
        public Room Room { get; set; }

        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                _node.Attribute("url").Value = value;
            }
        }

        private string _repoUrl;
        public string RepoUrl
        {
            get { return _repoUrl; }
            set
            {
                _repoUrl = value;
                _node.Attribute("repourl").Value = value;
            }
        }

        public override string Id
        {
            get { return base.Id; }
            set
            {
                base.Id = value;
                if (Room != null)
                    Room.Id = value;
            }
        }

        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                if (Room != null)
                    Room.Name = value;
            }
        }

        private bool IsUrlValid
        {
            get { return ValidationMethods.UrlValidation(Url); }
        }
        private bool IsRepoUrlValid
        {
            get { return ValidationMethods.UrlValidation(RepoUrl); }
        }
        private bool IsNameValid
        {
            get { return ValidationMethods.EmptyStringValidation(Name); }
        }

        private bool IsIdValid
        {
            get { return ValidationMethods.RoomIDValidation(Id); }
        }

        #region Constructors

        public RoomListItem(XElement node, IEnumerable<RoomListItem> siblings)
            : base(null)
        {
            _node = node;
            // All four attributes must be present or reading Value on a missing one throws. Id and
            // Name go through the overriding setters, while the URLs fill the fields directly so
            // the element is not rewritten at load.
            Id = _node.Attribute("id").Value;
            Name = _node.Attribute("name").Value;
            _url = _node.Attribute("url").Value;
            _repoUrl = _node.Attribute("repourl").Value;
            _siblings = siblings;
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Returns a message for the named property, or null when that property passes its check.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "Id")
                {
                    if (!IsIdValid)
                        result = "Room Id must contain only numbers and english letters, e.g. \"123ABC\"";
                    // Grouping the whole sibling list by Id updates flags on every sibling: for
                    // Ids A, A and B, both A items get IsDoubleId set and their layout refreshed,
                    // and B has any earlier flag cleared. This item gets a message from this part
                    // only when its own group has more than one member.
                    var groupedItems = from t in _siblings
                                       group t by t.Id
                                       into g
                                       select new { Count = g.Count(), Items = g.ToList() };
                    foreach (var item in groupedItems)
                    {
                        if (item.Count > 1)
                        {
                            if (item.Items.Contains(this))
                                result = "Room Id must contain only numbers and english letters, e.g. \"123ABC\"";
                            foreach (ModelBase room in item.Items)
                            {
                                room.IsDoubleId = true;
                                room.UpdateIdLayout();
                            }
                        }
                        else
                        {
                            foreach (ModelBase room in item.Items)
                            {
                                if (room.IsDoubleId)
                                {
                                    room.IsDoubleId = false;
                                    room.UpdateIdLayout();
                                }
                            }
                        }
                    }
                }
                if (columnName == "Name")
                    if (!IsNameValid)
                        result = "This field must not be empty";
                if (columnName == "Url")
                    if (!IsUrlValid)
                        result = "Enter valid value, e.g. \"http:\\\\valid-url.com\\\"";
                if (columnName == "RepoUrl")
                    if (!IsRepoUrlValid)
                        result = "Enter valid value, e.g. \"http:\\\\valid-url.com\\\"";
                return result;
            }
        }

        /// <summary>
        /// IsDoubleId here is the flag left by the sibling grouping in the indexer. After it, the
        /// Id, Name and Url rules are checked in turn, returning false at the first failure.
        /// </summary>
        public override bool IsAllChildrenValid
        {
            get
            {
                if (IsDoubleId)
                    return false;
                if (!IsIdValid)
                    return false;
                if (!IsNameValid)
                    return false;
                if (!IsUrlValid)
                    return false;
                return true;
            }
        }

        public string Error { get; private set; }

        #endregion      
    }
}
