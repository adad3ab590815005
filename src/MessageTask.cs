using System;
using System.Collections.Generic;
using Yanesdk.Draw;
using Yanesdk.System;

namespace ab2
{
	/// <summary>
	/// The message being shown. Each SetMessage adds a line, wrapped into rows no wider than the
	/// line width; the rows appear a character a frame as the task runs, from the position set,
	/// with a blurred shadow behind them. The message lasts until Clear.
	/// </summary>
	public class MessageTask : TaskBase
	{
		const int MES_SPEED = 1;					// characters shown per frame
		const int LINE_SPACE = 4;					// pixels between rows
		const uint SHADOW_COL = 0xFF000000;
		const int SHADOW_LV = 4;

		List<string> l_row = new List<string>();	// rows of the message
		List<GlTexture> l_tex = new List<GlTexture>();
		List<GlTexture> l_tex_s = new List<GlTexture>();	// their shadows
		List<int> l_made = new List<int>();			// characters each row's textures hold
		Surface m_measure = new Surface();

		int m_count;								// characters shown
		int m_total;								// characters of all rows
		int m_x;
		int m_y;
		int m_w = 800;
		bool b_draw = true;

		// Adds a line to the message; the speaker goes to the log with RecordMessageLog.
		public void SetMessage( string text, string name )
		{
			string rest = text ?? string.Empty;
			do {
				int n = rest.Length;
				if( n > 1 && Width( rest ) > m_w ) {
					// the longest start that fits, at least one character
					int lo = 1, hi = rest.Length - 1;
					while( lo < hi ) {
						int mid = ( lo + hi + 1 ) / 2;
						if( Width( rest.Substring( 0, mid ) ) <= m_w ) {
							lo = mid;
						} else {
							hi = mid - 1;
						}
					}
					n = lo;
					// a word cut in two goes whole to the next row; the space between is dropped
					int sp = rest.LastIndexOf( ' ', n );
					if( sp > 0 ) {
						AddRow( rest.Substring( 0, sp ) );
						rest = rest.Substring( sp + 1 );
						continue;
					}
				}
				AddRow( rest.Substring( 0, n ) );
				rest = rest.Substring( n );
			} while( rest.Length > 0 );
		}

		void AddRow( string s )
		{
			l_row.Add( s );
			l_tex.Add( new GlTexture() );
			l_tex_s.Add( new GlTexture() );
			l_made.Add( 0 );
			m_total += s.Length;
		}

		int Width( string s )
		{
			return CDrawString.Get().SurfaceDraw( m_measure, s ) ? m_measure.Width : 0;
		}

		public override int Task( object o )
		{
			m_count = Math.Min( m_count + MES_SPEED, m_total );
			if( !b_draw ) {
				return 0;
			}
			int rest = m_count;
			int y = m_y;
			for( int i = 0; i < l_row.Count; i++ ) {
				int n = Math.Min( rest, l_row[ i ].Length );
				rest -= n;
				if( n != l_made[ i ] ) {
					string s = l_row[ i ].Substring( 0, n );
					CDrawString.MakeStringTexture( l_tex[ i ], s );
					CDrawString.MakeStringTexCloudy( l_tex_s[ i ], s, SHADOW_COL, SHADOW_LV );
					l_made[ i ] = n;
				}
				if( n > 0 ) {
					DrawTask.Draw( l_tex_s[ i ], m_x + ( SHADOW_LV >> 1 ), y + ( SHADOW_LV >> 1 ), Prio.MESSAGE_00S );
					DrawTask.Draw( l_tex[ i ], m_x, y, Prio.MESSAGE_00 );
				}
				y += CDrawString.Get().GetFontSize() + LINE_SPACE;
			}
			return 0;
		}

		public bool IsEnd()
		{
			return m_count >= m_total;
		}

		public void Skip()
		{
			m_count = m_total;
		}

		public void Clear()
		{
			for( int i = 0; i < l_row.Count; i++ ) {
				l_tex[ i ].Dispose();
				l_tex_s[ i ].Dispose();
			}
			l_row.Clear();
			l_tex.Clear();
			l_tex_s.Clear();
			l_made.Clear();
			m_count = 0;
			m_total = 0;
		}

		public void SetPos( int x, int y )
		{
			m_x = x;
			m_y = y;
		}

		public void SetLineMaxPixel( int w )
		{
			m_w = w;
		}

		public void DrawOnOff( bool b )
		{
			b_draw = b;
		}

		public bool GetDrawOnOff()
		{
			return b_draw;
		}

		// Each row of the message goes to the log under the name.
		public void RecordMessageLog( string name )
		{
			foreach( string s in l_row ) {
				CAb2System.GetMesLog().SetMessage( s, name );
			}
		}

		// Frees the row textures; rows still shown are made again when next drawn.
		public void MsgTexRelease()
		{
			for( int i = 0; i < l_row.Count; i++ ) {
				l_tex[ i ].Release();
				l_tex_s[ i ].Release();
				l_made[ i ] = 0;
			}
		}

		public sealed override void Dispose()
		{
			Clear();
			m_measure.Dispose();
		}
	}
}
