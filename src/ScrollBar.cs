using System;
using Yanesdk.Draw;

namespace ab2
{
	/// <summary>
	/// The message log's scroll bar at the right edge of the screen: a track with a thumb for the
	/// shown part, moved by the mouse wheel.
	/// </summary>
	public class ScrollBar : IDisposable
	{
		const int WHEEL_DELTA = 120;				// wheel value of one notch
		const int BAR_X = 780;
		const int BAR_Y = 20;
		const int BAR_W = 8;
		const int BAR_H = 560;

		int m_wheel;								// lines a notch
		int m_total;
		int m_top;
		int m_shown;

		public void SetWheelValue( int n )
		{
			m_wheel = n;
		}

		// total entries, the first shown of them, and how many are shown
		public void SetBarParam( int total, int top, int shown )
		{
			m_total = total;
			m_top = top;
			m_shown = shown;
		}

		// Lines to move this frame: wheel up (positive) goes back into the past (negative).
		public int Exec()
		{
			int w = CMouseInput.Get().Wheel();
			int n = w / WHEEL_DELTA;
			if( n == 0 ) {
				n = Math.Sign( w );
			}
			return -n * m_wheel;
		}

		public void Draw()
		{
			int h = BAR_H;
			int y = 0;
			if( m_total > m_shown ) {
				h = Math.Max( BAR_H * m_shown / m_total, BAR_W );
				y = Math.Min( BAR_H * m_top / m_total, BAR_H - h );
			}
			// DrawTask's white texture, stretched to the track and the thumb
			DrawTask.Draw( DrawTask.GetWhite(), BAR_X, BAR_Y, null, new Size( BAR_W, BAR_H ), Prio.MESSAGE_01, 64 );
			DrawTask.Draw( DrawTask.GetWhite(), BAR_X, BAR_Y + y, null, new Size( BAR_W, h ), Prio.MESSAGE_01, 192 );
		}

		// The texture is DrawTask's, released with it.
		public void Dispose()
		{
		}
	}
}
