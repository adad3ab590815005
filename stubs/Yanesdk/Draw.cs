// Stand-in for the Yanesdk game SDK: Yanesdk.Draw. Drawing is done in software with System.Drawing:
// Surface is a 32-bit ARGB pixel buffer in unmanaged memory (each pixel a uint 0xAARRGGBB, rows
// without padding), GlTexture an image copy, Screen2DGl an 800x600 back buffer painted onto the
// WinForms window by Update, Font draws text into a surface just large enough for it.
// The OpenGL state the game sets on its own (raw blend functions) cannot be shown: see Screen2DGl.Blend.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Yanesdk.System;
using Yanesdk.Timer;

namespace Yanesdk.Draw
{
	public class Rect
	{
		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		public Rect() { }

		public Rect(float left, float top, float right, float bottom)
		{
			SetRect(left, top, right, bottom);
		}

		public void SetRect(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>Whether (x, y) lies inside: left and top edges included, right and bottom not.</summary>
		public bool IsIn(float x, float y)
		{
			return Left <= x && x < Right && Top <= y && y < Bottom;
		}
	}

	public class Size
	{
		public float Cx { get; set; }
		public float Cy { get; set; }

		public Size(float cx, float cy)
		{
			SetSize(cx, cy);
		}

		public void SetSize(float cx, float cy)
		{
			Cx = cx;
			Cy = cy;
		}
	}

	public interface ITexture
	{
		float Width { get; }
		float Height { get; }
	}

	/// <summary>A 32-bit ARGB pixel buffer in unmanaged memory.</summary>
	public class Surface : IDisposable
	{
		private IntPtr pixels;
		private int width, height;

		public IntPtr Pixels { get { return pixels; } }
		public int Width { get { return width; } }
		public int Height { get { return height; } }
		/// <summary>Size of the pixel buffer in bytes.</summary>
		public int ResourceSize { get { return width * height * 4; } }

		/// <summary>A w x h buffer, cleared to transparent black (opaque black without alpha).</summary>
		public unsafe int CreateDIB(int w, int h, bool alpha)
		{
			Release();
			if (w <= 0 || h <= 0)
				return 1;
			width = w;
			height = h;
			pixels = Marshal.AllocHGlobal(w * h * 4);
			uint fill = alpha ? 0u : 0xFF000000u;
			uint* p = (uint*)pixels;
			for (int i = w * h; i > 0; i--)
				*p++ = fill;
			return 0;
		}

		/// <summary>Loads an image (read through FileSys.Read, decoded by System.Drawing); non-zero
		/// when the file is missing or not an image.</summary>
		public int Load(string file)
		{
			Release();
			using (Bitmap b = Imaging.Decode(file))
			{
				if (b == null)
					return 1;
				SetBitmap(b);
			}
			return 0;
		}

		internal unsafe void SetBitmap(Bitmap b)
		{
			if (CreateDIB(b.Width, b.Height, true) != 0)
				return;
			BitmapData d = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < height; y++)
				Buffer.MemoryCopy((byte*)d.Scan0 + y * d.Stride, (byte*)pixels + y * width * 4, width * 4, width * 4);
			b.UnlockBits(d);
		}

		/// <summary>A bitmap copy of the pixels; null when the surface is empty.</summary>
		internal unsafe Bitmap ToBitmap()
		{
			if (pixels == IntPtr.Zero)
				return null;
			var b = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData d = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < height; y++)
				Buffer.MemoryCopy((byte*)pixels + y * width * 4, (byte*)d.Scan0 + y * d.Stride, width * 4, width * 4);
			b.UnlockBits(d);
			return b;
		}

		/// <summary>Frees the pixels; the surface is empty (0 x 0) until made again.</summary>
		public void Release()
		{
			if (pixels != IntPtr.Zero)
				Marshal.FreeHGlobal(pixels);
			pixels = IntPtr.Zero;
			width = height = 0;
		}

		public void Dispose()
		{
			Release();
			GC.SuppressFinalize(this);
		}

