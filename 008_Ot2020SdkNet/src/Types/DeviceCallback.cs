namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    /// Has no members.
    /// </summary>
    internal class DeviceCallback
    {
    }
}
