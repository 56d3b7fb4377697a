// Project: Garlerel
// Module: ImageHelper.cs

#region Using Directives

using System.Drawing;

#endregion

namespace Garlerel.Utility
{
    /// <summary>
    /// ImageHelper provides useful methods for our use of Screenshots.
    /// </summary>
    public static class ImageHelper
    {
        public const int THUMBNAIL_RESOLUTION = 64;

        public const int IPOD_RESOLUTION_W = 320;
        public const int IPOD_RESOLUTION_H = 480;

        public const int HIGH_RESOLUTION_W = 1024;
        public const int HIGH_RESOLUTION_H = 768;

        /// <summary>
        /// Returns the input itself when it already fits and a new resized Bitmap otherwise. The
        /// caller cannot tell from the result whether it owns a separate image, so the input must
        /// not be disposed while the result is in use.
        /// </summary>
        internal static Image CreateProportionalImage(Image img, int destMaxWidth, int destMaxHeight)
        {
            int currW = img.Width;
            int currH = img.Height;
            Image tempImg = null;

            // Now we will check to see if image is still out of bounds.

            if (currW > destMaxWidth || currH > destMaxHeight)
            {
                Size imgSize = GenerateImageDimensions(
                    currW, currH, destMaxWidth, destMaxHeight);

                tempImg = new Bitmap(img, imgSize);
            }
            else
            {
                tempImg = img;
            }

            return tempImg;
        }

        private static Size GenerateImageDimensions(int currW,
            int currH, int destMaxW, int destMaxH)
        {
            double aspectRatio = 0;
            double ratioW = 0;
            double ratioH = 0;

            ratioW = (double)destMaxW / (double)currW;
            ratioH = (double)destMaxH / (double)currH;

            // The smaller ratio is used so both sides fit. For 2048x1024 into 1024x768, ratioW is
            // 0.5 and ratioH is 0.75, so 0.5 gives 1024x512.
            if (ratioH < ratioW)
            {
                aspectRatio = ratioH;
            }
            else
            {
                aspectRatio = ratioW;
            }

            // Casting to int truncates, so 333.9 becomes 333.
            int newImgWidth = (int)(currW * aspectRatio);
            int newImgHeight = (int)(currH * aspectRatio);

            // Clamps a side that still exceeds its bound and reports it in a message box. Because
            // of the else, only the width is clamped when both sides exceed.
            if (newImgWidth > destMaxW)
            {
                newImgWidth = destMaxW;
                System.Windows.MessageBox.Show("Image width is being scaled disproportionally !!");
            }
            else if (newImgHeight > destMaxH)
            {
                newImgHeight = destMaxH;
                System.Windows.MessageBox.Show("Image height is being scaled disproportionally !!");
            }

            return new Size(newImgWidth, newImgHeight);
        }
    }
}
