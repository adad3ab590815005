/*
 * Draws p_str at the stored position and color, shadowed when b_shadow is set. It sets these on
 * the shared CDrawString just before drawing, because that state persists between calls, and does
 * nothing while the string is null.
 */
namespace ab2
{
	internal class DrawStr : DrawBase
	{
		private string p_str;

		private bool b_shadow;

		private int m_r;

		private int m_g;

		private int m_b;

		public override void Draw()
		{
			if (p_str != null)
			{
				CDrawString.Get().SetPos(m_x, m_y);
				CDrawString.Get().SetFontColor(m_r, m_g, m_b);
				CDrawString.Get().DrawString(true, b_shadow, p_str);
			}
		}
	}
}
