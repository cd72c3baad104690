/*
 * Callback signature for reporting progress as value out of total.
 */
namespace Galdetix.Helpers
{
    public delegate void ProgressHandler(uint value, uint total);
}
