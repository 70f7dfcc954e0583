/*
 * Casts the stored object; a non-Device throws InvalidCastException, and null stays null.
 */
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public static class UtilityFunctions
    {
        public static Device ConvertDevice(object device)
        {
            return (Device)device;
        }
    }
}
