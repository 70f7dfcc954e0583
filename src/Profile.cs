using System;

namespace Contract.Common
{
    /// <summary>
    /// Equal by ProfileId, since the device service hands out a fresh copy on every call.
    /// </summary>
    public class Profile
    {
        public Guid ProfileId { get; set; }
        public string Name { get; set; }
        public Device Device { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Profile;
            return other != null && other.ProfileId == ProfileId;
        }

        public override int GetHashCode()
        {
            return ProfileId.GetHashCode();
        }
    }
}
