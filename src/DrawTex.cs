/*
 * Draws a region of a texture: either stretched to p_size, or rotated by m_rad and scaled by
 * m_rate about the point (m_bx, m_by) under one of four blend modes. Alpha below 255 is applied as
 * a color tint.
 */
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
		}

		public override void Draw()
		{
			if (p_src == null)
			{
				return;
			}
			// The sized path ignores rotation, rate, pivot and m_blend, and keeps whatever blend
			// mode is current.
			if (p_size != null)
			{
				if (ga < 255)
				{
					CAb2System.GetScr().SetColor(255, 255, 255, ga);
					CAb2System.GetScr().Blt(p_src, m_x, m_y, p_rect, p_size);
					CAb2System.GetScr().SetColor(255, 255, 255, 255);
				}
				else
				{
					CAb2System.GetScr().Blt(p_src, m_x, m_y, p_rect, p_size);
				}
				return;
			}
			// A Blend value outside these four cases leaves the current blend mode in place.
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
				OpenGl.Gl.glBlendFunc(OpenGl.Gl.GL_DST_COLOR, OpenGl.Gl.GL_ONE);
				break;
			case Blend.ADD:
				CAb2System.GetScr().BlendAddColorAlpha();
				break;
			}
			// After a tinted draw the color is reset to opaque white so later draws are not faded.
			if (ga < 255)
			{
				CAb2System.GetScr().SetColor(255, 255, 255, ga);
				CAb2System.GetScr().BltRotate(p_src, m_x, m_y, p_rect, m_rad, m_rate, m_bx, m_by);
				CAb2System.GetScr().SetColor(255, 255, 255, 255);
			}
			else
			{
				CAb2System.GetScr().BltRotate(p_src, m_x, m_y, p_rect, m_rad, m_rate, m_bx, m_by);
			}
		}
	}
}
