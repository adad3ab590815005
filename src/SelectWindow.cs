/*
 * Builds and animates a framed choice window. Each added choice grows the window's width and
 * height in frame-tile units. OpenStart or CloseStart begins a timed open or close, and Exec
 * advances it and moves the cursor from mouse or pad. Draw renders the optional title, the tiled
 * frame, a stretched backing and the choices. Init clears the choices and size, and Dispose
 * releases the window's textures.
 */
using System;
using System.Collections.Generic;
using Yanesdk.Draw;

namespace ab2 {
    public class SelectWindow : IDisposable {

	protected static float H_RATE;
	protected static float V_RATE;
	protected static float S_RATE;
	protected static int W_TIME;

	protected enum Part {
		TL,
		TR,
		BL,
		BR,
		T,
		L,
		R,
		B,
		NUM
	}

	protected enum Title {
		NONE,
		LINE_1,
		LINE_2,
	}

	protected GlTexture[] a_frame;
	protected List<GlTexture> l_str_tex;
	protected List<int> l_num;
	protected GlTexture p_title_1;
	protected GlTexture p_title_2;
	protected GlTexture p_str_tex;
	protected GlTexture p_str_tex_s;
	protected GlTexture p_cursor;
	protected GlTexture p_back;
	protected int m_x;
	protected int m_y;
	protected int m_w;
	protected int m_h;
	protected int m_aw;
	protected int m_ah;
	protected Prio m_prio;
	protected int m_time_s;
	protected int m_time;
	protected int m_s_alpha;
	protected float m_t_rate;
	protected int m_title;
	protected int m_cursor;
	protected bool b_open;
	protected float m_rate;
	protected uint m_shdw_col;
	protected int m_shdw_lv;


	/// <summary>
	/// Creates the eight frame textures, the title, text and cursor textures, and a 4x4 backing
	/// surface whose 16 pixels all get one colour value; Draw stretches that backing over the
	/// window interior.
	/// </summary>
	public unsafe SelectWindow() {		
		a_frame = new GlTexture[8];
		for(int i=0;i<8;i++) 
			a_frame[i] = new GlTexture();

		l_str_tex = new List<GlTexture>();
		l_num = new List<int>();

		p_title_1 = new GlTexture();
		p_title_2 = new GlTexture();
		p_str_tex = new GlTexture();
		p_str_tex_s = new GlTexture();
		p_cursor = new GlTexture();

		p_back = new GlTexture();
		Surface s = new Surface();
		s.CreateDIB( 4, 4, true );
		uint* pp = (uint*)(void*)s.Pixels;
		uint n = 16;
		do {
		    *pp++ = 0x80000000;
		} while (--n > 0);
		p_back.SetSurface( s );
		s.Release();
		s.Dispose();

		m_x = 0;
		m_y = 0;
		m_w = 0;
		m_h = 0;
		m_prio = Prio.WINDOW_00;
		m_cursor = -1;
		m_shdw_col = 0;
		m_shdw_lv = 0;
		Init();
	}

	private void Destroy() {

		for(int i=0;i<8;i++)
			a_frame[i].Release();
		a_frame = null;

		foreach( GlTexture po in l_str_tex ) {
			po.Release();
			po.Dispose();
		}
		l_str_tex.Clear();

		l_num.Clear();

		p_title_1.Release();
		p_title_1.Dispose();

		p_title_2.Release();
		p_title_2.Dispose();

		p_str_tex.Release();
		p_str_tex.Dispose();

		p_str_tex_s.Release();
		p_str_tex_s.Dispose();

		p_cursor.Release();
		p_cursor.Dispose();

		p_back.Release();
		p_back.Dispose();

	}

	public virtual void Load() {
	}

