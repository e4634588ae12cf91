// Stand-in for the maker's point cloud renderer, which can't be had: the thumbnail is a blank
// white image.
using System.IO;

namespace CLI
{
    public static class Thumbnail
    {
        /// <summary>
        /// Writes a white 24-bit BMP of the given size as thumbnail.bmp into folder.
        /// </summary>
        public static void create(string folder, int width, int height)
        {
            // Each row of pixels is padded to a multiple of four bytes.
            int rowSize = (width * 3 + 3) / 4 * 4;
            int pixelBytes = rowSize * height;
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "thumbnail.bmp"))))
            {
                // File header
                writer.Write((byte)'B');
                writer.Write((byte)'M');
                writer.Write(14 + 40 + pixelBytes);
                writer.Write(0);
                writer.Write(14 + 40);
                // Info header
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)24);
                writer.Write(0);
                writer.Write(pixelBytes);
                writer.Write(2835);
                writer.Write(2835);
                writer.Write(0);
                writer.Write(0);
                var row = new byte[rowSize];
                for (int x = 0; x < width * 3; x++)
                    row[x] = 0xFF;
                for (int y = 0; y < height; y++)
                    writer.Write(row);
            }
        }
    }
}
