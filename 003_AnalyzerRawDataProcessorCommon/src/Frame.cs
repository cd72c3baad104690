/*
 * Holds one frame as a jagged array of byte buffers.
 */
namespace Analyzer.RawDataProcessor.Common {
    public class Frame {
        public byte[][] Data;
    }
}