	/// <summary>
	/// Releases and drops every choice texture and the optional numbers, then zeroes size,
	/// animation state and title style, while keeping the frame, title and cursor textures.
	/// </summary>
	public void Init() {

		foreach( GlTexture po in l_str_tex ) {
			po.Release();
			po.Dispose();
		}
		l_str_tex.Clear();

		l_num.Clear();

		m_time_s = -1;
		m_time = 1;
		m_x = 0;
		m_y = 0;
		m_w = 0;
		m_h = 0;
		m_aw = 0;
		m_ah = 0;
		m_title = (int)Title.NONE;
		m_t_rate = 0.0f;

		m_rate = 0.0f;
	}
	
	public void TitleSet( string s, int a ) {
		// The shadow texture is rebuilt only when a shadow level is already set, so SetShadowLv
		// must come before TitleSet.
		if( m_shdw_lv>0 ) {
			p_str_tex_s.Release();
			CDrawString.MakeStringTexCloudy( p_str_tex_s, s, m_shdw_col, m_shdw_lv );
		}
		p_str_tex.Release();
		CDrawString.MakeStringTexture( p_str_tex, s );
		// Only values 0 to 2 select a title style; any other value keeps the previous one.
		if( (Title.NONE<=(Title)a)&&((Title)a<=Title.LINE_2) )
		   m_title = a;
	}

	/// <summary>
	/// l_num stays aligned with the choice list only if every choice is added through this
	/// overload, because GetNumber indexes it by choice position.
	/// </summary>
	public void AddChoice( string s, int n ) {
		AddChoice(s);
		l_num.Add(n);
	}

	public void AddChoice( string s ) {
		GlTexture gs = new GlTexture();

		CDrawString.MakeStringTexture(gs, s);
		l_str_tex.Add(gs);

		// Width grows in whole top tiles and never shrinks here. With tiles 16 wide, m_w 5 and a
		// 100-wide string, 100 exceeds 80, so m_w becomes 6 + 1 = 7.
		if( gs.Width > (double)a_frame[(int)Part.T].Width*m_w ) {
			m_w = (int)(gs.Width/a_frame[(int)Part.T].Width)+1;
		}

		// Height is recomputed from all choices. Three 20-high choices with 16-high side tiles
		// give 60/16 = 3, plus 1, so 4 rows.
		float h = 0;
		foreach( GlTexture po in l_str_tex ) {
			h += po.Height;
		}
		m_h = (int)(h/a_frame[(int)Part.L].Height)+1;

	}

	public virtual void OpenStart( int t ) {
		m_time = t;
		m_time_s = CAb2System.GetTimer().Time;
		m_aw = 0;
		m_ah = 0;
		m_s_alpha = 0;
		m_t_rate = 0.0f;
		b_open = true;
		m_rate = 0.0f;
		m_cursor = -1;
	}

	public void OpenStart() {
		OpenStart( W_TIME );
	}

	public virtual void CloseStart( int t ) {
		// Reuses the open setup, then flags closing so that Exec runs the rate from 1 down to 0.
		OpenStart( t );
		b_open = false;
	}

	public void CloseStart() {
		CloseStart( W_TIME );
	}

	/// <summary>
	/// Runs the opening or closing over m_time: the width opens in the first H_RATE of it, the
	/// height in the next V_RATE, the choices fade in over S_RATE (closing runs it backwards).
	/// Once open, the cursor follows the mouse or the pad. True while moving or closed.
	/// </summary>
	public bool Exec() {
		float t = 1;
		if( m_time>0 ) {
			t = (float)(CAb2System.GetTimer().Time-m_time_s)/m_time;
			if( t>1 )
				t = 1;
		}
		m_rate = b_open ? t : 1-t;
		// Rate01 clamps each phase to the range 0 to 1. If H_RATE and V_RATE were both 0.25, an
		// m_rate of 0.375 would give full width and half height, and the choices would stay hidden
		// until m_rate passed 0.5.
		m_t_rate = Rate01( m_rate/H_RATE );
		m_aw = (int)(m_w*m_t_rate);
		m_ah = (int)(m_h*Rate01( (m_rate-H_RATE)/V_RATE ));
		m_s_alpha = (int)(255*Rate01( (m_rate-H_RATE-V_RATE)/S_RATE ));
		if( t<1 || !b_open )
			return true;

		// A choice under the mouse overrides pad input. Pressing up with no selection or on the
		// first choice wraps to the last, and pressing down on the last wraps to the first.
		int c = Collision( CMouseInput.Get().PosX(), CMouseInput.Get().PosY() );
		int n = l_str_tex.Count;
		if( c>=0 ) {
			m_cursor = c;
		} else if( CAb2System.GetJoyPad(0).Press(PB.U) ) {
			m_cursor = m_cursor<=0 ? n-1 : m_cursor-1;
		} else if( CAb2System.GetJoyPad(0).Press(PB.D) ) {
			m_cursor = m_cursor+1>=n ? 0 : m_cursor+1;
		}
		return false;
	}

