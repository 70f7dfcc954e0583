using System;
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Xunit;
using ViewModel = Ixtelin.Synapse3.NoraViewModel.NoraViewModel;

namespace NoraViewModelTests
{
    /// <summary>
    /// ApplicationSetting and the stand-in service are shared by the process, so each test has its own
    /// device Handle, and all tests stay in this one class, which xunit runs in sequence.
    /// </summary>
    public class NoraViewModelTest
    {
        /// <summary>
        /// Every instance reads the same static per-handle stores, so this one sees whatever the
        /// view model changes on the device.
        /// </summary>
        private readonly ProfileControllerClient service = new ProfileControllerClient();

        [Fact]
        public void OpeningThePageShowsTheCurrentDevicesImage()
        {
            // Only Product_ID reaches the path; 4012 fills both placeholders of ImageHelper's
            // format.
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = new Device { Handle = 1, Product_ID = 4012 };

            var viewModel = new ViewModel();

            Assert.Equal("pack://application:,,,/Ixtelin.Synapse3_4012_0.Resources;component/Images/4012_0_0.png", viewModel.ProductImageSourcePath);
        }

        [Fact]
        public void FirstAudioTabListsSortedProfilesAndSelectsTheActiveOneWithoutSendingIt()
        {
            var device = new Device { Handle = 2, Product_ID = 3873 };
            // Set makes Music active before the page opens. Gaming is added afterwards and not
            // made active, so the selection has to follow the active profile rather than the
            // list's first entry.
            service.Set(AddOnDevice(device, "Music"));
            AddOnDevice(device, "Gaming");

            var viewModel = Open(device, 0);

            // The service stores Default, Music, Gaming in that order; the view model is expected
            // to list them sorted by name.
            Assert.Equal(new[] { "Default", "Gaming", "Music" }, ListedNames(viewModel));
            Assert.Equal("Music", viewModel.SelectedProfile.ProfileNameLocal);
            Assert.Equal("Music", ApplicationSetting._instance.ActiveProfile.Name);
            Assert.Equal("Music", ActiveName(device));
            Assert.Equal("Music", viewModel.VolumeDataContext.Profile.Name);
            Assert.NotNull(viewModel.AudioPropertiesDataContext);
            Assert.NotNull(viewModel.SurroundSoundMessageDataContext);
        }

        [Fact]
        public void LightingTabLoadsOnlyTheLightingControls()
        {
            // Handle 3 is new to the service, so the service creates only Default for it.
            var viewModel = Open(new Device { Handle = 3, Product_ID = 3873 }, 1);

            Assert.NotNull(viewModel.BrightnessDataContext);
            Assert.NotNull(viewModel.LightingDataContext);
            // The volume control is expected only on the audio tab.
            Assert.Null(viewModel.VolumeDataContext);
            Assert.Equal(new[] { "Default" }, ListedNames(viewModel));
        }

        [Fact]
        public void PickingAProfileMakesItActiveButNotANamelessOne()
        {
            var device = new Device { Handle = 4, Product_ID = 3873 };
            var viewModel = Open(device, 0, "Music");

            viewModel.SelectedProfile = viewModel.GetProfileList.Single(p => p.ProfileNameLocal == "Music");
            // A Profile with no name matches no stored profile, so the asserts expect the active
            // profile to stay Music.
            viewModel.SelectedProfile = new Ixtelin.Synapse3.Model.NoraProfileModel(new Profile());

            Assert.Equal("Music", ActiveName(device));
            Assert.Equal("Music", ApplicationSetting._instance.ActiveProfile.Name);
            Assert.Equal("Music", viewModel.VolumeDataContext.Profile.Name);
        }

        [Fact]
        public void AddListsTheNewProfileInOrderAndMakesItActive()
        {
            var device = new Device { Handle = 5, Product_ID = 3873 };
            var viewModel = Open(device, 0, "Work");

            // Add calls UniqueName with "Profile" and 1; no profile has that name, so the new one
            // is "Profile 1" and it sorts between Default and Work.
            viewModel.AddProfileCommand.Execute(null);

            Assert.Equal(new[] { "Default", "Profile 1", "Work" }, ListedNames(viewModel));
            Assert.Equal("Profile 1", viewModel.SelectedProfile.ProfileNameLocal);
            Assert.Equal("Profile 1", ActiveName(device));
        }

        [Fact]
        public void DeleteSelectsTheNewActiveProfileAndKeepsTheLastEntryListed()
        {
            var device = new Device { Handle = 6, Product_ID = 3873 };
            var viewModel = Open(device, 0, "Music");
            viewModel.SelectedProfile = viewModel.GetProfileList.Single(p => p.ProfileNameLocal == "Music");

            // Picking Music made it active, so the service's Delete falls back to the first
            // remaining profile, Default.
            viewModel.DeleteProfileCommand.Execute(null);

            Assert.Equal(new[] { "Default" }, ListedNames(viewModel));
            Assert.Equal("Default", viewModel.SelectedProfile.ProfileNameLocal);
            Assert.Equal("Default", ActiveName(device));
            Assert.Equal(new[] { "Default" }, service.GetProfilesByDeviceHandle(device.Handle).Select(p => p.Name));

            // The device reports no named active profile once its last profile is gone.
            viewModel.DeleteProfileCommand.Execute(null);

            Assert.Empty(service.GetProfilesByDeviceHandle(device.Handle));
            // The view model is expected to keep its last entry listed even though the device now
            // has no profiles.
            Assert.Equal(new[] { "Default" }, ListedNames(viewModel));
        }

