/*
 * Draws one texture as a scripted sprite whose position, alpha, scale and shake are animated over
 * time from the game timer. Most effects have a Start method that records the start time, a
 * duration and a target, and sets a state flag. Exec then runs every effect step once a frame,
 * writing offsets that Draw adds to the stored position, scale and alpha. The End methods
 * back-date the start time so that the next Exec finishes the effect. Move and fade shapes come
 * from a shared static table of easing functions, chosen separately for x, y and alpha.
 */
using System;
using Yanesdk.Draw;
using Yanesdk.Math;

namespace ab2 {
	public partial class ScriptDraw : IDisposable{
		/// <summary>
		/// Bits indexed by SD_STATE. Init sets only DRAW_ON, and the Start methods turn on MOVE,
		/// JUMP, SCALE or QUAKE until the matching Exec clears them.
		/// </summary>
		public BitFlag	m_state;
		public GlTexture	p_texture;
		protected	int	m_id;

		/// <summary>
		/// Stored position. The m_offset pair holds the in-progress displacement from move, jump
		/// and quake, and is added only at draw time.
		/// </summary>
		protected	float	m_x;
		protected	float	m_y;
		
		protected	float	m_offset_x;
		protected	float	m_offset_y;
		
		protected	Prio		m_prio;

		protected	int		m_alpha;
		protected	int		m_alpha_max;
		
		protected	int		m_start_time;
		protected	int		m_prg_time;
		/// <summary>
		/// Fade direction: negative fades alpha from m_alpha_max toward 0, positive fades it up,
		/// and 0 means no fade is running.
		/// </summary>
		protected	int		m_vec;

		protected 	int		m_move_x;
		protected 	int		m_move_y;
		protected 	int		m_move_time_s;
		protected 	int		m_move_time;
		/// <summary>
		/// Milliseconds added to the move's elapsed time, so SetExecPercent can skip a move ahead
		/// without changing its start.
		/// </summary>
		protected 	int		m_time_offset;
		
		protected 	int		m_jump_height;
		protected 	int		m_jump_s_time;
		protected 	int		m_jump_time;

		protected	int		m_quake_x;
		protected	int		m_quake_y;
		protected	int		m_quake_xc;
		protected	int		m_quake_yc;
		protected	int		m_quake_time;
		protected	int		m_quake_t_s;
		
		protected	float	m_scale;
		/// <summary>
		/// Per-frame scale increment built by ScaleExec and zeroed by Draw after use, so Exec and
		/// Draw must alternate once a frame or the increment piles up.
		/// </summary>
		protected 	float	m_scale_offset;
		/// <summary>
		/// Difference between the target scale and m_scale at ScaleStart. For example, going from
		/// 1.0 to 150 percent gives 0.5.
		/// </summary>
		protected 	float	m_scale_changed;
		protected 	int		m_scale_s_time;
		protected 	int		m_scale_time;
		
		protected	int		m_scroll;
		protected	int		m_scroll_time;

		/// <summary>
		/// Milliseconds for one full scroll wrap, set by SetScroll.
		/// </summary>
		protected	int		m_round_time;
		
		/// <summary>
		/// Indexes into a_t_pattern. The SetTransPattern methods store the SD_PTN value cast to
		/// int, so it must lie within the table's four entries.
		/// </summary>
		protected	int		m_trans_func_x;
		protected	int		m_trans_func_y;
		protected	int		m_trans_func_a;
		
		/// <summary>
		/// True only when this object created its texture, so only then does ReleaseTexture dispose
		/// it.
		/// </summary>
		protected	bool		b_new;
		