	static float Rate01( float r ) {
		return r>=1 ? 1 : r>0 ? r : 0;
	}

	/// <summary>
	/// Nothing is drawn while m_rate is 0, which covers a window that has never been opened or has
	/// fully closed.
	/// </summary>
	public void Draw() {
		if( m_rate>0 ) {
			int x, y = 0, st_y = 0, al = (int)(m_t_rate*255);
			Size s = new Size(0,0), s2 = new Size(0,0);
			float w = 0, h = 0;
	
			x = (int)a_frame[(int)Part.T].Width * m_w + (int)a_frame[(int)Part.TR].Width;
			x = (int)a_frame[(int)Part.TL].Width + x;

			switch( (Title)m_title ) {
			case Title.LINE_1:
				// Centres the title banner over the full window width (left corner, m_w top tiles,
				// right corner) and places it just above m_y, with its height growing with the
				// horizontal open rate.
				x = m_x - (int)(p_title_1.Width-x)/2;
				y = m_y - (int)(p_title_1.Height);
				w = p_title_1.Width;
				h = p_title_1.Height;
				h *= m_t_rate;
				s.SetSize( w, h );
				DrawTask.Draw( p_title_1, x, y, null, s, m_prio );
				break;
			case Title.LINE_2:
				x = m_x - (int)(p_title_2.Width-x)/2;
				y = m_y - (int)(p_title_2.Height);
				w = p_title_2.Width;
				h = p_title_2.Height;
				h *= m_t_rate;
				s.SetSize( w, h );
				DrawTask.Draw( p_title_2, x, y, null, s, m_prio );
				break;
			}

			if( m_title!=(int)Title.NONE ) {
				// Centres the title string inside the banner. The shadow copy is drawn first,
				// offset by half the shadow level, so it sits behind the text.
				x = (int)(w-p_str_tex.Width)/2 + x;
				y = (int)(h-p_str_tex.Height)/2 + y;
				s2.SetSize( p_str_tex.Width, p_str_tex.Height*m_t_rate );
				if( m_shdw_lv>0 ) {
					int l = m_shdw_lv>>1;
					DrawTask.Draw( p_str_tex_s, l+x, l+y, null, s2, m_prio, al );
				}
				DrawTask.Draw( p_str_tex, x, y, null, s2, m_prio, al );
			}


			if( l_str_tex.Count>0 ) {
				
				//text window

				x = m_x;
				y = m_y;

				DrawTask.Draw( a_frame[(int)Part.TL], x, y, m_prio );
				x = (int)a_frame[(int)Part.TL].Width + x;
		
				// The top edge uses the animated width m_aw, so the frame widens tile by tile
				// while opening; x ends at the right-edge column.
				for(int i=0; i<m_aw; i++) {
					DrawTask.Draw( a_frame[(int)Part.T], x, y, m_prio );
					x = (int)a_frame[(int)Part.T].Width + x;
				}

				DrawTask.Draw( a_frame[(int)Part.TR], x, y, m_prio );
				y = (int)a_frame[(int)Part.TR].Height + y;

				for(int i=0; i<m_ah; i++) {
					DrawTask.Draw( a_frame[(int)Part.L], m_x, y, m_prio );
					DrawTask.Draw( a_frame[(int)Part.R], x, y, m_prio );
					y = (int)a_frame[(int)Part.L].Height + y;
				}

				DrawTask.Draw( a_frame[(int)Part.BL], m_x, y, m_prio );
				DrawTask.Draw( a_frame[(int)Part.BR], x, y, m_prio );

				// Bottom tiles are drawn right to left, starting one tile left of the bottom-right
				// corner, mirroring the top row.
				x -= (int)a_frame[(int)Part.B].Width;

				for(int i=0; i<m_aw; i++) {
					DrawTask.Draw( a_frame[(int)Part.B], x, y, m_prio );
					x -= (int)a_frame[(int)Part.B].Width;
				}

				//back

				x = (int)a_frame[(int)Part.TL].Width + m_x;
				y = (int)a_frame[(int)Part.TL].Height + m_y;
				w = a_frame[(int)Part.T].Width * m_aw;
				h = a_frame[(int)Part.L].Height * m_ah;

				DrawTask.Draw( p_back, x, y, null, new Size(w,h), m_prio );

				//choices

				for(int i=0; i<l_str_tex.Count; i++) {
					DrawTask.Draw( l_str_tex[i], x, y, m_prio, m_s_alpha );
					// Choices stack downward from the interior top, and the cursor row's y is kept
					// for the highlight, which spans the full width m_w rather than m_aw.
					if( i==m_cursor )
						st_y = y;
					y = (int)l_str_tex[i].Height + y;
				}

				if( m_cursor>=0 ) {
					s = new Size( a_frame[(int)Part.T].Width * m_w, l_str_tex[m_cursor].Height );
					x = (int)(a_frame[(int)Part.TL].Width + m_x);
					DrawTask.Draw( p_cursor, x, st_y, null, s, m_prio );
				}
			}
		}
	}

