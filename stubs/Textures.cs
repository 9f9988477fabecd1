// Stand-in for the Unity engine's Sprite and Texture types (UnityEngine). Nothing is drawn; pixels are accepted and dropped.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public enum FilterMode
    {
        Bilinear = 1
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// All arguments are dropped, so unlike Unity the texture keeps no size or pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
        }

        public void SetPixels32(Color32[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { name = texture.name };
        }
    }
}