		/// <summary>
		/// Each function maps progress per (0 to 1) and a full amount src to the amount reached. At
		/// per 0.5 with src 100: Line gives 50, Squr 25, Root about 70.7 and Sin 100.
		/// </summary>
		static ScriptDraw() {
			a_t_pattern = new TransPattern[4];
			a_t_pattern[0] = new TransPattern(Line);
			a_t_pattern[1] = new TransPattern(Squr);
			a_t_pattern[2] = new TransPattern(Root);
			a_t_pattern[3] = new TransPattern(Sin);
		}
		
		
		/// <summary>
		/// The texture belongs to the caller and b_new stays false, so disposing this object
		/// releases the texture but does not dispose it.
		/// </summary>
		public ScriptDraw(GlTexture tex, Prio p) {
			p_texture = tex;
			b_new = false;
			m_trans_func_x = 0;
			m_trans_func_y = 0;
			m_trans_func_a = 0;

			Init(p);
		}
		/// <summary>
		/// Creates and loads its own texture and marks it as owned, so Dispose also disposes it.
		/// </summary>
		public ScriptDraw(string filename, Prio p){
			p_texture = new GlTexture();
			b_new = true;
			this.Load(filename);
			m_trans_func_x = 0;
			m_trans_func_y = 0;
			m_trans_func_a = 0;

			this.Init(p);
		}
		/// <summary>
		/// Leaves m_state unset, so Init must run before Draw or any Exec method reads the flags.
		/// </summary>
		public ScriptDraw() {
			m_trans_func_x = 0;
			m_trans_func_y = 0;
			m_trans_func_a = 0;
		}
		private void ReleaseTexture() {
			if(this.p_texture != null) {
				this.p_texture.Release();
			}
			if(b_new) {
				if(this.p_texture != null) {
					this.p_texture.Dispose();
				}
			}
		}
		
		public void PatternFuncInit() {
			m_trans_func_x = 0;
			m_trans_func_y = 0;
			m_trans_func_a = 0;
		}

		protected static float Line(float per,float src) {
			return (per * src);
		}
		
		protected static float Squr(float per,float src) {
			return per * per * src;
		}
		
		protected static float Root(float per,float src) {
			return (float)(Math.Sqrt((double)per) * (double)src);
		}

		/// <summary>
		/// Rises from 0 to src at per 0.5 and falls back to about 0 at per 1, so a move or fade
		/// using it ends near where it began.
		/// </summary>
		protected static float Sin(float per,float src) {
			return (float)(Math.Sin((double)(per * Math.PI)) * (double)src);
		}
		
		/// <summary>
		/// Also stops any running effect, because the flags are replaced with only DRAW_ON.
		/// </summary>
		public void Init(Prio p) {
			m_id = -1;
			m_x = 0;
			m_y = 0;
			m_offset_x = 0;
			m_offset_y = 0;
			m_prio = p;
			m_alpha = 255;
			m_alpha_max = 255;
			m_state = new BitFlag();
			m_state.On((int)SD_STATE.DRAW_ON);	//draw
			m_start_time = 0;
			m_prg_time = 0;
			m_vec = 0;
			m_scale = 1;
			m_scale_offset = 0;
			m_scroll = 0;
		}
		
		public void FadeStart(int time,int vec) {
			m_start_time = CAb2System.GetTimer().Time ;
			m_prg_time = time;
			m_vec = vec;
		}
		
		/// <summary>
		/// Returns 1 when no fade is set, -1 once a fade-out has passed its time, and otherwise 0
		/// after writing m_alpha. Example: time 1000, vec -1, Line, 250 ms elapsed gives per 0.25,
		/// flipped to 0.75, so alpha max 255 gives 191.
		/// </summary>
		public int FadeExec() {
			if(m_vec == 0) {
				return 1;
			}
			
			float per = 1;
			int prg_time;
			int work_time = CAb2System.GetTimer().Time - m_start_time;
			bool in_range = false;
			
			prg_time = m_prg_time;
			if(prg_time > 0) {
				per = (float)work_time / (float)prg_time;
				in_range = (per <= 1);
			}
			
			// Out of range also covers a time of 0 or less. A fade-out keeps m_vec and returns -1
			// on every later call, leaving alpha at its last value. A fade-in is snapped to per 1
			// and cleared.
			if(!in_range) {
				if(m_vec < 0) {
					return -1;
				}
				
				m_vec = 0;
				per = 1;
			}
			
			//変化幅（per）を決定
			if(m_vec < 0) {
				per = (float)(1 - per);
			}

			m_alpha = (int)(a_t_pattern[m_trans_func_a](per,(float)m_alpha_max));
			return 0;
		}
		
		/// <summary>
		/// Back-dates the start so the elapsed time exceeds the fade time by 1 ms and the next
		/// FadeExec finishes the fade. The other End methods work the same way.
		/// </summary>
		public void FadeEnd() {
			m_start_time = CAb2System.GetTimer().Time - m_prg_time - 1;
		}
		
		/// <summary>
		/// Order matters: JumpExec overwrites the vertical offset set by MoveExec, and QuakeExec
		/// overwrites the offset of each axis that has a nonzero amplitude.
		/// </summary>
		public void Exec() {
			this.MoveExec();
			this.FadeExec();
			this.JumpExec();
			this.ScaleExec();
			this.QuakeExec();
		}
		
