/*
 * Holds flag values for the Windows SetupAPI device-listing calls, and status codes for HID
 * operations.
 */
namespace AIBarDeviceManager
{
    class HIDEnum
    {
        /// <summary>
        /// These are bit flags and can be combined with bitwise OR.
        /// </summary>
        public enum DIGCF : int
        {
            DIGCF_DEFAULT	        = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
            DIGCF_PRESENT	        = 0x00000002,
            DIGCF_ALLCLASSES	    = 0x00000004,
            DIGCF_PROFILE	        = 0x00000008,
            DIGCF_DEVICEINTERFACE	= 0x00000010,
        }

        /// <summary>
        /// Only SUCCESS is zero; the members after it take the consecutive values 1 to 5.
        /// </summary>
        public enum HID_STATUS : int
        {
            SUCCESS = 0,
            NO_DEVICE,
            NO_FIND,
            OPEND,
            WRITE_FAID,
            READ_FAID,
        }
    }
}
