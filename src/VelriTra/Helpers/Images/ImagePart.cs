/*
 * One tile of a panorama: where it comes from, its column and row, the loaded bitmap and the
 * Image control that the window places on its canvas.
 */
using System;
using System.Windows.Media.Imaging;

namespace VelriTra.Helpers.Images
{
    public class ImagePart
    {
        public Uri Source { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public BitmapImage BitmapImage { get; set; }
        public System.Windows.Controls.Image PreparedImage { get; set; }

        public ImagePart(Uri source, int column, int row)
        {
            Source = source;
            Column = column;
            Row = row;
        }
    }
}
