// Stand-in for UnityEngine.Texture2D (the Unity engine's 2D image): plain pixel storage in memory (row 0 at the
// bottom, as in the engine). Pixels are read and written for real; Apply uploads nothing (no GPU here).
// LoadImage decodes PNG data (8-bit grey, grey+alpha, RGB, RGBA and palette images) and EncodeToPNG writes PNG;
// other data (e.g. JPEG) is refused: LoadImage returns false and the texture keeps its pixels.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
        }

        private void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        // As in the engine, resizing gives new storage: the old pixels are not kept.
        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            return Get(x, y);
        }

        private Color32 Get(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    result[row * blockWidth + col] = m_Pixels[(y + row) * m_Width + x + col];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    m_Pixels[(y + row) * m_Width + x + col] = colors[row * blockWidth + col];
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, m_Pixels, (y + row) * m_Width + x, blockWidth);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException(string.Format("Texture rectangle is out of bounds ({0},{1} {2}x{3} in {4}x{5})", x, y, w, h, m_Width, m_Height));
        }

        public bool LoadImage(byte[] data)
        {
            int w, h;
            Color32[] top;
            if (!PngCodec.TryDecode(data, out w, out h, out top)) return false;
            Allocate(w, h);
            // PNG rows run top to bottom; the texture's row 0 is the bottom.
            for (int row = 0; row < h; row++)
                Array.Copy(top, row * w, m_Pixels, (h - 1 - row) * w, w);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var top = new Color32[m_Pixels.Length];
            for (int row = 0; row < m_Height; row++)
                Array.Copy(m_Pixels, row * m_Width, top, (m_Height - 1 - row) * m_Width, m_Width);
            return PngCodec.Encode(m_Width, m_Height, top);
        }
    }
}
