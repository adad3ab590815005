using Yanesdk.Draw;

namespace ab2
{
	internal class DrawTex : DrawBase
	{
		private ITexture p_src;

		private Rect p_rect;

		private Size p_size;

		private int m_rad;

		private float m_rate;

		private int m_bx;

		private int m_by;

		private Blend m_blend;

		public DrawTex(ITexture src, int x, int y, Rect rect, int rad, float rate, int bx, int by, int alpha, Size size, Blend blend)
		{
			bool flag = false;
			try
			{
				p_src = src;
				p_rect = rect;
				p_size = size;
				m_x = x;
				m_y = y;
				m_rad = rad;
				m_rate = rate;
				m_bx = bx;
				m_by = by;
				ga = alpha;
				m_blend = blend;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public override void Draw()
		{
			if (p_src == null)
			{
				return;
			}
			Size size = p_size;
			// With a target size the texture is stretched and blending, rotation and scale are
			// ignored.
			if (size != null)
			{
				int num = ga;
				if (num < 255)
				{
					CAb2System.GetScr().SetColor(255, 255, 255, num);
					CAb2System.GetScr().Blt(p_src, m_x, m_y, p_rect, p_size);
					// Color is reset to opaque white so later draws are not tinted by this alpha.
					CAb2System.GetScr().SetColor(255, 255, 255, 255);
				}
				else
				{
					CAb2System.GetScr().Blt(p_src, m_x, m_y, p_rect, size);
				}
				return;
			}
			// Rotated path: blend mode is chosen before drawing; rad, rate and the bx, by base
			// point go to BltRotate.
			switch (m_blend)
			{
			case Blend.NORMAL:
				CAb2System.GetScr().BlendSrcAlpha();
				break;
			case Blend.REVERSE:
				CAb2System.GetScr().Blend = true;
				OpenGl.Gl.glBlendFunc(775u, 769u);
				break;
			case Blend.DODGE:
				CAb2System.GetScr().Blend = true;
				OpenGl.Gl.glBlendFunc(774u, 1u);
				break;
			case Blend.ADD:
				CAb2System.GetScr().BlendAddColorAlpha();
				break;
			}
			int num2 = ga;
			if (num2 < 255)
			{
				CAb2System.GetScr().SetColor(255, 255, 255, num2);
				CAb2System.GetScr().BltRotate(p_src, m_x, m_y, p_rect, m_rad, m_rate, m_bx, m_by);
				CAb2System.GetScr().SetColor(255, 255, 255, 255);
			}
			else
			{
				CAb2System.GetScr().BltRotate(p_src, m_x, m_y, p_rect, m_rad, m_rate, m_bx, m_by);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				base.Dispose(true);
				return;
			}
			base.Dispose(false);
		}
	}
}