		/// <summary>
		/// Keeps a scaled image centred. A texture 100 pixels wide at total scale 1.5 is 150 wide,
		/// so off_x is -25 and the image grows equally on both sides.
		/// </summary>
		public void Draw(int x,int y) {
			if(m_state.Get((int)SD_STATE.DRAW_ON)) {//描画
				float off_x = 0;
				float off_y = 0;
				if(m_scale_offset + m_scale != 1) {
					float width = (float)(p_texture.Width * (m_scale_offset + m_scale));
					float height = (float)(p_texture.Height * (m_scale_offset + m_scale));
					off_x = (float)((p_texture.Width - width) *0.5);
					off_y = (float)((p_texture.Height - height) * 0.5);
				}
				
				// The scroll path adds the centring shift but passes no scale and ignores
				// m_offset_x and m_offset_y.
				if(m_state.Get((int)SD_STATE.SCROLL)) {//画像スクロールの有無
					this.DrawScroll((int)off_x + x,(int)off_y + y);
				} else {
					DrawTask.Draw(p_texture,(int)(m_offset_x + m_x + off_x) + x,(int)(m_offset_y + m_y + off_y) + y,null,0,m_scale_offset + m_scale,0,0,m_prio,m_alpha);
				}
				m_scale_offset = 0;
			}
		}
		public virtual void Draw() {
			this.Draw(0,0);
		}
		/// <summary>
		/// Scrolls sideways at m_scroll pixels per second in two pieces: texture columns from work
		/// to the right edge at x, then columns 0 to work just after them. Example: width 200,
		/// speed 50, 1000 ms elapsed gives work 50, so 150 columns are drawn at x and 50 at x+150.
		/// </summary>
		public void DrawScroll(int x,int y) {
			Rect draw_rect;
			Size draw_size;
			int t = CAb2System.GetTimer().Time - m_scroll_time;
			// Rebases the start to the remainder of a full wrap so t stays bounded; this frame
			// still uses the unreduced t.
			if(t > m_round_time) {
				m_scroll_time = CAb2System.GetTimer().Time - t % m_round_time;
			}
			draw_size = new Size(p_texture.Width,p_texture.Height);
			int work = (int)((m_scroll / 1000.0f) * t)%(int)p_texture.Width;
			// The C# remainder keeps the sign, so a negative speed gives a negative work, which is
			// shifted here into 0 to width.
			if(work < 0) {
				work += (int)p_texture.Width;
			}
			float work2 = work;
			draw_rect = new Rect(work2,0,p_texture.Width,p_texture.Height);
			draw_size.Cx = p_texture.Width - work2;
			DrawTask.Draw(p_texture,(int)m_x + x,(int)m_y + y,draw_rect,draw_size,m_prio,m_alpha);
			
			Rect draw_rect2 = new Rect(0,draw_rect.Top,draw_rect.Left,draw_rect.Bottom);
			Size draw_size2 = new Size(work2,draw_size.Cy);
			DrawTask.Draw(p_texture,(int)m_x + (x + (int)draw_size.Cx),(int)m_y + y,draw_rect2,draw_size2,m_prio,m_alpha);

		}
		
		/// <summary>
		/// Turns an absolute target into the delta MoveStart expects, measured from the integer
		/// part of the current position.
		/// </summary>
		public void SetTargetStart(int x,int y,int t) {
			this.MoveStart(x-(int)m_x,y-(int)m_y,t);
		}
		
		public void MoveStart(int x,int y,int t) {
			m_move_x = x;
			m_move_y = y;
			m_move_time_s = CAb2System.GetTimer().Time;
			m_move_time = t;
			m_time_offset = 0;
			m_state.On((int)SD_STATE.MOVE);	//move
		}

		/// <summary>
		/// Example: delta 100, time 1000, Squr, 500 ms elapsed gives an offset of 0.25 × 100 = 25.
		/// At the end, the pattern's value at per 1 is added to m_x and the offset is cleared. A
		/// time of 0 finishes on the first call.
		/// </summary>
		public void MoveExec() {
			if(m_state.Get((int)SD_STATE.MOVE)){//move
				int work_time = CAb2System.GetTimer().Time - m_move_time_s + m_time_offset;
				int time = m_move_time;
				if(work_time >= time) {
					m_x += a_t_pattern[m_trans_func_x](1,(float)m_move_x);
					m_y += a_t_pattern[m_trans_func_y](1,(float)m_move_y);
					m_offset_x = 0;
					m_offset_y = 0;
					
					m_state.Off((int)SD_STATE.MOVE);
				} else {
					float per = (float)work_time / (float)time;
					m_offset_x = a_t_pattern[m_trans_func_x](per,(float)m_move_x);
					m_offset_y = a_t_pattern[m_trans_func_y](per,(float)m_move_y);
				}
			}
		}
		
