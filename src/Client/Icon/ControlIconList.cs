using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Icon
{
    /// <summary>
    /// The 16x16 images of the list and its menus. The art is not here: every image is a blank placeholder.
    /// </summary>
    public static class ControlIconList
    {
        public const int Open = 0;
        public const int Remove = 1;
        public const int Star = 2;
        public const int Scan = 3;
        public const int BusinessCard = 4;
        public const int ScanComment = 5;
        public const int BusinessCardComment = 6;
        public const int File = 7;
        public const int Copy = 8;
        public const int Comment = 9;

        public static ImageList ImageList { get; } = CreateImageList();

        private static ImageList CreateImageList()
        {
            ImageList list = new ImageList { ImageSize = new Size(16, 16) };
            for (int i = 0; i <= Comment; i++)
                list.Images.Add(new Bitmap(16, 16));
            return list;
        }
    }
}
