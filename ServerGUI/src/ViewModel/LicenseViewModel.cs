/*
 * Shows the license text and trial status of the model. Every member casts that model to RoomList,
 * so it must be one.
 */
using System.Windows;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.RoomList;

namespace ServerGUI.ViewModel
{
    public class LicenseViewModel : ViewModelBase
    {

        public string License
        {
            get { return ((RoomList)Model).License; }
            set
            {
                ((RoomList)Model).License = value;
                // Bindings on both trial properties re-read them after each license change.
                OnPropertyChanged("TrialInfo");
                OnPropertyChanged("TrialInfoVisibility");
            }
        }

        public string TrialInfo
        {
            get
            {
                // A value of -1 reads as expired, and 0 or more is shown plus one (0 reads as 1
                // day). Anything below -1 gives empty text.
                if (((RoomList)Model).TrialDaysLeft == -1)
                    return "Trial period has expired";
                else if (((RoomList)Model).TrialDaysLeft >= 0)
                    return "Remaining trial period (days) : " + (((RoomList)Model).TrialDaysLeft + 1);
                else
                    return string.Empty;
            }
        }

        public Visibility TrialInfoVisibility
        {
            get
            {
                // Visible only when LicenseDays is positive and TrialDaysLeft is -1 or more.
                if (((RoomList)Model).LicenseDays > 0 && ((RoomList)Model).TrialDaysLeft >= -1)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public LicenseViewModel(ModelBase model) : base(model)
        {
        }
    }
}
