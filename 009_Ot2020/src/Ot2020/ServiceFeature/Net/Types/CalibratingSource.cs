/*
 * Managed calibration sample holding pos, xTan and yTan, which ImageCalibratingCreate copies field
 * by field into the packed native struct.
 */
namespace Ot2020.ServiceFeature.Net.Types
{
    public class CalibratingSource
    {
        public float pos { get; set; }
        public float xTan { get; set; }
        public float yTan { get; set; }

        /// <summary>
        /// <see cref="CalibratingSource"/>の初期化を行います。
        /// </summary>
        public CalibratingSource(float pos, float xTan, float yTan)
        {
            this.pos = pos;
            this.xTan = xTan;
            this.yTan = yTan;
        }
    }
}
