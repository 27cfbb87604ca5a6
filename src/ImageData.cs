using System;
using OpenCvSharp;

namespace EgBM
{
    /// <summary>
    /// 静止画1枚とその撮影時刻
    /// </summary>
    public class ImageData
    {
        public Mat img;
        public DateTime dt;

        /// <summary>
        /// The copy shares the Mat, so disposing one disposes the other's image too.
        /// </summary>
        public ImageData Clone()
        {
            return (ImageData)MemberwiseClone();
        }
    }
}
