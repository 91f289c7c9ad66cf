// Stand-in for the Unity engine's ImageConversion: LoadImage reads the size of PNG and JPEG data into the texture (the pixels stay blank: nothing is drawn).
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            // PNG: the signature, then the IHDR chunk with width and height as big-endian ints.
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return tex.Reinitialize(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            }
            // JPEG: walk the segments to a start-of-frame marker, which holds height and width.
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return tex.Reinitialize(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            return false;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
