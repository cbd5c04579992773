// Stands in for CSharpFilters.BitmapFilter of the outside image-filter code, which no package
// registry serves. It holds only the member the shop calls: Sharpen (Common/Image.cs).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CSharpFilters
{
    public class BitmapFilter
    {
        /// <summary>
        /// Sharpens the bitmap in place with a 3x3 convolution: each neighbour counts -1, the pixel
        /// itself nWeight + 8, and the sum is divided by nWeight. nWeight 1 sharpens most; a larger
        /// weight keeps more of the original. Edge pixels reuse their nearest row or column. The
        /// alpha channel is kept. Returns false (and leaves the bitmap alone) when nWeight is not
        /// positive or the bitmap is null.
        /// </summary>
        public static bool Sharpen(Bitmap b, int nWeight)
        {
            if (b == null || nWeight <= 0)
                return false;

            int width = b.Width;
            int height = b.Height;
            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData data = b.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                int rowBytes = width * 4;
                byte[] src = new byte[rowBytes * height];
                for (int y = 0; y < height; y++)
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), src, y * rowBytes, rowBytes);

                byte[] dst = new byte[src.Length];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int p = y * rowBytes + x * 4;
                        // blue, green, red; byte 3 is alpha
                        for (int c = 0; c < 3; c++)
                        {
                            int sum = 0;
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                int yy = Math.Min(Math.Max(y + dy, 0), height - 1);
                                for (int dx = -1; dx <= 1; dx++)
                                {
                                    int xx = Math.Min(Math.Max(x + dx, 0), width - 1);
                                    sum -= src[yy * rowBytes + xx * 4 + c];
                                }
                            }
                            // the loop took the pixel itself once as -1 too
                            sum += src[p + c] * (nWeight + 9);
                            int value = sum / nWeight;
                            dst[p + c] = (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
                        }
                        dst[p + 3] = src[p + 3];
                    }
                }

                for (int y = 0; y < height; y++)
                    Marshal.Copy(dst, y * rowBytes, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), rowBytes);
            }
            finally
            {
                b.UnlockBits(data);
            }
            return true;
        }
    }
}