		public void MoveEnd() {
			m_move_time_s = CAb2System.GetTimer().Time - m_move_time -1 ;
		}
		
		/// <summary>
		/// Can exceed 1 between the move's end and the MoveExec that clears MOVE.
		/// </summary>
		public float GetMovePercent() {
			if(!m_state.Get((int)SD_STATE.MOVE)) {
				return 0;
			}
			
			float work_time = CAb2System.GetTimer().Time - m_move_time_s + m_time_offset;

			return (work_time / (float)m_move_time);
		}
		
		/// <summary>
		/// Sets a running move to fraction per of its time, and makes fade, jump, quake and scale
		/// finish on the next Exec.
		/// </summary>
		public void SetExecPercent(float per) {
			if(m_state.Get((int)SD_STATE.MOVE)) { //move
				m_time_offset = (int)(m_move_time * per);
			}
			m_start_time = CAb2System.GetTimer().Time - m_prg_time - 1;	//fade
			m_jump_s_time = CAb2System.GetTimer().Time - m_jump_time - 1;	//Jump
			m_quake_t_s = CAb2System.GetTimer().Time - m_quake_time - 1;	//quake
			m_scale_s_time = CAb2System.GetTimer().Time - m_scale_time - 1;	//scale
		}
		
		public void JumpStart(int h,int t) {
			m_jump_height = h;
			m_jump_s_time = CAb2System.GetTimer().Time;
			m_jump_time = t;
			m_state.On((int)SD_STATE.JUMP);
		}
		
		/// <summary>
		/// seed maps elapsed time onto 0 to 255 for SinTable. The result is negated, so a positive
		/// height shifts toward smaller y.
		/// </summary>
		public void JumpExec() {
			if(m_state.Get((int)SD_STATE.JUMP)){ //jump
				int work_time = CAb2System.GetTimer().Time - m_jump_s_time;
				int time = m_jump_time;
				if(work_time >= time) {
					m_state.Off((int)SD_STATE.JUMP);
					m_offset_y = 0;
				} else {
					float seed = (float)(((float)work_time/(float)time)*255);
					SinTable sin = new SinTable();
					m_offset_y = -sin.Sin((int)seed,m_jump_height);
				}
			}
		}
		
		public void JumpEnd() {
			m_jump_s_time = CAb2System.GetTimer().Time - m_jump_time - 1;
		}
		
		public void ScaleStart(int s,int t) {
			m_scale_changed = (float)(s/100.0f) - m_scale;
			m_scale_s_time = CAb2System.GetTimer().Time;
			m_scale_time = t;
			m_state.On((int)SD_STATE.SCALE);
		}
		
		/// <summary>
		/// Adds this frame's partial change to m_scale_offset; at the end the full change goes into
		/// m_scale.
		/// </summary>
		public void ScaleExec() {
			if(m_state.Get((int)SD_STATE.SCALE)){ //scale
				int work_time = CAb2System.GetTimer().Time - m_scale_s_time;
				int time = m_scale_time;
				if(work_time >= time) {
					m_scale += m_scale_changed;
					m_state.Off((int)SD_STATE.SCALE);
				} else {
					float work_scale = m_scale_changed * ((float)work_time / (float)time);
					m_scale_offset += work_scale;
				}
			}
		}
		
		public void ScaleEnd() {
			m_scale_s_time = CAb2System.GetTimer().Time - m_scale_time - 1;
		}
		
		/// <summary>
		/// Amplitudes are in pixels and the counts are sine cycles over the time. For example, time
		/// 1000 and xcnt 4 give a 250 ms period, so 62 ms in, the x offset is close to x.
		/// </summary>
		public void QuakeStart(int x,int y,int xcnt,int ycnt,int time) {
			m_quake_x = x;
			m_quake_y = y;
			m_quake_xc = xcnt;
			m_quake_yc = ycnt;
			m_quake_time = time;
			m_quake_t_s = CAb2System.GetTimer().Time;
			m_state.On((int)SD_STATE.QUAKE);
		}
		