        [Fact]
        public void DuplicateListsTheCopyAndMakesItActive()
        {
            var device = new Device { Handle = 7, Product_ID = 3873 };
            var viewModel = Open(device, 0);

            // Duplicate asks UniqueName for "Default copy" with number 0, meaning the bare name;
            // had it been taken, Math.Max(0 + 1, 2) would give "Default copy 2".
            viewModel.DuplicateProfileCommand.Execute(null);

            Assert.Equal(new[] { "Default", "Default copy" }, ListedNames(viewModel));
            Assert.Equal(new[] { "Default", "Default copy" }, service.GetProfilesByDeviceHandle(device.Handle).Select(p => p.Name));
            Assert.Equal("Default copy", viewModel.SelectedProfile.ProfileNameLocal);
            Assert.Equal("Default copy", ActiveName(device));
        }

        [Fact]
        public void RenameStoresTheTrimmedNameAndResortsTheList()
        {
            var device = new Device { Handle = 8, Product_ID = 3873 };
            var viewModel = Open(device, 0, "Music");

            // The selected profile is Default, the device's active one, so Default becomes "Zen"
            // after trimming and now sorts after Music.
            viewModel.EditProfileCommand.Execute("  Zen ");

            Assert.Equal(new[] { "Music", "Zen" }, ListedNames(viewModel));
            Assert.Equal("Zen", viewModel.SelectedProfile.ProfileNameLocal);
            Assert.Equal("Zen", ActiveName(device));
        }

        [Fact]
        public void RenameRefusesBlankTakenAndEscapedNames()
        {
            var device = new Device { Handle = 9, Product_ID = 3873 };
            var viewModel = Open(device, 0, "Music");

            // A blank name and the taken name Music are both expected to be refused.
            viewModel.EditProfileCommand.Execute("   ");
            viewModel.EditProfileCommand.Execute("Music");
            // With IsEscapeKey set the edit is dropped, and the flag is expected to be back at
            // false afterwards.
            viewModel.IsEscapeKey = true;
            viewModel.EditProfileCommand.Execute("Zen");

            Assert.False(viewModel.IsEscapeKey);
            Assert.Equal(new[] { "Default", "Music" }, service.GetProfilesByDeviceHandle(device.Handle).Select(p => p.Name));
        }

        [Fact]
        public void DeleteDuplicateAndRenameDoNothingWhenTheActiveProfileIsNotListed()
        {
            var device = new Device { Handle = 12, Product_ID = 3873 };
            // The first call creates Default, which Delete then removes, leaving handle 12 with no
            // active profile; Music, added later by Open, is not made active.
            service.Delete(service.GetActiveProfileByDeviceHandle(device.Handle));
            var viewModel = Open(device, 0, "Music");

            viewModel.DeleteProfileCommand.Execute(null);
            viewModel.DuplicateProfileCommand.Execute(null);
            viewModel.EditProfileCommand.Execute("Zen");

            // The active profile is not in the list, so nothing is selected and all three commands
            // are expected to leave the store alone.
            Assert.Null(viewModel.SelectedProfile);
            Assert.Equal(new[] { "Music" }, service.GetProfilesByDeviceHandle(device.Handle).Select(p => p.Name));
        }

        [Fact]
        public void ReloadListsNewDeviceProfilesOnceExceptInBasicMode()
        {
            var device = new Device { Handle = 10, Product_ID = 3873 };
            var viewModel = Open(device, 0);
            // Music is added straight to the service after the page opened, so only ReloadProfiles
            // can list it.
            AddOnDevice(device, "Music");

            viewModel.ReloadProfiles();

            Assert.Equal(new[] { "Default", "Music" }, ListedNames(viewModel));

            // In basic mode the reload is expected to leave the list as it was, so Work stays
            // unlisted.
            ApplicationSetting._instance.IsBasicMode = true;
            AddOnDevice(device, "Work");
            viewModel.ReloadProfiles();

            Assert.Equal(new[] { "Default", "Music" }, ListedNames(viewModel));
        }

        [Fact]
        public void UnloadReleasesTheControlsAndTheService()
        {
            var viewModel = Open(new Device { Handle = 11, Product_ID = 3873 }, 0);

            viewModel.UnLoadedCommand.Execute(null);

            Assert.Null(viewModel.VolumeDataContext);
            // Unloading is expected to release the service, after which the add command throws.
            Assert.Throws<NullReferenceException>(() => viewModel.AddProfileCommand.Execute(null));
        }

        /// <summary>
        /// IsBasicMode is reset because the shared ApplicationSetting keeps it from earlier tests;
        /// profiles are seeded before the view model is created so that its first listing includes
        /// them.
        /// </summary>
        private ViewModel Open(Device device, int tabIndex, params string[] profileNames)
        {
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = device;
            ApplicationSetting._instance.IsBasicMode = false;
            foreach (var name in profileNames)
            {
                AddOnDevice(device, name);
            }
            var viewModel = new ViewModel();
            viewModel.SelectedTabIndex = tabIndex;
            return viewModel;
        }

        /// <summary>
        /// Add names the profile "Profile n"; the name is then changed on the returned copy and
        /// written back through Rename, which finds the stored profile by ProfileId. The new
        /// profile is not made active.
        /// </summary>
        private Profile AddOnDevice(Device device, string name)
        {
            var profile = service.Add(device);
            profile.Name = name;
            service.Rename(profile);
            return profile;
        }

        /// <summary>
        /// Reads from the service rather than the view model; when nothing is active, the name
        /// comes back null.
        /// </summary>
        private string ActiveName(Device device)
        {
            return service.GetActiveProfileByDeviceHandle(device.Handle).Name;
        }

        private static string[] ListedNames(ViewModel viewModel)
        {
            return viewModel.GetProfileList.Select(p => p.ProfileNameLocal).ToArray();
        }
    }
}
