/*
 * Wraps a device Profile with a local display name that starts as the profile's Name. Setting
 * ProfileNameLocal raises a change notice.
 */
using Contract.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class NoraProfileModel : ObservableObjectModel
    {
        private string profileNameLocal;

        public NoraProfileModel(Profile profile)
        {
            DeviceProfile = profile;
            // Only the string is copied, so later edits to ProfileNameLocal leave profile.Name as
            // it was; a nameless Profile gives a null local name.
            profileNameLocal = profile.Name;
        }

        public Profile DeviceProfile { get; private set; }

        public string ProfileNameLocal
        {
            get { return profileNameLocal; }
            set { profileNameLocal = value; OnPropertyChanged<string>("ProfileNameLocal"); }
        }
    }
}
