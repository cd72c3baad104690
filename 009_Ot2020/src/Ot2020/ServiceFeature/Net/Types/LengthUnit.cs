/*
 * Public length units whose numeric values never reach native code, because ServiceFeature maps
 * each one to its own byte code.
 */
namespace Ot2020.ServiceFeature.Net.Types
{
    public enum LengthUnit
    {
        /// <summary>
        /// Millimeter is 0 here but maps to native code 1, so casting the enum straight to byte
        /// would select the wrong unit.
        /// </summary>
        Millimeter,
        Centimeter,
        Decimeter,
        Meter,
        Inch,
        Feet
    }
}
