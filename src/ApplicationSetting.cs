/*
 * Holds process-wide settings in one lazily created instance: the first
 * GetApplicationSettingInstance call makes it and later calls return that same object.
 */
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public class ApplicationSetting
    {
        /// <summary>
        /// Public, so tests read the instance directly; it lives for the whole process, so its
        /// values carry over between callers.
        /// </summary>
        public static ApplicationSetting _instance;

        /// <summary>
        /// The device the page shows, set by the host.
        /// </summary>
        public object CurrentDevice { get; set; }
        public Profile ActiveProfile { get; set; }
        public bool IsBasicMode { get; set; }

        public static ApplicationSetting GetApplicationSettingInstance()
        {
            if (_instance == null)
            {
                _instance = new ApplicationSetting();
            }
            return _instance;
        }
    }
}