		~Surface()
		{
			Release();
		}
	}

	internal static class Imaging
	{
		/// <summary>The file's image as a 32-bit ARGB bitmap, or null.</summary>
		public static Bitmap Decode(string file)
		{
			byte[] data = FileSys.Read(file);
			if (data == null)
				return null;
			try
			{
				using (var ms = new MemoryStream(data))
				using (var img = Image.FromStream(ms))
				{
					var b = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
					using (Graphics g = Graphics.FromImage(b))
					{
						g.CompositingMode = CompositingMode.SourceCopy;
						g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
					}
					return b;
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}

	/// <summary>An image to draw: loaded from a file or copied from a surface. Bind/Unbind are the
	/// OpenGL binding, which this stand-in has not.</summary>
	public class GlTexture : ITexture, IDisposable
	{
		internal Bitmap Bitmap { get; private set; }

		public float Width { get { return Bitmap == null ? 0f : Bitmap.Width; } }
		public float Height { get { return Bitmap == null ? 0f : Bitmap.Height; } }
		public string FileName { get; private set; }
		public bool Loaded { get { return Bitmap != null; } }

		/// <summary>Loads the image (through FileSys.Read); non-zero when it cannot.</summary>
		public int Load(string file)
		{
			Release();
			FileName = file;
			Bitmap = Imaging.Decode(file);
			return Bitmap == null ? 1 : 0;
		}

		/// <summary>Takes a copy of the surface's pixels; the surface may be released after.</summary>
		public int SetSurface(Surface s)
		{
			Release();
			Bitmap = s == null ? null : s.ToBitmap();
			return Bitmap == null ? 1 : 0;
		}

		public void Bind() { }
		public void Unbind() { }

		public void Release()
		{
			if (Bitmap != null)
				Bitmap.Dispose();
			Bitmap = null;
			FileName = null;
		}

		public void Dispose()
		{
			Release();
		}
	}

	/// <summary>Where and how the screen is drawn: view offset and clip rectangle, in window pixels.</summary>
	public class DrawContext
	{
		public int ViewOffsetX { get; set; }
		public int ViewOffsetY { get; set; }
		public bool Clip { get; set; }
		public Rect ClipRect { get; private set; } = new Rect(0, 0, 800, 600);

		public void SetClipRect(ref Rect rect)
		{
			ClipRect = new Rect(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}
	}

	/// <summary>The 800x600 screen: a back buffer drawn with System.Drawing, painted onto the bound
	/// window by Update.</summary>
	public class Screen2DGl : IDisposable
	{
		public const int WIDTH = 800, HEIGHT = 600;
		private readonly Bitmap back = new Bitmap(WIDTH, HEIGHT, PixelFormat.Format32bppArgb);
		private Graphics graphics;
		private int offsetX, offsetY;
		private int cr = 255, cg = 255, cb = 255, ca = 255;
		private ImageAttributes attributes;
		private bool blend, skip;

		internal Control Control { get; set; }

		public DrawContext DrawContext { get; } = new DrawContext();

		/// <summary>Turning it on hands blending to raw OpenGL calls, which this stand-in cannot
		/// show: blits are skipped until the next BlendSrcAlpha or BlendAddColorAlpha.</summary>
		public bool Blend
		{
			get { return blend; }
			set { blend = value; if (value) skip = true; }
		}

		public void BlendSrcAlpha()
		{
			blend = true;
			skip = false;
		}

		/// <summary>Additive blending; drawn here as source-alpha.</summary>
		public void BlendAddColorAlpha()
		{
			blend = true;
			skip = false;
		}

		public void Select()
		{
			G();
		}

		public void Unselect()
		{
			if (graphics != null)
				graphics.Dispose();
			graphics = null;
		}

		private Graphics G()
		{
			if (graphics == null)
			{
				graphics = Graphics.FromImage(back);
				graphics.CompositingMode = CompositingMode.SourceOver;
				graphics.InterpolationMode = InterpolationMode.Bilinear;
				graphics.PixelOffsetMode = PixelOffsetMode.Half;
			}
			return graphics;
		}

		/// <summary>Fills the back buffer with opaque black.</summary>
		public void Clear()
		{
			Graphics g = G();
			g.ResetClip();
			g.Clear(Color.Black);
		}

		/// <summary>Colour and alpha (0-255) multiplied into the blits that follow.</summary>
		public void SetColor(int r, int g, int b, int a)
		{
			if (r == cr && g == cg && b == cb && a == ca)
				return;
			cr = r; cg = g; cb = b; ca = a;
			if (attributes != null)
				attributes.Dispose();
			attributes = null;
			if (r < 255 || g < 255 || b < 255 || a < 255)
			{
				var m = new ColorMatrix();
				m.Matrix00 = Clamp(r) / 255f;
				m.Matrix11 = Clamp(g) / 255f;
				m.Matrix22 = Clamp(b) / 255f;
				m.Matrix33 = Clamp(a) / 255f;
				attributes = new ImageAttributes();
				attributes.SetColorMatrix(m);
			}
		}

		private static int Clamp(int v)
		{
			return v < 0 ? 0 : v > 255 ? 255 : v;
		}

		/// <summary>Shifts everything drawn after by (x, y).</summary>
		public void SetScreenOffset(int x, int y)
		{
			offsetX = x;
			offsetY = y;
		}

		public void Blt(ITexture tex, int x, int y)
		{
			Blt(tex, x, y, null, null);
		}

		/// <summary>Draws the source rectangle (null: the whole texture) at (x, y), stretched to size
		/// (null: the rectangle's own size). A rectangle with right left of left (or bottom above
		/// top) draws mirrored.</summary>
		public void Blt(ITexture tex, int x, int y, Rect src, Size size)
		{
			Bitmap b = Source(tex);
			if (b == null)
				return;
			float l = src == null ? 0 : src.Left, t = src == null ? 0 : src.Top;
			float r = src == null ? b.Width : src.Right, bt = src == null ? b.Height : src.Bottom;
			float w = size == null ? global::System.Math.Abs(r - l) : size.Cx;
			float h = size == null ? global::System.Math.Abs(bt - t) : size.Cy;
			Quad(b, l, t, r, bt, new PointF(x, y), new PointF(x + w, y), new PointF(x, y + h));
		}

		/// <summary>Draws the source rectangle (null: the whole texture) so that its point (bx, by),
		/// counted from the rectangle's top-left, lands at (x, y); scaled by rate and turned about
		/// that point by rad (512 a full turn, clockwise on screen).</summary>
		public void BltRotate(ITexture tex, int x, int y, Rect src, int rad, float rate, int bx, int by)
		{
			Bitmap b = Source(tex);
			if (b == null)
				return;
			float l = src == null ? 0 : src.Left, t = src == null ? 0 : src.Top;
			float r = src == null ? b.Width : src.Right, bt = src == null ? b.Height : src.Bottom;
			float w = global::System.Math.Abs(r - l), h = global::System.Math.Abs(bt - t);
			double a = rad * global::System.Math.PI * 2.0 / 512.0;
			float c = (float)(global::System.Math.Cos(a) * rate), s = (float)(global::System.Math.Sin(a) * rate);
			Func<float, float, PointF> map = (u, v) => new PointF(x + c * (u - bx) - s * (v - by), y + s * (u - bx) + c * (v - by));
			Quad(b, l, t, r, bt, map(0, 0), map(w, 0), map(0, h));
		}

		private Bitmap Source(ITexture tex)
		{
			var g = tex as GlTexture;
			return skip || g == null ? null : g.Bitmap;
		}

		/// <summary>Draws source rectangle (l,t)-(r,b) onto the parallelogram whose corners for
		/// (l,t), (r,t) and (l,b) are p0, p1, p2.</summary>
		private void Quad(Bitmap bmp, float l, float t, float r, float b, PointF p0, PointF p1, PointF p2)
		{
			if (r < l)
			{
				PointF q = p1;
				p1 = p0;
				p2 = new PointF(q.X + p2.X - p0.X, q.Y + p2.Y - p0.Y);
				p0 = q;
				float z = l; l = r; r = z;
			}
			if (b < t)
			{
				PointF q = p2;
				p2 = p0;
				p1 = new PointF(q.X + p1.X - p0.X, q.Y + p1.Y - p0.Y);
				p0 = q;
				float z = t; t = b; b = z;
			}
			if (r - l <= 0 || b - t <= 0)
				return;
			// A target with no area (scale 0) or off any number draws nothing; cairo would abort on it.
			float area = (p1.X - p0.X) * (p2.Y - p0.Y) - (p1.Y - p0.Y) * (p2.X - p0.X);
			if (!(global::System.Math.Abs(area) > 1e-3f) || float.IsInfinity(area))
				return;
			Graphics g = G();
			g.ResetTransform();
			if (DrawContext.Clip)
			{
				Rect c = DrawContext.ClipRect;
				g.SetClip(new RectangleF(c.Left, c.Top, c.Right - c.Left, c.Bottom - c.Top));
			}
			else
				g.ResetClip();
			g.TranslateTransform(DrawContext.ViewOffsetX + offsetX, DrawContext.ViewOffsetY + offsetY);
			// libgdiplus does not scale a source rectangle onto three points: the transform takes a
			// plain rectangle onto them and the source rectangle is drawn into that.
			var d = new Rectangle(0, 0, (int)global::System.Math.Ceiling(r - l), (int)global::System.Math.Ceiling(b - t));
			using (var m = new Matrix(d, new[] { p0, p1, p2 }))
				g.MultiplyTransform(m);
			g.DrawImage(bmp, d, l, t, r - l, b - t, GraphicsUnit.Pixel, attributes);
		}

		/// <summary>A copy of the back buffer.</summary>
		public Surface GetSurface()
		{
			if (graphics != null)
				graphics.Flush();
			var s = new Surface();
			s.SetBitmap(back);
			return s;
		}

		/// <summary>Paints the back buffer onto the bound window and ends the drawing.</summary>
		public void Update()
		{
			Unselect();
			Control c = Control;
			if (c == null || c.IsDisposed || !c.IsHandleCreated)
				return;
			using (Graphics g = c.CreateGraphics())
			{
				g.CompositingMode = CompositingMode.SourceCopy;
				g.DrawImageUnscaled(back, 0, 0);
			}
		}

		public void Dispose()
		{
			Unselect();
			if (attributes != null)
				attributes.Dispose();
			back.Dispose();
		}
	}

	/// <summary>A window to draw on, bound to an existing WinForms control by its handle.</summary>
	public class Win32Window : IDisposable
	{
		public Screen2DGl Screen { get; } = new Screen2DGl();

		/// <summary>Binds to the control of that handle; non-zero when there is none. The keyboard
		/// input also takes the key events of its form.</summary>
		public int InitByHWnd(IntPtr hwnd)
		{
			Control c = Control.FromHandle(hwnd);
			Screen.Control = c;
			Yanesdk.Input.KeyBoardInput.Attach(c);
			return c == null ? 1 : 0;
		}

		public void Dispose()
		{
			Screen.Dispose();
		}
	}

	/// <summary>Display modes are not switched on these machines: only the mode asked for is kept.</summary>
	public class Win32DisplaySetting : IDisposable
	{
		public bool IsFullScreen { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int Bpp { get; private set; }

		public int FullScreenMode(int width, int height, int bpp)
		{
			IsFullScreen = true;
			Width = width;
			Height = height;
			Bpp = bpp;
			return 0;
		}

		public int WindowMode()
		{
			IsFullScreen = false;
			return 0;
		}

		public void Dispose() { }
	}

	/// <summary>Text drawn with System.Drawing. Style bits: 1 bold, 2 italic, 4 underline.</summary>
	public class Font : IDisposable
	{
		private FontFamily family;
		private PrivateFontCollection collection;
		private int size = 16;
		private Color color = Color.White;
		private global::System.Drawing.Font font;
		private int fontStyle = -1;

		public int Style { get; set; }

		/// <summary>The font file when it exists on disk (face number index), else the installed
		/// family named by the file's base name, else the default sans-serif; size in pixels.</summary>
		public int Load(string file, int size, int index)
		{
			Release();
			this.size = size;
			if (File.Exists(file))
			{
				try
				{
					collection = new PrivateFontCollection();
					collection.AddFontFile(file);
					FontFamily[] f = collection.Families;
					if (f.Length > 0)
						family = f[index >= 0 && index < f.Length ? index : 0];
				}
				catch (Exception) { family = null; }
			}
			if (family == null)
			{
				try { family = new FontFamily(Path.GetFileNameWithoutExtension(file)); }
				catch (ArgumentException) { family = FontFamily.GenericSansSerif; }
			}
			return 0;
		}

		public int Load(string file, int size)
		{
			return Load(file, size, 0);
		}

		/// <summary>type 0: sans-serif, 1: serif.</summary>
		public int Load(int type, int size)
		{
			Release();
			this.size = size;
			family = type == 1 ? FontFamily.GenericSerif : FontFamily.GenericSansSerif;
			return 0;
		}

		public void SetColor(int r, int g, int b)
		{
			color = Color.FromArgb(255, r & 255, g & 255, b & 255);
		}

		private global::System.Drawing.Font Current()
		{
			if (family == null)
				family = FontFamily.GenericSansSerif;
			if (font == null || fontStyle != Style)
			{
				if (font != null)
					font.Dispose();
				FontStyle fs = FontStyle.Regular;
				if ((Style & 1) != 0) fs |= FontStyle.Bold;
				if ((Style & 2) != 0) fs |= FontStyle.Italic;
				if ((Style & 4) != 0) fs |= FontStyle.Underline;
				if (!family.IsStyleAvailable(fs))
					fs = FontStyle.Regular;
				font = new global::System.Drawing.Font(family, size > 0 ? size : 1, fs, GraphicsUnit.Pixel);
				fontStyle = Style;
			}
			return font;
		}

		/// <summary>Makes dst just large enough for the text (one line; empty text: an empty surface)
		/// and draws the text into it, anti-aliased, in the colour set, on transparent.</summary>
		public int DrawBlendedUnicode(Surface dst, string text)
		{
			dst.Release();
			if (string.IsNullOrEmpty(text))
				return 0;
			global::System.Drawing.Font f = Current();
			var format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			SizeF sz;
			using (var one = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(one))
				sz = g.MeasureString(text, f, PointF.Empty, format);
			int w = (int)global::System.Math.Ceiling(sz.Width) + 1;
			int h = global::System.Math.Max((int)global::System.Math.Ceiling(sz.Height), (int)global::System.Math.Ceiling(f.GetHeight()));
			using (var b = new Bitmap(w, h, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(b))
				using (var brush = new SolidBrush(color))
				{
					g.Clear(Color.Transparent);
					g.TextRenderingHint = TextRenderingHint.AntiAlias;
					g.DrawString(text, f, brush, 0, 0, format);
				}
				dst.SetBitmap(b);
			}
			format.Dispose();
			return 0;
		}

		public void Release()
		{
			if (font != null)
				font.Dispose();
			font = null;
			fontStyle = -1;
			if (collection != null)
				collection.Dispose();
			collection = null;
			family = null;
		}

		public void Dispose()
		{
			Release();
		}
	}

	/// <summary>Loads fonts named in a definition file (the game only holds one; no member is called).</summary>
	public class FontLoader { }

	/// <summary>Cache of loaded fonts (the game only holds one; no member is called).</summary>
	public class FontRepository { }

	/// <summary>Draws the frame rate measured by its FpsTimer.</summary>
	public class FpsLayer
	{
		private Font font;
		private readonly Surface face = new Surface();
		private readonly GlTexture tex = new GlTexture();

		public FpsTimer FpsTimer { get; set; }

		public void OnDraw(Screen2DGl screen, int x, int y)
		{
			if (FpsTimer == null)
				return;
			if (font == null)
			{
				font = new Font();
				font.Load(0, 16);
			}
			font.DrawBlendedUnicode(face, string.Format("{0:0.0} fps", FpsTimer.RealFps));
			tex.SetSurface(face);
			screen.Blt(tex, x, y);
		}
	}
}