		public void QuakeExec() {
			if(m_state.Get((int)SD_STATE.QUAKE)){
				// A time of 0 or less never ends here, so that quake keeps going.
				if(m_quake_time > 0 && m_quake_time < (CAb2System.GetTimer().Time - m_quake_t_s)) {
					m_state.Off((int)SD_STATE.QUAKE);
					m_offset_x = 0;
					m_offset_y = 0;
					return;
				}

				int work;
				int wstime = CAb2System.GetTimer().Time - m_quake_t_s;
				
				// Counts of zero become 1 to avoid division by zero; a period is at least 1 ms, as
				// a time of zero (endless) or one smaller than the count gives none.
				if (m_quake_xc == 0) {
					m_quake_xc = 1;
				}
				if (m_quake_yc == 0) {
					m_quake_yc = 1;
				}
				int x_time = Math.Max(m_quake_time / m_quake_xc, 1);
				
				SinTable sin = new SinTable();
				work = m_quake_x;
				if (work != 0 && m_quake_xc != 0) {
					float a = (float)Math.Sin((wstime % x_time) / (float)x_time * Math.PI * 2);
					m_offset_x = work * a;
				}

				work = m_quake_y;
				// A zero amplitude leaves that axis's offset untouched, so a running move or jump
				// keeps its value there.
				if (work != 0 ) {
					int y_time = m_quake_yc;
					if(y_time != 0) {
						int y_time2 = Math.Max(m_quake_time / y_time, 1);
						float b = (float)Math.Sin((wstime%y_time2)/(float)y_time2 * Math.PI * 2);
						m_offset_y = work * b;
					}
				}
			}
		}
		
		public void QuakeEnd() {
			m_quake_t_s = CAb2System.GetTimer().Time - m_quake_time - 1;
		}
		
		/// <summary>
		/// True while the elapsed time is at most the fade time, whether or not a fade was started.
		/// </summary>
		public bool IsFade() {
			if(((CAb2System.GetTimer().Time - m_start_time) / (float)(m_prg_time))> 1) {
				return false;
			}
			return true;
		}
		
		public void SetScroll(int s) {
			m_state.On((int)SD_STATE.SCROLL);
			m_scroll = s;
			m_scroll_time = CAb2System.GetTimer().Time;
			// Milliseconds for the texture's width to pass at |s| pixels per second. For example,
			// width 200 at speed 50 gives 4000.
			m_round_time = (int)(p_texture.Width / (float)Math.Abs(s) * 1000.0);
		}
		
		public void SetPos(int x,int y) {
			m_x = x;
			m_y = y;
		}
		
		public int GetXPos() {
			return ((int)m_x);
		}
		
		public int GetYPos() {
			return ((int)m_y);
		}

		public unsafe void GetPos(int *x,int *y) {
			*x = (int)(m_x);
			*y = (int)(m_y);
		}
		
		public void SetAlpha(int a) {
			m_alpha = a;
		}
		
		public void SetAlphaMax(int a) {
			m_alpha_max = a;
		}
		
		public void SetPrio(Prio p) {
			m_prio = p;
		}
		
		public Prio GetPrio() {
			return m_prio;
		}
		
		public bool IsMove() {
			return m_state.Get((int)SD_STATE.MOVE);
		}
		
		public void SetId(int id) {
			m_id = id;
		}
		
		public int GetId() { 
			return m_id;
		}
		
		public int GetWidth() {
			return (int)p_texture.Width;
		}

		public int GetHeight() {
			return (int)p_texture.Height;
		}

		/// <summary>
		/// Includes the in-progress move, jump and quake offsets, unlike GetPos.
		/// </summary>
		public unsafe void GetMovePos(int* x,int* y) {
			*x = (int)(m_offset_x + m_x);
			*y = (int)(m_offset_y + m_y);
		}
		
		public string GetFileName() { 
			return (p_texture.FileName);
		}
		
		public void SetTransPatternX(SD_PTN n) {
			m_trans_func_x = (int)n;
		}
		
		public void SetTransPatternY(SD_PTN n) {
			m_trans_func_y = (int)n;
		}

		public void SetTransPatternA(SD_PTN n) {
			m_trans_func_a = (int)n;
		}
		
		protected static TransPattern[] a_t_pattern;
		
		public delegate float TransPattern(float per,float src);

		/// <summary>
		/// Releases the texture only when called from Dispose, and disposes it only when this
		/// object created it.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				this.ReleaseTexture();
			}
			
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
