using System;

namespace Ot2020.Sdk.Net.Exceptions
{
    /// <summary>
    /// A native call answered with a non-zero status.
    /// </summary>
    public class Ot2020Exception : Exception
    {
        public readonly byte Status;

        public Ot2020Exception(byte status)
            : base(string.Format("Ot2020 native call failed with status {0}.", status))
        {
            Status = status;
        }

        /// <summary>
        /// Zero is success; any other status throws.
        /// </summary>
        public static void Check(byte status)
        {
            if (status != 0)
            {
                throw new Ot2020Exception(status);
            }
        }
    }
}
