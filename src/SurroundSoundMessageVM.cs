/*
 * Holds no state or members; it only inherits change notification.
 */
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.AudioPropertiesViewModel
{
    public class SurroundSoundMessageVM : ObservableObjectModel
    {
    }
}
