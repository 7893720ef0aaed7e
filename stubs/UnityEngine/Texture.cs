// Stand-in for Unity's textures and the WWW loader: JPEG and PNG images decoded by StbImageSharp.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Rows go from the bottom up, as in Unity.</summary>
        public bool LoadImage(byte[] data)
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

            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            return true;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
    }

    public sealed class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// The file is read and decoded inside the constructor, so the load is finished as soon as
        /// the WWW exists and keepWaiting is always false, whereas Unity loads in the background.
        /// </summary>
        public WWW(string url)
        {
            try
            {
                texture = new Texture2D(2, 2);
                if (!texture.LoadImage(File.ReadAllBytes(Engine.LocalPath(url))))
                    error = "Unable to decode the image";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string error { get; }
        public Texture2D texture { get; }
        public override bool keepWaiting => false;
    }
}
