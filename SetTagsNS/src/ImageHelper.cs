using System;
using System.Drawing;
using System.Linq;

namespace SetTagsNS
{
    /// <summary>Image helpers of the caption viewer.</summary>
    public static class ImageHelper
    {
        /// <summary>EXIF tag Orientation.</summary>
        private const int OrientationId = 0x0112;

        /// <summary>
        /// Turns the image upright as its EXIF Orientation says (values 2-8) and returns the turn
        /// made. With bUpdateExifData the Orientation is then set to 1 (upright), so the image is
        /// not turned a second time when it is saved and read again.
        /// </summary>
        public static RotateFlipType RotateImageByExifOrientationData(ref Image img, bool bUpdateExifData = true)
        {
            RotateFlipType rotateFlip = RotateFlipType.RotateNoneFlipNone;
            if (img == null || !img.PropertyIdList.Contains(OrientationId)) return rotateFlip;
            System.Drawing.Imaging.PropertyItem prop = img.GetPropertyItem(OrientationId);
            switch (prop.Value[0])
            {
                case 2: rotateFlip = RotateFlipType.RotateNoneFlipX; break;
                case 3: rotateFlip = RotateFlipType.Rotate180FlipNone; break;
                case 4: rotateFlip = RotateFlipType.Rotate180FlipX; break;
                case 5: rotateFlip = RotateFlipType.Rotate90FlipX; break;
                case 6: rotateFlip = RotateFlipType.Rotate90FlipNone; break;
                case 7: rotateFlip = RotateFlipType.Rotate270FlipX; break;
                case 8: rotateFlip = RotateFlipType.Rotate270FlipNone; break;
            }
            if (rotateFlip != RotateFlipType.RotateNoneFlipNone)
            {
                img.RotateFlip(rotateFlip);
                if (bUpdateExifData)
                {
                    prop.Value = new byte[] { 1, 0 };
                    img.SetPropertyItem(prop);
                }
            }
            return rotateFlip;
        }
    }
}
