// Stand-in for UnityEngine's Texture2D (with its format, wrap and filter enums), Sprite and
// ImageConversion. PNG decoding is handed on to StbImageSharp; nothing is drawn.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public sealed class Texture2D : Object
    {
        private Color32[] pixels;
        private bool readable = true;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
        }

        public int width { get; private set; }

        public int height { get; private set; }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; }

        /// <summary>
        /// Rows run bottom-up, as in Unity.
        /// </summary>
        public Color32[] GetPixels32()
        {
            if (!readable)
            {
                throw new InvalidOperationException("Texture '" + name + "' is not readable");
            }
            return (Color32[])pixels.Clone();
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                readable = false;
            }
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }

        internal void SetPixel(int x, int y, Color32 color)
        {
            pixels[y * width + x] = color;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture };
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Resizes the texture to the image and fills it; false when the data does not decode.
        /// </summary>
        public static bool LoadImage(Texture2D texture, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            texture.Resize(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    // The decoder's rows run top-down; Unity's run bottom-up.
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    texture.SetPixel(x, y, new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            }
            texture.Apply(false, markNonReadable);
            return true;
        }
    }
}
