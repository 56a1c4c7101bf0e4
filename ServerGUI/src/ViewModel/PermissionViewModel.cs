/*
 * Edits one Permission of a user for binding. The display and subregion choices are recomputed
 * from the rooms config on every read. Changing the display resets the subregion to the whole
 * display.
 */
using System.Collections.Generic;
using System.Linq;
using TorviVan;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.ConfigComponents.Securitys;
using TorviVan.Impl;

namespace ServerGUI.ViewModel
{
    /// <summary>
    /// One permission of a user: a display and, optionally, one of its subregions (by title).
    /// </summary>
    public class PermissionViewModel : ViewModelBase
    {
        private readonly User _user;

        public Permission PermissionModel { get; private set; }

        public PermissionViewModel(Permission permission, User user) : base(permission)
        {
            PermissionModel = permission;
            _user = user;
        }

        /// <summary>
        /// This permission's display and the displays the user has no permission for yet.
        /// </summary>
        public List<string> DisplayIds
        {
            get
            {
                // Keeps this permission's own display plus every display no other permission of
                // the user names; e.g. with displays A, B and C, and the user holding this
                // permission on A and another on B, the list is A and C.
                return ConfigManager.GetConfig<ServerRoomsConfig>().GetDisplays().Select(d => d.Id)
                    .Where(id => id == DisplayId || _user.Permissions.All(p => p.DisplayId != id)).ToList();
            }
        }

        /// <summary>
        /// An empty title stands for the whole display.
        /// </summary>
        public List<string> SubregionIds
        {
            get
            {
                // When no display matches, for example while DisplayId is unset, the list holds
                // only the empty title.
                var display = ConfigManager.GetConfig<ServerRoomsConfig>().GetDisplays().FirstOrDefault(d => d.Id == DisplayId);
                var titles = new List<string> { string.Empty };
                if (display != null)
                    titles.AddRange(display.Subregions.Cast<Subregion>().Select(s => s.Title));
                return titles;
            }
        }

        public string DisplayId
        {
            get { return PermissionModel.DisplayId; }
            set
            {
                // A null or unchanged value is ignored, so rebinding the same id does not wipe the
                // chosen subregion.
                if (value == null || value == PermissionModel.DisplayId) return;
                PermissionModel.DisplayId = value;
                // A title from the old display would not belong to the new one, so the subregion
                // falls back to the whole display.
                PermissionModel.SubregionsId = string.Empty;
                OnPropertyChanged("DisplayId");
                OnPropertyChanged("SubregionIds");
                OnPropertyChanged("SubregionId");
            }
        }

        public string SubregionId
        {
            get { return PermissionModel.SubregionsId; }
            set
            {
                // A null value is stored as the empty title.
                PermissionModel.SubregionsId = value ?? string.Empty;
                OnPropertyChanged("SubregionId");
            }
        }
    }
}
