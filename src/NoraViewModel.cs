/*
 * Keeps a list of profiles for the current device, sorted by local name, and shows the audio or
 * lighting controls for the chosen tab. The constructor sets isLoading and subscribes to the
 * device event singleton. The first time a tab is picked, the profiles load and the tab's child
 * view models are created, and then isLoading is cleared. After that, choosing a profile sends it
 * to the device through Set and reloads the tab's controls. The add, delete, duplicate and rename
 * commands each call the profile controller client and then rebuild the collection in sorted
 * order. The unload command removes the event handlers and releases the client and the volume view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixtelin.Synapse3.Common;
using System.Windows.Input;
using Contract.Common;
using System.Windows;
using Ixtelin.Synapse3.ViewModelCommon;
using System.Windows.Controls;
using Ixtelin.Synapse3.VolumeControlViewModel;
using Ixtelin.Synapse3.AudioPropertiesControlViewModel;
using Ixtelin.Synapse3.AudioPropertiesViewModel;
using Ixtelin.Synapse3.Model;

namespace Ixtelin.Synapse3.NoraViewModel
{
    public class NoraViewModel : ObservableObjectModel
    {
        #region Private Members

        /// <summary>
        /// Set to true by the constructor and cleared at the end of the first TabSelectionChanged
        /// that gets past its -1 check. While it is true, the SelectedProfile setter skips
        /// SelectedProfileChanged. Because of this, the constructor's placeholder profile and the
        /// first selection made by LoadProfiles are never sent to the device through Set.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// -1 means no tab is chosen. TabSelectionChanged returns at once for this value, so
        /// nothing loads until the view picks a real tab.
        /// </summary>
        private int selectedTabIndex = -1;
        private VolumeControlVM volumeDataContext;
        private AudioPropertiesControlVM audioPropertiesDataContext;
        private SurroundSoundMessageVM surroundSoundMessageDataContext;
        private BrightnessModel brightnessDataContext;
        private LightingModel lightingDataContext;
        private NoraModel model;
        private NoraProfileModel selectedProfile;
        /// <summary>
        /// Most operations replace this collection with a new sorted one instead of reordering it
        /// in place. Bindings follow the change through the GetProfileList property notification.
        /// </summary>
        private ObservableCollection<NoraProfileModel> getProfileList = new ObservableCollection<NoraProfileModel>();
        /// <summary>
        /// Only a starting value. The constructor replaces it through InitializeImages with the
        /// path that ImageHelper gives for the current device.
        /// </summary>
        private string productImageSourcePath = "pack://application:,,,/Ixtelin.Synapse3_3873_0.Resources;component/Images/3873_0_0.png";

        private ProfileControllerClient profileControllerClient;
        private DeviceEventsClient deviceEventsClient;

        #endregion

        #region Public Members

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                // The equality check means that choosing the tab that is already selected raises
                // no notification and does not reload any controls.
                if (selectedTabIndex != value)
                {
                    selectedTabIndex = value;
                    OnPropertyChanged<int>("SelectedTabIndex");
                    TabSelectionChanged();
                }
            }
        }

        public VolumeControlVM VolumeDataContext
        {
            get { return volumeDataContext; }
            set { volumeDataContext = value; OnPropertyChanged<VolumeControlVM>("VolumeDataContext"); }
        }

        public AudioPropertiesControlVM AudioPropertiesDataContext
        {
            get { return audioPropertiesDataContext; }
            set { audioPropertiesDataContext = value; OnPropertyChanged<AudioPropertiesControlVM>("AudioPropertiesDataContext"); }
        }

        public SurroundSoundMessageVM SurroundSoundMessageDataContext
        {
            get { return surroundSoundMessageDataContext; }
            set { surroundSoundMessageDataContext = value; OnPropertyChanged<SurroundSoundMessageVM>("SurroundSoundMessageDataContext"); }
        }

        public BrightnessModel BrightnessDataContext
        {
            get
            {
                // The getter creates an instance whenever the field is null, so it never returns
                // null, even after the setter has been given null.
                if (brightnessDataContext == null)
                {
                    brightnessDataContext = new BrightnessModel();
                }
                return brightnessDataContext;
            }
            set { brightnessDataContext = value; OnPropertyChanged<BrightnessModel>("BrightnessDataContext"); }
        }

        public LightingModel LightingDataContext
        {
            get
            {
                if (lightingDataContext == null)
                {
                    lightingDataContext = new LightingModel();
                }
                return lightingDataContext;
            }
            set { lightingDataContext = value; OnPropertyChanged<LightingModel>("LightingDataContext"); }
        }

        public NoraModel Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
                OnPropertyChanged<NoraModel>("Model");
            }
        }

        public NoraProfileModel SelectedProfile
        {
            get { return selectedProfile; }
            // The setter notifies even when the value is the same. Outside loading, each
            // assignment also runs SelectedProfileChanged, which can send the profile to the
            // device.
            set
            {
                selectedProfile = value;
                OnPropertyChanged<NoraProfileModel>("SelectedProfile");
                if (!isLoading)
                {
                    SelectedProfileChanged();
                }
            }
        }

        public ObservableCollection<NoraProfileModel> GetProfileList
        {
            get { return getProfileList; }
            set
            {
                getProfileList = value;
                OnPropertyChanged<ObservableCollection<NoraProfileModel>>("GetProfileList");
            }
        }

        /// <summary>
        /// The view sets this before it runs EditProfileCommand. RenameProfile reads it to cancel
        /// the edit and then clears it.
        /// </summary>
        public bool IsEscapeKey { get; set; }

        public string ProductImageSourcePath
        {
            get
            {
                return productImageSourcePath;
            }
            set
            {
                productImageSourcePath = value;
                OnPropertyChanged("ProductImageSourcePath");
            }
        }

        #endregion

        #region Public Commands

        public ICommand AddProfileCommand { get; set; }
        public ICommand DeleteProfileCommand { get; set; }
        public ICommand DuplicateProfileCommand { get; set; }
        public ICommand EditProfileCommand { get; set; }
        public ICommand UnLoadedCommand { get; set; }

        #endregion

        #region Constructor

        public NoraViewModel()
        {
            // This must come before any assignment to SelectedProfile, so that the placeholder on
            // the last constructor line does not reach the device.
            isLoading = true;
            Initialize();
            InitializeCommands();
            InitializeImages();
            // The placeholder wraps an empty Profile so that bindings have an object before the
            // real list loads. LoadProfiles replaces it, with null if no listed profile matches
            // the active one.
            SelectedProfile = new NoraProfileModel(new Profile());
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {
            GetProfileList = new ObservableCollection<NoraProfileModel>();

            profileControllerClient = new ProfileControllerClient();

            deviceEventsClient = DeviceEventsClient.getInstance();
            // The handlers are attached to a shared singleton. Unloaded removes them again, and
            // until then the singleton keeps this view model reachable and keeps calling it.
            deviceEventsClient.OnProfileChanged += DeviceEventsClient_OnProfileChanged;
            deviceEventsClient.OnEventResetOnboardMemChanged += DeviceEventsClient_OnEventResetOnboardMemChanged;
        }

        private void InitializeCommands()
        {
            AddProfileCommand = new RelayCommand(AddProfile);
            DeleteProfileCommand = new RelayCommand(DeleteProfile);
            DuplicateProfileCommand = new RelayCommand(DuplicateProfile);
            EditProfileCommand = new RelayCommand(RenameProfile);
            UnLoadedCommand = new RelayCommand(Unloaded);
        }

        private void InitializeImages()
        {
            ProductImageSourcePath = ImageHelper.GetImagePath((Device)ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
        }

        public void LanguageChanged()
        {
        }

        /// <summary>
        /// This method is responsible for handling tab selection changed
        /// </summary>
        private void TabSelectionChanged()
        {
            if (SelectedTabIndex == -1)
            {
                return;
            }

            // The profiles load on the first real tab selection, or on any later one while the
            // list is still empty.
            if (GetProfileList.Count == 0)
            {
                LoadProfiles();
            }

            if (SelectedProfile != null)
            {
                ApplicationSetting._instance.ActiveProfile = SelectedProfile.DeviceProfile;
            }

            LoadControlsForSelectedTab();
            // isLoading is cleared only after the first load, so selections made from now on go
            // through SelectedProfileChanged to the device.
            isLoading = false;

        }

        private void LoadControlsForSelectedTab()
        {
            // Index 0 is the audio tab and index 1 is the lighting tab. Any other index leaves the
            // controls as they are.
            switch (SelectedTabIndex)
            {
                case 0:
                    LoadAudioControls();
                    break;

                case 1:
                    LoadLightingControls();
                    break;
            }
        }

        /// <summary>
        /// This method is responsible for loading controls in Audio Tab
        /// </summary>
        private void LoadAudioControls()
        {
            // The volume view model is created on first use. After that it is refreshed through
            // OnLoad, so that a profile change or a return to the tab shows current values.
            if (VolumeDataContext == null)
            {
                VolumeDataContext = new VolumeControlVM();
            }
            else
            {
                VolumeDataContext.OnLoad();
            }

            if (AudioPropertiesDataContext == null)
            {
                AudioPropertiesDataContext = new AudioPropertiesControlVM();
            }

            if (SurroundSoundMessageDataContext == null)
            {
                SurroundSoundMessageDataContext = new SurroundSoundMessageVM();
            }
        }

        /// <summary>
        /// This method is responsible for loading controls in Lighting Tab
        /// </summary>
        private void LoadLightingControls()
        {
            if (BrightnessDataContext == null)
            {
                BrightnessDataContext = new BrightnessModel();
            }

            if (LightingDataContext == null)
            {
                LightingDataContext = new LightingModel();
            }
        }

        private void LoadProfiles()
        {
            var device = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;

            // CurrentDevice is cast to Device here to reach its handle. AddProfile and
            // DeleteProfile get the device through UtilityFunctions.ConvertDevice instead.
            var oProfileListFromSDK = profileControllerClient.GetProfilesByDeviceHandle(((Device)device).Handle);
            var activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(((Device)device).Handle);

            foreach (var profile in oProfileListFromSDK)
            {
                GetProfileList.Add(new NoraProfileModel(profile));
            }
            // The new wrappers are sorted by ProfileNameLocal into a new collection. For example,
            // "Music" added before "Game" ends up listed as Game, then Music.
            GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(t => t.ProfileNameLocal));
            // The selection is matched by ProfileId against the profile the device reports as
            // active. When nothing matches, SelectedProfile becomes null and ActiveProfile is left
            // unchanged.
            SelectedProfile = GetProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == activeProfile.ProfileId);
            if (SelectedProfile != null)
            {
                ApplicationSetting._instance.ActiveProfile = SelectedProfile.DeviceProfile;
            }
        }

        public void ReloadProfiles()
        {
            // In basic mode nothing is reloaded, and the list and the selection stay as they are.
            if (!ApplicationSetting.GetApplicationSettingInstance().IsBasicMode)
            {
                var device = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice;

                var oProfileListFromSDK = profileControllerClient.GetProfilesByDeviceHandle(((Device)device).Handle);
                Profile activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(((Device)device).Handle);

                // Except compares Profile objects by their own equality, and only profiles not
                // already wrapped are added. Listed profiles that the device no longer reports are
                // not removed here.
                foreach (var profile in oProfileListFromSDK.Except(GetProfileList.Select(x => x.DeviceProfile)).ToList())
                {
                    GetProfileList.Add(new NoraProfileModel(profile));
                }

                GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(t => t.ProfileNameLocal));
                // Once isLoading is false, this assignment runs SelectedProfileChanged, which
                // sends the active profile back to the device through Set.
                SelectedProfile = GetProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == activeProfile.ProfileId);
                if (SelectedProfile != null)
                {
                    ApplicationSetting._instance.ActiveProfile = SelectedProfile.DeviceProfile;
                }
            }
        }
        public void SelectedProfileChanged()
        {
            if (SelectedProfile == null)
                return;

            // A profile with an empty name, such as the constructor's placeholder, is neither made
            // active nor sent to the device.
            if (SelectedProfile != null && SelectedProfile.DeviceProfile != null && string.IsNullOrEmpty(SelectedProfile.DeviceProfile.Name))
            {
                return;
            }

            // ActiveProfile is updated before Set and before the controls reload, so the child
            // view models read the new profile when LoadControlsForSelectedTab refreshes them.
            ApplicationSetting._instance.ActiveProfile = SelectedProfile.DeviceProfile;
            profileControllerClient.Set(SelectedProfile.DeviceProfile);
            LoadControlsForSelectedTab();
        }

        #endregion

        private void AddProfile(object obj)
        {
            var device = UtilityFunctions.ConvertDevice(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
            // The device creates the profile. An empty name in the result is taken as failure, and
            // the list and the selection stay unchanged.
            Profile newProfile = profileControllerClient.Add(device);
            if (string.IsNullOrEmpty(newProfile.Name))
            {
                return;
            }

            var newProfileModel = new NoraProfileModel(newProfile);
            GetProfileList.Add(newProfileModel);
            GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(t => t.ProfileNameLocal));
            // The same wrapper object is kept across the re-sort, so selecting it still works.
            // Outside loading, the setter also sends the new profile to the device.
            SelectedProfile = newProfileModel;
        }

        private void DeleteProfile(object obj)
        {
            // The selection is saved first because the next steps replace SelectedProfile before
            // the old wrapper is removed.
            var profileToBeDeleted = SelectedProfile;
            if (profileToBeDeleted == null)
            {
                return;
            }
            bool success = profileControllerClient.Delete(profileToBeDeleted.DeviceProfile);
            if (!success)
            {
                return;
            }
            var device = UtilityFunctions.ConvertDevice(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
            // After a delete, the device decides which profile is now active, and the list selects
            // that profile by ProfileId. If the reply has an empty name, the method returns here
            // without changing the selection or removing the entry from the list.
            var activeProfile = profileControllerClient.GetActiveProfileByDeviceHandle(device.Handle);
            if (string.IsNullOrEmpty(activeProfile.Name))
            {
                return;
            }
            SelectedProfile = GetProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == activeProfile.ProfileId);
            GetProfileList.Remove(profileToBeDeleted);
            GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(t => t.ProfileNameLocal));
        }

        private void DuplicateProfile(object obj)
        {
            var profileToBeDuplicated = SelectedProfile?.DeviceProfile;
            if (profileToBeDuplicated == null)
            {
                return;
            }
            var duplicateProfile = profileControllerClient.Duplicate(profileToBeDuplicated);
            if (duplicateProfile == null)
                return;
            // The copy is set on the device before it is listed. If Set fails, the copy is not
            // added to the list or selected.
            bool success = profileControllerClient.Set(duplicateProfile);
            if (!success)
            {
                return;
            }

            var duplicateProfileModel = new NoraProfileModel(duplicateProfile);
            GetProfileList.Add(duplicateProfileModel);
            GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(t => t.ProfileNameLocal));
            // Outside loading, this assignment runs SelectedProfileChanged, so Set is called for
            // the copy a second time.
            SelectedProfile = duplicateProfileModel;
        }

        private void RenameProfile(object obj)
        {
            // The command parameter is the text entered in the view, and surrounding spaces are
            // removed before any check. For example, "  Game " becomes "Game".
            string newName = (obj as string).Trim();
            // Escape cancels the edit, a name already in use is rejected with an exact,
            // case-sensitive match, and nothing is renamed without a selected profile. IsEscapeKey
            // is cleared on every exit so the next edit starts fresh.
            if (String.IsNullOrEmpty(newName) || IsEscapeKey || SelectedProfile == null || GetProfileList.FirstOrDefault(p => p.DeviceProfile.Name.Equals(newName)) != null)
            {
                IsEscapeKey = false;
                return;
            }

            var profileToBeRenamed = SelectedProfile;
            // Both names are changed before the device call, and put back when Rename fails, so
            // the list keeps the name the device has.
            var oldName = profileToBeRenamed.DeviceProfile.Name;
            profileToBeRenamed.DeviceProfile.Name = newName;
            profileToBeRenamed.ProfileNameLocal = newName;
            bool success = profileControllerClient.Rename(profileToBeRenamed.DeviceProfile);
            if (!success)
            {
                profileToBeRenamed.DeviceProfile.Name = oldName;
                profileToBeRenamed.ProfileNameLocal = oldName;
                return;
            }
            // The list is re-sorted under the new name, and the renamed profile is selected again
            // by ProfileId. Outside loading, this selection is also sent to the device through
            // Set.
            GetProfileList = new ObservableCollection<NoraProfileModel>(GetProfileList.OrderBy(o => o.ProfileNameLocal));
            SelectedProfile = GetProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == profileToBeRenamed.DeviceProfile.ProfileId);
            IsEscapeKey = false;
        }

        #region Event Handler

        private void DeviceEventsClient_OnProfileChanged(Device device, Guid guid)
        {
            // Device events can arrive off the UI thread, so the work is run on the dispatcher,
            // where the bound collection and properties may be touched.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Only a change to a listed profile of the current device is shown. The device has
                // made it active already, so it is selected without being sent back through Set.
                var changedProfile = GetProfileList.FirstOrDefault(t => t.DeviceProfile.ProfileId == guid);
                if (device.Handle != ((Device)ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).Handle || changedProfile == null)
                {
                    return;
                }
                selectedProfile = changedProfile;
                OnPropertyChanged<NoraProfileModel>("SelectedProfile");
                ApplicationSetting._instance.ActiveProfile = selectedProfile.DeviceProfile;
                LoadControlsForSelectedTab();
            });
        }

        private void DeviceEventsClient_OnEventResetOnboardMemChanged(Device device, bool success)
        {
            // This handler matches on Product_ID, while the profile-change handler matches on
            // Handle. The reload runs on the dispatcher because it replaces the bound collection.
            if (device.Product_ID == ((Device)ApplicationSetting.GetApplicationSettingInstance().CurrentDevice).Product_ID)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ReloadProfiles();
                });
            }
        }

        #endregion

        #region UnLoaded Event

        private void Unloaded(object obj)
        {
            // The handlers are removed first so that no device event reaches this instance while
            // its client is being released.
            deviceEventsClient.OnProfileChanged -= DeviceEventsClient_OnProfileChanged;
            deviceEventsClient.OnEventResetOnboardMemChanged -= DeviceEventsClient_OnEventResetOnboardMemChanged;

            // After this the client field is null, so the profile commands and the reload path
            // cannot reach the device again without a new instance.
            profileControllerClient?.Dispose();
            profileControllerClient = null;
            // The volume view model is told to unload before it is dropped. The next audio-tab
            // load creates a fresh one, because the field is null.
            VolumeDataContext?.Unload();
            VolumeDataContext = null;

        }
        #endregion
    }
}
