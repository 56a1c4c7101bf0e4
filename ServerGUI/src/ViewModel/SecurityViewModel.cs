/*
 * Backs the security settings editor. It wraps a Securitys model, exposes its users and LDAP
 * parameters, and keeps a Permissions list of view models rebuilt from whichever user is selected.
 * Commands add and remove users and per-display permissions. The SecurityEnable and LdapEnable
 * setters keep the other flags and each user's IsSecurityEnabled in step. Messenger registrations
 * made in the constructor let display and subregion removals elsewhere prune or blank matching
 * permissions on every user.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ServerGUI.ViewModel.Messages;
using TorviVan;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.Repositories;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.ConfigComponents.Securitys;
using TorviVan.Impl;

namespace ServerGUI.ViewModel
{
    public class SecurityViewModel : ViewModelBase
    {
        private User _currentUser;
        private PermissionViewModel _currentPermission;

        public RelayCommand AddUserCommand { get; set; }

        public RelayCommand RemoveUserCommand { get; set; }

        public RelayCommand AddAccessCommand { get; set; }

        public RelayCommand RemoveAccessCommand { get; set; }

        public User CurrentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                // The permission list is rebuilt before the change is announced, so bound views
                // see the new user's permissions along with it.
                _currentUser = value;
                RefreshPermissions();
                OnPropertyChanged("CurrentUser");
            }
        }

        public LdapParameterHelper CurrentParameter { get; set; }

        public Securitys Securitys
        {
            get { return (Securitys)Model; }
        }

        public ObservableCollection<PermissionViewModel> Permissions { get; set; }

        public PermissionViewModel CurrentPermission
        {
            get
            {
                return _currentPermission;
            }
            set
            {
                _currentPermission = value;
                OnPropertyChanged("CurrentPermission");
            }
        }

        public ObservableCollection<User> Users
        {
            get { return Securitys.Users; }
        }

        public ObservableCollection<LdapParameterHelper> LdapParametersItems
        {
            get { return Securitys.LdapParametersItems; }
        }

        /// <summary>
        /// Sets no commands and no Permissions collection; only the other constructor creates them.
        /// </summary>
        public SecurityViewModel()
        {
            
        }

        public SecurityViewModel(ModelBase securitys): base(securitys)
        {
            AddUserCommand = new RelayCommand(() =>
            {
                // The second argument is true only when LDAP is off.
                Securitys.CreateUser(Users, !Securitys.LdapEnable);
                OnPropertyChanged("Users");
            });

            RemoveUserCommand = new RelayCommand(() =>
            {
                if (CurrentUser == null) return;
                // Only the model changes; Users is re-announced so bindings refresh.
                Securitys.RemoveUser(CurrentUser);
                OnPropertyChanged("Users");
            });

            AddAccessCommand = new RelayCommand(() =>
            {
                if (CurrentUser == null) return;
                // Picks the first display this user has no permission for yet. If the user has
                // permissions on displays A and B and displays A, B and C are configured, a
                // permission for C is added. It uses the title of C's first subregion, or null if
                // C has none or that child isn't a Subregion. With no free display, nothing is
                // added.
                var usedDisplays = CurrentUser.Children.OfType<Permission>().ToArray().Select(p => p.DisplayId).ToList();
                var availableDisplays = ConfigManager.GetConfig<ServerRoomsConfig>().GetDisplays().Where(x => !usedDisplays.Contains(x.Id));
                var availableDisplay = availableDisplays.FirstOrDefault();
                if (availableDisplay != null)
                {
                    var subregion = availableDisplay.Subregions.FirstOrDefault() as Subregion;
                    CurrentUser.AddNewPermission(availableDisplay.Id, subregion == null ? null : subregion.Title);
                    RefreshPermissions();
                }
            });

            RemoveAccessCommand = new RelayCommand(() =>
            {
                if (CurrentUser == null || CurrentPermission == null) return;
                // Needs both a selected user and a selected permission; the list is rebuilt
                // afterwards.
                CurrentUser.RemovePermission(CurrentPermission.PermissionModel);
                RefreshPermissions();
            });

            Permissions = new ObservableCollection<PermissionViewModel>();
            // A model loaded with security off starts with every user's validation off.
            if (!SecurityEnable)
                DeactivateUsersValidation();

            // Removing a display elsewhere drops its permissions from each user; removing a
            // subregion only blanks the subregion reference.
            Messenger.Default.Register<DisplayRemovedMessage>(this, message => DeleteRemovedDisplay(message.Id));
            Messenger.Default.Register<SubregionRemovedMessage>(this, message => DeleteRemovedSubregion(message.Id));
        }

        #region Properties

        public bool SecurityEnable
            {
            get { return Securitys.SecurityEnable; }
            set
            {
                Securitys.SecurityEnable = value;
                // Turning security off also turns LDAP off. LdapEnable's setter re-activates user
                // validation, and the following call deactivates it again, so each user ends with
                // IsSecurityEnabled false.
                if (!value)
                {
                    LdapEnable = false;
                    DeactivateUsersValidation();
                }
                else
                {
                    ActivateUserValidation();
                }
                OnPropertyChanged("SecurityEnable");
            }
        }

        public bool Https
        {
            get { return Securitys.Https; }
            set
            {
                Securitys.Https = value;
                OnPropertyChanged("Https");
            }
        }

        public bool UserPasswordsEnable
        {
            get { return Securitys.UserPasswordsEnable; }
            set
            {
                Securitys.UserPasswordsEnable = value;
                OnPropertyChanged("UserPasswordsEnable");
            }
        }

        public bool LdapEnable
        {
            get { return Securitys.LdapEnable; }
            set
            {
                Securitys.LdapEnable = value;
                // Turning LDAP on forces user passwords off and stops user validation; turning it
                // off restores validation without changing the password flag.
                if (value)
                {
                    UserPasswordsEnable = false;
                    DeactivateUsersValidation();
                }
                else
                {
                    ActivateUserValidation();
                    Securitys.LdapEnable = false;
                }
                OnPropertyChanged("LdapEnable");
            }
        }

        #endregion

        /// <summary>
        /// Sets IsSecurityEnabled false on each user currently in Users; users added later are not
        /// touched here.
        /// </summary>
        private void DeactivateUsersValidation()
        {
            foreach (var user in Users)
            {
                user.IsSecurityEnabled = false;
            }
        }

        private void ActivateUserValidation()
        {
            foreach (var user in Users)
            {
                user.IsSecurityEnabled = true;
            }
        }

        private void RefreshPermissions()
        {
            Permissions.Clear();
            // With no user selected, the list stays empty.
            if (_currentUser != null)
            {
                var userPermissions = _currentUser.Children.OfType<Permission>().ToArray(); 
                foreach( var userPermission in userPermissions)
                    Permissions.Add(new PermissionViewModel(userPermission, CurrentUser));
            }
        }

        public void DeleteRemovedDisplay(string displayId)
        {
            foreach (var user in Users)
            {
                var permissions = user.Children.OfType<Permission>().AsEnumerable();
                // Materialised with ToList so that removing permissions doesn't change the
                // sequence being filtered.
                var removePermissions = permissions.Where(userPermission => userPermission.DisplayId.Equals(displayId)).ToList();
                foreach (var userPermission in removePermissions)
                {
                    user.RemovePermission(userPermission);
                }
            }
        }

        public void DeleteRemovedSubregion(string subregionId)
        {
            foreach (var user in Users)
            {
                var permissions = user.Permissions;
                // Only the subregion link is cleared; the permission and its DisplayId remain.
                var removeSubregionPermissions = permissions.Where(userPermission => userPermission.SubregionsId.Equals(subregionId));
                foreach (var userPermission in removeSubregionPermissions)
                {
                    userPermission.SubregionsId = string.Empty;
                }
            }

        }
    }
}
