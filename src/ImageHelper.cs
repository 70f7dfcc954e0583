/*
 * Builds a pack URI from Product_ID, which fills both placeholders: 4012 gives
 * …Synapse3_4012_0.Resources;component/Images/4012_0_0.png.
 */
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public static class ImageHelper
    {
        public static string GetImagePath(Device device)
        {
            return string.Format("pack://application:,,,/Ixtelin.Synapse3_{0}_0.Resources;component/Images/{0}_0_0.png", device.Product_ID);
        }
    }
}
