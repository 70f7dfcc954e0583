using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.VolumeControlViewModel
{
    /// <summary>
    /// Shows the profile that ApplicationSetting holds as active when it is created and on every OnLoad.
    /// </summary>
    public class VolumeControlVM : ObservableObjectModel
    {
        private Profile profile;

        public VolumeControlVM()
        {
            OnLoad();
        }

        public Profile Profile
        {
            get { return profile; }
            set { profile = value; OnPropertyChanged<Profile>("Profile"); }
        }

        public void OnLoad()
        {
            Profile = ApplicationSetting.GetApplicationSettingInstance().ActiveProfile;
        }

        public void Unload()
        {
            Profile = null;
        }
    }
}
