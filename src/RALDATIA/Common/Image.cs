/*
 * Scales images to fit inside a bounding box with the aspect ratio kept, optionally sharpens them,
 * and saves them in the source's own format with an encoder quality of 95. It also maps image
 * paths to physical server paths. The saving ResizeImage finds a codec through GetEncoder from the
 * image's RawFormat, leaves the geometry to the Bitmap overload, then sharpens, saves, and
 * disposes both the result and the caller's source. The GetImageFullPath overloads depend on
 * HttpContext.Current, so they work only inside a request.
 */
using System;
using System.Web;
using System.Drawing;

namespace RALDATIA.Common
{
    /// <summary>
    /// Image 的摘要说明
    /// </summary>
    public class Image
    {
        #region 处理上传的图片

        /// <summary>
        /// 缩图
        /// </summary>
        /// <param name="nNewWidth">新图宽度</param>
        /// <param name="nNewHeight">新图高度</param>
        /// <param name="sharpen_level">锐化级别</param>
        public static int ResizeImage(System.Drawing.Image imgNewImage, string strNewImgPath, int nNewWidth, int nNewHeight, int sharpen_level)
        {
            System.Drawing.Imaging.ImageFormat srcFormat = imgNewImage.RawFormat;

            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            System.Drawing.Imaging.EncoderParameter myEncoderParameter;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters;

            myImageCodecInfo = GetEncoder(srcFormat);
            // Create an Encoder object based on the GUID

            // for the Quality parameter category
            myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.

            // An EncoderParameters object has an array of EncoderParameter

            // objects. In this case, there is only one

            // EncoderParameter object in the array.
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            // The GDI+ quality parameter runs from 0 to 100, and 95 keeps compression light.
            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 95L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            if (imgNewImage == null)
                return -1;

            Bitmap dstImage;
            if ((dstImage = ResizeImage(imgNewImage, nNewWidth, nNewHeight)) == null)
                return -1;

            // Sharpening happens after scaling and only for levels above zero.
            if (sharpen_level > 0)
                CSharpFilters.BitmapFilter.Sharpen(dstImage, sharpen_level);

            dstImage.Save(strNewImgPath, myImageCodecInfo, myEncoderParameters);
            dstImage.Dispose();
            // The caller's image is disposed here, so the caller must not use it after the call.
            // The method returns 0 on success and -1 on failure.
            imgNewImage.Dispose();
            return 0;
        }

        /// <summary>
        /// Returns a new Bitmap that the caller must dispose. The source image is left undisposed.
        /// </summary>
        public static System.Drawing.Bitmap ResizeImage(System.Drawing.Image imgOrigImage, int nNewWidth, int nNewHeight)
        {
            System.Drawing.Imaging.ImageFormat srcFormat = imgOrigImage.RawFormat;
            int newWidth = 0;
            int newHeight = 0;

            //原图比要求的小
            if (imgOrigImage.Width < nNewWidth && imgOrigImage.Height < nNewHeight)
            {
                newWidth = imgOrigImage.Width;
                newHeight = imgOrigImage.Height;
            }
            else
            {
                //原图的高宽比大于设定值
                if ((double)imgOrigImage.Width / (double)imgOrigImage.Height < (float)nNewWidth / (float)nNewHeight)
                {
                    newWidth = (int)Math.Round(nNewHeight * ((double)imgOrigImage.Width / (double)imgOrigImage.Height));
                    newHeight = nNewHeight;
                }
                else
                {
                    // Otherwise it is fitted to the width. For 800x600 in 400x400, 1.33 >= 1 gives
                    // width 400 and height round(400 * 600 / 800) = 300.
                    newWidth = nNewWidth;
                    newHeight = (int)Math.Round(nNewWidth * ((double)imgOrigImage.Height / (double)imgOrigImage.Width));
                }
            }

            Bitmap b = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(b);

            // 插值算法的质量
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // Draws the whole source rectangle into the whole target so the image is scaled rather
            // than cropped.
            g.DrawImage(imgOrigImage, new Rectangle(0, 0, newWidth, newHeight), new Rectangle(0, 0, imgOrigImage.Width, imgOrigImage.Height), GraphicsUnit.Pixel);
            g.Dispose();
            return b;
        }

        /// <summary>
        /// 获取图片绝对路径
        /// </summary>
        public static string GetImageFullPath(string imgPathe)
        {
            // Puts "/img/" in front of the relative path, so "a/b.jpg" maps to the physical path
            // of "/img/a/b.jpg".
            imgPathe = "/img/" + imgPathe;
            return System.Web.HttpContext.Current.Server.MapPath(imgPathe);
        }

        /// <summary>
        /// 获取图片绝对路径
        /// </summary>
        public static string GetImageFullPath(string imgPath, int size)
        {
            // Inserts "_" and the size before the extension, so "/img/p/1.jpg" with 160 becomes
            // "/img/p/1_160.jpg". A path with no extension is mapped unchanged, and this overload
            // adds no "/img/" prefix.
            var extension = System.IO.Path.GetExtension(imgPath);
            if (!string.IsNullOrEmpty(extension))
                imgPath = imgPath.Substring(0, imgPath.Length - extension.Length) + "_" + size + extension;
            return System.Web.HttpContext.Current.Server.MapPath(imgPath);
        }



        #endregion
        #region 其他上传内容的图片
        /// <summary>
        /// Searches the list from ImageCodecInfo.GetImageDecoders for a FormatID equal to the
        /// format's Guid, and returns null when none matches.
        /// </summary>
        public static System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();

            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        private System.Drawing.Bitmap SharpImg(System.Drawing.Image imgNewImage, int sharpen_level)
        {
            System.Drawing.Imaging.ImageFormat srcFormat = imgNewImage.RawFormat;

            System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
            System.Drawing.Imaging.Encoder myEncoder;
            System.Drawing.Imaging.EncoderParameter myEncoderParameter;
            System.Drawing.Imaging.EncoderParameters myEncoderParameters;

            myImageCodecInfo = GetEncoder(srcFormat);
            // Create an Encoder object based on the GUID

            // for the Quality parameter category
            myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.

            // An EncoderParameters object has an array of EncoderParameter

            // objects. In this case, there is only one

            // EncoderParameter object in the array.
            myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);

            myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 95L);
            myEncoderParameters.Param[0] = myEncoderParameter;
            if (imgNewImage == null)
                return null;
            // Copies the image into a new Bitmap. That copy is sharpened and returned, and the
            // input is then disposed.
            Bitmap dstImage = new Bitmap(imgNewImage);

            if (sharpen_level > 0)
                CSharpFilters.BitmapFilter.Sharpen(dstImage, sharpen_level);
            imgNewImage.Dispose();
            return dstImage;
        }
        #endregion

    }
}
