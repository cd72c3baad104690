/*
 * Managed camera attitude holding X, Y and RotateByRound, which TouchScreenLayoutCreate copies
 * into the packed native struct in that order.
 */
namespace Ot2020.ServiceFeature.Net.Types
{
    public class CameraAttitude
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float RotateByRound { get; set; }

        /// <summary>
        /// <see cref="CameraAttitude"/>の初期化を行います。
        /// </summary>
        public CameraAttitude(float x, float y, float rotateByRound)
        {
            X = x;
            Y = y;
            RotateByRound = rotateByRound;
        }
    }
}
