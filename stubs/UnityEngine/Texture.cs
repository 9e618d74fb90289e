// Part of the plain stand-in for the Unity engine: textures as plain pixel buffers (nothing is uploaded or drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; private protected set; }

        public int height { get; private protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates outside the texture repeat, as with Unity's default wrap mode.
        /// </summary>
        private int Index(int x, int y) => Wrap(y, height) * width + Wrap(x, width);

        private static int Wrap(int v, int size) => ((v % size) + size) % size;

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;

        public Color GetPixel(int x, int y) => pixels[Index(x, y)];

        public void Apply()
        {
        }
    }
}
