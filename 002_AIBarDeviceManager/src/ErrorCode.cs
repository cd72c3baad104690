/*
 * Holds the Win32 error number for an enumeration that has no more items.
 */
namespace AIBarDeviceManager
{
    class ErrorCode
    {
        public const int ERROR_NO_MORE_ITEMS = 259;
    }
}
