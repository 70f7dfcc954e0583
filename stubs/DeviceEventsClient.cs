// Stand-in for the desktop device service's event source: that service is a host these machines lack.
// The device raises these events; nothing in this project does.
using System;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public class DeviceEventsClient
    {
        private static readonly DeviceEventsClient instance = new DeviceEventsClient();

#pragma warning disable 67
        public event Action<Device, Guid> OnProfileChanged;
        public event Action<Device, bool> OnEventResetOnboardMemChanged;
#pragma warning restore 67

        public static DeviceEventsClient getInstance()
        {
            return instance;
        }
    }
}
