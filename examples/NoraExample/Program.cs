using System;
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using ViewModel = Ixtelin.Synapse3.NoraViewModel.NoraViewModel;

namespace NoraExample
{
    /// <summary>
    /// Does the host's part: sets the current device, creates the view model and does what the view
    /// would do, on the stand-in device service.
    /// </summary>
    public class Program
    {
        private static readonly Device device = new Device { Handle = 1, Product_ID = 3873 };
        private static readonly ProfileControllerClient service = new ProfileControllerClient();

        public static void Main()
        {
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = device;
            var viewModel = new ViewModel();
            Console.WriteLine("Product image: " + viewModel.ProductImageSourcePath);

            viewModel.SelectedTabIndex = 0;
            Print("Audio tab selected", viewModel);
            viewModel.AddProfileCommand.Execute(null);
            Print("Profile added", viewModel);
            viewModel.DuplicateProfileCommand.Execute(null);
            Print("Profile duplicated", viewModel);
            // Add makes "Profile 1" and Duplicate makes "Profile 1 copy", so the selected copy is
            // the profile renamed to Music.
            viewModel.EditProfileCommand.Execute("Music");
            Print("Profile renamed to Music", viewModel);
            // First throws if no listed profile is named Default; the service creates Default the
            // first time it sees handle 1.
            viewModel.SelectedProfile = viewModel.GetProfileList.First(p => p.ProfileNameLocal == "Default");
            Print("Default picked", viewModel);
            viewModel.DeleteProfileCommand.Execute(null);
            Print("Profile deleted", viewModel);
            viewModel.SelectedTabIndex = 1;
            Print("Lighting tab selected", viewModel);
            viewModel.UnLoadedCommand.Execute(null);
            Print("Page unloaded", viewModel);
        }

        private static void Print(string step, ViewModel viewModel)
        {
            Console.WriteLine(step + ":");
            foreach (var profile in viewModel.GetProfileList)
            {
                Console.WriteLine((profile == viewModel.SelectedProfile ? "  * " : "    ") + profile.ProfileNameLocal);
            }
            // Prints an empty name once nothing is active, because the service then returns a
            // Profile whose Name is null.
            Console.WriteLine("  active on the device: " + service.GetActiveProfileByDeviceHandle(device.Handle).Name);
        }
    }
}
