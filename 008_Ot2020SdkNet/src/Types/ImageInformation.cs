namespace Ot2020.Sdk.Net.Types
{
    /// <summary>
    /// Immutable image format reported by a component. A raw frame plausibly takes BytesPerPixel *
    /// Width * Height bytes, for example 1 * 160 * 120 = 19200.
    /// </summary>
    public class ImageInformation
    {
        /// <summary>
        ///     原始成像数据中,每个像素占1个字节
        /// </summary>
        public readonly byte BytesPerPixel;
        /// <summary>
        ///     分辨率-宽度 水平像素点数
        /// </summary>
        public readonly ushort Width;
        /// <summary>
        ///     分辨率-高度 纵轴像素点数
        /// </summary>
        public readonly ushort Height;

        private ImageInformation(byte bytesPerPixel, ushort width, ushort height)
        {
            BytesPerPixel = bytesPerPixel;
            Width = width;
            Height = height;
        }

        /// <summary>
        ///     获取图像信息
        /// </summary>
        /// <param name="bytesPerPixel">每个像素点的字节数</param>
        /// <param name="width">水平像素点数</param>
        /// <param name="height">纵轴像素点数</param>
        public static ImageInformation Create(byte bytesPerPixel, ushort width, ushort height)
        {
            return new ImageInformation(bytesPerPixel, width, height);
        }
    }
}
