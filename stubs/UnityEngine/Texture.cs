// Stand-in for Unity's Texture and Texture2D (UnityEngine): a size, read from a picture's PNG/JPEG header; no pixels are decoded.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width { get { return m_Width; } }
		public virtual int height { get { return m_Height; } }
	}

	public sealed class Texture2D : Texture
	{
		// a blank texture, for placeholders: 8x8, like Unity's texture for a picture it cannot read
		Texture2D() : this(8, 8)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			name = "";
		}

		// Takes the size from the picture's header; an unreadable picture leaves the 8x8 stand-in Unity shows, and false.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			bool png;
			if (!ReadImageSize(data, out w, out h, out png))
			{
				m_Width = m_Height = 8;
				return false;
			}
			m_Width = w;
			m_Height = h;
			return true;
		}

		internal static bool ReadImageSize(byte[] d, out int width, out int height, out bool png)
		{
			width = height = 0;
			png = false;
			if (d == null || d.Length < 24)
			{
				return false;
			}
			if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				png = true;
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return width > 0 && height > 0;
			}
			if (d[0] != 0xFF || d[1] != 0xD8)
			{
				return false;
			}
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF)
				{
					return false;
				}
				int marker = d[i + 1];
				if (marker == 0xFF)
				{
					i++;
					continue;
				}
				if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
				{
					i += 2;
					continue;
				}
				// SOF0..SOF15, except DHT (C4), JPG (C8) and DAC (CC)
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = (d[i + 5] << 8) | d[i + 6];
					width = (d[i + 7] << 8) | d[i + 8];
					return width > 0 && height > 0;
				}
				if (marker == 0xD9 || marker == 0xDA)
				{
					return false;
				}
				i += 2 + ((d[i + 2] << 8) | d[i + 3]);
			}
			return false;
		}
	}
}
