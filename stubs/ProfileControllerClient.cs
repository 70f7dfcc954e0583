// Stand-in for the desktop device service that keeps a device's profiles: that service is a host these
// machines lack. It keeps the profiles in memory per device Handle, shared by every instance as one
// service is, and hands out copies as a service in another process does.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public class ProfileControllerClient : IDisposable
    {
        private static readonly Dictionary<int, List<Profile>> profilesByHandle = new Dictionary<int, List<Profile>>();
        private static readonly Dictionary<int, Guid> activeProfileIdByHandle = new Dictionary<int, Guid>();

        public List<Profile> GetProfilesByDeviceHandle(int handle)
        {
            return GetStoredProfiles(handle).Select(Copy).ToList();
        }

        /// <summary>
        /// A Profile with no name when no profile is active.
        /// </summary>
        public Profile GetActiveProfileByDeviceHandle(int handle)
        {
            var active = GetStoredProfiles(handle).FirstOrDefault(p => p.ProfileId == activeProfileIdByHandle[handle]);
            return active == null ? new Profile() : Copy(active);
        }

        public bool Set(Profile profile)
        {
            var stored = FindStored(profile);
            if (stored == null)
            {
                return false;
            }
            activeProfileIdByHandle[stored.Device.Handle] = stored.ProfileId;
            return true;
        }

        public Profile Add(Device device)
        {
            var profiles = GetStoredProfiles(device.Handle);
            return Copy(Store(profiles, device, UniqueName(profiles, "Profile", 1)));
        }

        /// <summary>
        /// When the deleted profile was the active one, the first remaining profile becomes active.
        /// </summary>
        public bool Delete(Profile profile)
        {
            var stored = FindStored(profile);
            if (stored == null)
            {
                return false;
            }
            var profiles = profilesByHandle[stored.Device.Handle];
            profiles.Remove(stored);
            if (activeProfileIdByHandle[stored.Device.Handle] == stored.ProfileId)
            {
                activeProfileIdByHandle[stored.Device.Handle] = profiles.Count == 0 ? Guid.Empty : profiles[0].ProfileId;
            }
            return true;
        }

        public Profile Duplicate(Profile profile)
        {
            var stored = FindStored(profile);
            if (stored == null)
            {
                return null;
            }
            var profiles = profilesByHandle[stored.Device.Handle];
            return Copy(Store(profiles, stored.Device, UniqueName(profiles, stored.Name + " copy", 0)));
        }

        public bool Rename(Profile profile)
        {
            var stored = FindStored(profile);
            if (stored == null)
            {
                return false;
            }
            stored.Name = profile.Name;
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A device the service has not seen yet starts with one profile, "Default", active.
        /// </summary>
        private static List<Profile> GetStoredProfiles(int handle)
        {
            if (!profilesByHandle.ContainsKey(handle))
            {
                profilesByHandle[handle] = new List<Profile>();
                activeProfileIdByHandle[handle] = Store(profilesByHandle[handle], new Device { Handle = handle }, "Default").ProfileId;
            }
            return profilesByHandle[handle];
        }

        private static Profile FindStored(Profile profile)
        {
            return profilesByHandle.Values.SelectMany(profiles => profiles).FirstOrDefault(p => p.Equals(profile));
        }

        private static Profile Store(List<Profile> profiles, Device device, string name)
        {
            var profile = new Profile { ProfileId = Guid.NewGuid(), Name = name, Device = device };
            profiles.Add(profile);
            return profile;
        }

        /// <summary>
        /// The name with the first free number from the given one on; 0 stands for the name alone.
        /// </summary>
        private static string UniqueName(List<Profile> profiles, string name, int number)
        {
            var candidate = number == 0 ? name : name + " " + number;
            return profiles.Any(p => p.Name == candidate) ? UniqueName(profiles, name, Math.Max(number + 1, 2)) : candidate;
        }

        private static Profile Copy(Profile profile)
        {
            return new Profile { ProfileId = profile.ProfileId, Name = profile.Name, Device = profile.Device };
        }
    }
}
