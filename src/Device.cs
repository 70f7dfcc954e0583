/*
 * Handle keys the service's profile stores; Product_ID picks the image path.
 */
namespace Contract.Common
{
    public class Device
    {
        public int Handle { get; set; }
        public int Product_ID { get; set; }
    }
}