	/// <summary>
	/// Returns the index of the first choice row that strictly contains the point, using the full
	/// interior width and the same stacking as Draw. It returns -1 on a miss or on an edge.
	/// </summary>
	public int Collision( int x, int y ) {
		int c = -1;

		int w = (int)(a_frame[(int)Part.T].Width*m_w);
		int tx = (int)a_frame[(int)Part.TL].Width + m_x;
		int ty = (int)a_frame[(int)Part.TL].Height + m_y;

		for(int i=0; i<l_str_tex.Count; i++) {
			if( tx<x && x<tx+w && ty<y && y<(int)l_str_tex[i].Height+ty ) {
				c = i;
				break;
			}
			ty = (int)l_str_tex[i].Height + ty;
		}

		return c;
	}

	/// <summary>
	/// Reports the fully open size from m_w and m_h, ignoring the animation state.
	/// </summary>
	public unsafe void GetWindowSize( int* w, int* h ) {
		double aw = a_frame[(int)Part.T].Width * m_w;
		double dw = a_frame[(int)Part.TL].Width + aw;
		*w = (int)(a_frame[(int)Part.TR].Width + dw);

		double ah = a_frame[(int)Part.L].Height * m_h;
		double dh = a_frame[(int)Part.TL].Height + ah;
		*h = (int)(a_frame[(int)Part.BL].Height + dh);
	}

	public void SetPos( int x, int y ) {
		m_x = x;
		m_y = y;
	}

	public void SetSize( int w, int h ) {
		m_w = w;
		m_h = h;
	}

	public void SetPrio( Prio p ) {
		m_prio = p;
	}

	public void SetShadowCol( uint c ) {
		m_shdw_col = c;
	}

	public void SetShadowLv( int l ) {
		m_shdw_lv = l;
	}


	public int GetPosX() { return m_x; }
	public int GetPosY() { return m_y; }

	public int GetNumber( int n ) {
		return l_num[n];
	}

	public int GetCursor() {
		return m_cursor;
	}

	protected virtual void Dispose( bool a ) {
	    if( a ) 
	        Destroy();
	}

	public void Dispose() {
	    Dispose(true);
	    GC.SuppressFinalize(this);
	}
    }
}
