// Stand-in for the Unity engine's asset types (Unity engine): sprites, textures, materials and text assets.
// Nothing is drawn; each holds what is set on it.
using System.Text;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAFloat = 20
    }

    public partial class Sprite : Object
    {
    }

    public partial class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed partial class Texture2D : Texture
    {
        readonly int width;
        readonly Color[] pixels;

        /// <summary>A blank texture asset.</summary>
        Texture2D() : this(0, 0, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { }
    }

    public partial class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        /// <summary>
        /// The body is empty, so no offset is kept, where Unity stores it for the named texture
        /// property of the material.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] content;

        internal TextAsset(byte[] content) { this.content = content; }

        public string text { get { return Encoding.UTF8.GetString(content); } }
        public byte[] bytes { get { return content; } }
    }
}
