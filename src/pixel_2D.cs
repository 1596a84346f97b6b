using System;

namespace SpinWorks
{
    /// <summary>
    /// One drawn cell of a 2D image, kept so the image can be drawn again without recomputing:
    /// centre x, y in pixels, half-width l and half-height k, and its colour.
    /// </summary>
    public class pixel_2D
    {
        public int x;
        public int y;
        public int l;
        public int k;
        public int red;
        public int green;
        public int blue;
    }
}
