/*
 * Models the room list XML element: it reads a required license key and an optional event-logging
 * flag, builds a RoomListItem for each room child, and writes property changes back into the
 * element's attributes. License-dependent values are asked of TrialInfoReader on every read, not
 * cached.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System;
using TorviVan.Exceptions;
using TorviVan.Tools;

namespace TorviVan.ConfigComponents.RoomList
{
    public class RoomList : ModelBase
    {
        private string _license;
        private bool _logEvents;

        #region Constructors

        public RoomList(XElement roomListNode)
            : base(null)
        {
            _node = roomListNode;
            XAttribute license = _node.Attribute("license");
            // A missing license attribute stops construction with BadConfigException, which also
            // lets the License setter assume the attribute exists.
            if (license == null)
                throw new BadConfigException("No license key");
            _license = license.Value;
            XAttribute logEvents = _node.Attribute("logEvents");
            // A missing attribute gives false, and so does unreadable text, because TryParse
            // writes false into the field when it fails.
            if (logEvents == null)
                _logEvents = false;
            else
                Boolean.TryParse(logEvents.Value, out _logEvents);

            var roomListItems =
                new ObservableCollection<RoomListItem>(
                    _node.Elements("room").Select(t => new RoomListItem(t, Children.Cast<RoomListItem>())));            
            Add(roomListItems);
        }


        #endregion

        public string License
        {
            get { return _license; }
            set
            {
                _license = value;
                _node.Attribute("license").Value = value;
            }
        }

        public bool LogEvents
        {
            // Reads false whenever the license is not pro, even if the stored flag is true, while
            // the setter still stores the requested value.
            get { return _logEvents && IsPro; }
            set
            {
                _logEvents = value;
                _node.SetAttributeValue("logEvents", value);
            }
        }

        public int TrialDaysLeft
        {
            get { return TrialInfoReader.GetTrialDaysLeft(); }
        }

        public int LicenseDays
        {
            get { return TrialInfoReader.GetLicenseDays(_license); }
        }

        public bool IsPro
        {
            get { return TrialInfoReader.IsPro(_license); }
        }

        public RoomListItem CreateRoomListItem()
        {
            XElement nodeToAdd = new XElement("room");
            nodeToAdd.Add(new XAttribute("id", string.Empty));
            nodeToAdd.Add(new XAttribute("name", "<new room>"));
            nodeToAdd.Add(new XAttribute("url", string.Empty));
            nodeToAdd.Add(new XAttribute("repourl", string.Empty));
            RoomListItem roomListItem = new RoomListItem(nodeToAdd, Children.Cast<RoomListItem>());
            // The element is appended to the room list XML before the model gets the item, which
            // is returned with an empty id, a placeholder name and empty URLs for the caller to
            // fill.
            _node.Add(nodeToAdd);
            Add(roomListItem);
            return roomListItem;
        }

        public void RemoveRoom(RoomListItem room)
        {
            Remove(room);
        }
    }
}
