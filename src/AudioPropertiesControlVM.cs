/*
 * Declares no members; its only behaviour is the inherited change notification.
 */
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.AudioPropertiesControlViewModel
{
    public class AudioPropertiesControlVM : ObservableObjectModel
    {
    }
}
