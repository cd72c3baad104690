/*
 * Managed rectangle with Top, Bottom, Left and Right, copied into the 16-byte native Rectangle in
 * that same order by TouchScreenLayoutCreate.
 */
namespace Ot2020.ServiceFeature.Net.Types
{
    public class Rectangle
    {
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float Left { get; set; }
        public float Right { get; set; }

        /// <summary>
        /// <see cref="Rectangle"/>の初期化を行います。
        /// </summary>
        public Rectangle(float top, float bottom, float left, float right)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
        }
    }
}
