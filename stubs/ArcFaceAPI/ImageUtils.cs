// Stand-in for the ArcSoft face SDK wrapper (ArcFaceAPI): image helpers done with System.Drawing; the estimations
// need the native engine, which is never available here, so they report the engine's failure.
using System;
using System.Drawing;
using System.IO;

namespace ArcFaceAPI.Utils
{
    public static class ArcFaceImgHelper
    {
        /// <summary>从内存流读取图片，失败返回 null</summary>
        public static Image ReadImage(MemoryStream memoryStream)
        {
            try
            {
                memoryStream.Position = 0;
                return Image.FromStream(memoryStream);
            }
            catch { return null; }
        }

        /// <summary>超出最大宽高时按比例缩小</summary>
        public static void CheckImageWidthAndHeight(int maxWidth, int maxHeight, ref Image image)
        {
            if (image == null || (image.Width <= maxWidth && image.Height <= maxHeight)) { return; }
            double scale = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
            image = ImageUtil.ScaleImage(image, (int)(image.Width * scale), (int)(image.Height * scale));
        }
    }

    public static class ImageUtil
    {
        /// <summary>缩放图片到指定宽高</summary>
        public static Image ScaleImage(Image image, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap)) { graphics.DrawImage(image, 0, 0, width, height); }
            return bitmap;
        }
    }

    public static class FaceUtil
    {
        /// <summary>性别估计：引擎不可用</summary>
        public static Entity.GenderInfo GenderEstimation(FaceEngine engine, Image image, Entity.MultiFaceInfo multiFaceInfo, ref int retCode)
        {
            retCode = FaceEngine.NotActivated;
            return new Entity.GenderInfo();
        }

        /// <summary>年龄估计：引擎不可用</summary>
        public static Entity.AgeInfo AgeEstimation(FaceEngine engine, Image image, Entity.MultiFaceInfo multiFaceInfo, ref int retCode)
        {
            retCode = FaceEngine.NotActivated;
            return new Entity.AgeInfo();
        }
    }
}
