/*
 * Plays a line-based script that drives a scene of message windows, speaker names, backgrounds,
 * sound, screen shake, flashes and choices. Exec is meant to be called every frame: it runs
 * LineData entries through the a_comfunc delegate table, which CommandFuncInit fills, until a wait
 * bit in m_state stops it, and then it advances motion, fades, timers, the choice window and the
 * shake. Static fields let outside code ask for a file switch or a label jump, which the next Exec
 * call picks up. Exit tears down per-script objects so Init can load another file, while Dispose
 * releases the objects the player holds for its whole life.
 */
using System;
using System.Collections.Generic;
using Yanesdk.Draw;
using Yanesdk.Ytl;
using Yanesdk.Sound;
using Yanesdk.System;

namespace ab2
{

public abstract partial class ScriptPlayer : IDisposable
{
	//public
	public string				m_name;
	/// <summary>
	/// Last name shown in the left name window; LNameChange compares against it so an unchanged
	/// name is not redrawn.
	/// </summary>
	public string				m_name_l;
	public string				m_name_r;
	public string[]				a_scrpt_cmd;
	/// <summary>
	/// Every live draw object; fading-out entries stay here until DrawChangeExec removes them.
	/// </summary>
	public List<ScriptDraw>		l_draw;
	/// <summary>
	/// Bit flags read by Exec: bit 0 is set by InputWait, bit 1 is cleared once no transition runs,
	/// bit 2 drives QuakeExec, bit 3 is set by WaitStart, bit 4 by ColorToneReverse, bit 5 marks an
	/// open select window and bit 6 is set by SetWindowState.
	/// </summary>
	public BitFlag				m_state;
	public ScriptCamera			m_camera;
	public GlTexture			m_board;
	/// <summary>
	/// Flash windows left; FlashDraw decrements it each time a window of FLASH_TIME ticks expires.
	/// </summary>
	public int					m_flash_num;
	public int					m_flash_time;
	public bool					b_flash_draw;
	/// <summary>
	/// Command callbacks indexed by LineData.m_cmd; it must hold at least 48 entries before
	/// CommandFuncInit fills it.
	/// </summary>
	public CommandDivide[]		a_comfunc;
	/// <summary>
	/// Length in timer ticks of one flash on or off window.
	/// </summary>
	public const int FLASH_TIME = 50;


	//protected
	protected static int WIN_X;
	protected static int WIN_Y;
	protected static int WINL_X;
	protected static int WINL_Y;
	protected static int WINR_X;
	protected static int WINR_Y;
	protected static int M_X;
	protected static int M_Y;
	protected static int M_W;
	protected static int ML_X;
	protected static int ML_Y;
	protected static int ML_W;
	protected static int MR_X;
	protected static int MR_Y;
	protected static int MR_W;
	protected static int NWINL_X;
	protected static int NWINL_Y;
	protected static int NWINR_X;
	protected static int NWINR_Y;
	protected static int N_W;
	protected static int NL_X;
	protected static int NL_Y;
	protected static int NR_X;
	protected static int NR_Y;
	protected static int BG_SPACE_X;
	protected static int BG_SPACE_Y;
	protected static int DRAW_FADETIME;
	protected static int DRAW_L;
	protected static int DRAW_R;
	protected static int LINE_SPACE;
	protected static int CLC_WAIT_X;
	protected static int CLC_WAIT_Y;
	protected static int SHADOW_COL;
	protected static int SHADOW_LV;
	unsafe protected static sbyte *FILE_PATH;
	protected const int JUMP_DISABLE = -1;

	/// <summary>
	/// Parsed script lines; only the first m_line_num entries are read.
	/// </summary>
	protected LineData[]	a_line;
	protected int m_offset_x;
	protected int m_offset_y;
	/// <summary>
	/// Index of the next line Exec will run; label jumps and EventPlay rewrite it.
	/// </summary>
	protected int m_line_num;
	protected int m_line_count;
	protected int m_quake_lv_x;
	protected int m_quake_cnt_x;
	protected int m_quake_lv_y;
	protected int m_quake_cnt_y;
	/// <summary>
	/// Quake length in ticks, measured from m_quake_start; QuakeExec ends the shake once elapsed
	/// time exceeds it.
	/// </summary>
	protected int m_quake_time;
	protected int m_quake_start;
	/// <summary>
	/// Absolute timer value, not a duration: WaitStart stores now plus the wait.
	/// </summary>
	protected int m_wait_second;
	protected bool m_skip_flag;
	protected static string m_message_window_file;
	protected static string m_l_message_window_file;
	protected static string m_r_message_window_file;
	protected static string m_l_name_window_filename;
	protected static string m_r_name_window_filename;
	protected static string m_bg_head;
	protected static string m_chr_head;
	protected static string m_cutin_head;
	protected static string m_anim_head;
	protected static string m_click_wait_file;
	protected static SelectWindow p_select_window;
	protected static int m_win_alpha;
	unsafe public static sbyte *FILE_EXT;

	protected List<AnimObject> 	l_anim;
	protected Sound				m_voice;
	protected Dictionary<string, int>		p_dic;					// スクリプト内変数を管理
	protected Dictionary<string, WorkFunc>	p_func_dic;				// スクリプト内ワーク用関数を管理

	
	/// <summary>
	/// Full path of the script to load on the next reset, built by SetScriptFile.
	/// </summary>
	protected static string	m_filename		= "";
	/// <summary>
	/// Label that Exec jumps to on its next call; JUMP_DISABLE means no jump is pending.
	/// </summary>
	protected static int	m_jump_label	= JUMP_DISABLE;
	protected static bool	b_reset_switch	= false;
	protected static bool	b_event_mode	= false;


	public delegate void			CommandDivide( string str );
	public delegate void			WorkFunc( string arg );

	
	public ScriptPlayer()
	{
		// Only the state flags and the flash texture are created here; l_draw, l_anim, m_camera
		// and the dictionaries must be set up before Exec or Exit run.
		m_state = new BitFlag();
		m_board = new GlTexture();
		m_flash_num = 0;
		m_flash_time = 0;
	}


	/// <summary>
	/// Frees what the player keeps across script files: message textures, all particles, the state
	/// flags and the flash board.
	/// </summary>
	void ReleaseResources() {
		CAb2System.GetMessage().MsgTexRelease();
		ParticleCtrl.AllParticleKill();
		m_state?.Dispose();
		m_board?.Dispose();
	}


	protected abstract void EntryVariable();
	unsafe protected abstract int* GetVariable( string key );
	protected abstract void EntryFunc();


	/**********/
	// 解放
	/**********/
	public virtual void Exit()
	{
		// Tears down per-script objects only, leaving m_state and m_board alive so Init can reuse
		// the player.
		m_voice?.Dispose();
		for( int i = 0; i < m_line_num; i++ ) {
			a_line[i]?.Dispose();
		}
		a_line = null;
		foreach( var draw in l_draw ) {
			draw?.Dispose();
		}
		l_draw.Clear();
		foreach( var anim in l_anim ) {
			anim?.Dispose();
		}
		l_anim.Clear();
		m_camera?.Dispose();
		a_comfunc = null;
		p_dic.Clear();
		p_func_dic.Clear();
		a_scrpt_cmd = null;
		// Drops any shake offset left by QuakeExec so the next scene is not drawn displaced.
		DrawTask.SetOffset( 0, 0 );
		b_event_mode = false;
	}

	
	/**********/
	// コマンドテーブル作成
	/**********/
	public void CommandFuncInit()
	{
		// Index order is the script's command numbering: LabelJump looks for m_cmd 32 (LabelCheck)
		// and SearchEventCommand for 45 (EventPlay).
		a_comfunc[ 0 ] = NameChange;
		a_comfunc[ 1 ] = LNameChange;
		a_comfunc[ 2 ] = RNameChange;
		a_comfunc[ 3 ] = DrawAdd;
		a_comfunc[ 4 ] = SetPos;
		a_comfunc[ 5 ] = SetPriority;
		a_comfunc[ 6 ] = PlayVoice;
		a_comfunc[ 7 ] = InputWait;
		a_comfunc[ 8 ] = DrawDel;
		a_comfunc[ 9 ] = DrawBg;
		a_comfunc[ 10 ] = PlayBgm;
		a_comfunc[ 11 ] = PlaySe;
		a_comfunc[ 12 ] = TransitionStart;
		a_comfunc[ 13 ] = MessageClear;
		a_comfunc[ 14 ] = WindowSwitch;
		a_comfunc[ 15 ] = WindowChange;
		a_comfunc[ 16 ] = MsgQuakeStart;
		a_comfunc[ 17 ] = QuakeStart;
		a_comfunc[ 18 ] = MoveStart;
		a_comfunc[ 19 ] = PosChange;
		a_comfunc[ 20 ] = JumpStart;
		a_comfunc[ 21 ] = StepStart;
		a_comfunc[ 22 ] = WalkInStart;
		a_comfunc[ 23 ] = WalkOutStart;
		a_comfunc[ 24 ] = ScaleStart;
		a_comfunc[ 25 ] = WaitStart;
		a_comfunc[ 26 ] = TransitionWait;
		a_comfunc[ 27 ] = NextFileInit;
		a_comfunc[ 28 ] = AnimAdd;
		a_comfunc[ 29 ] = ColorToneReverse;
		a_comfunc[ 30 ] = ColorToneRestore;
		a_comfunc[ 31 ] = CameraMove;
		a_comfunc[ 32 ] = LabelCheck;
		a_comfunc[ 33 ] = LabelJump;
		a_comfunc[ 34 ] = Select;
		a_comfunc[ 35 ] = Flag;
		a_comfunc[ 36 ] = Variable;
		a_comfunc[ 37 ] = VarCheck;
		a_comfunc[ 38 ] = VarDisplay;
		a_comfunc[ 39 ] = CallFunction;
		a_comfunc[ 40 ] = Flash;
		a_comfunc[ 41 ] = CutIn;
		a_comfunc[ 42 ] = CutOut;
		a_comfunc[ 43 ] = Particle;
		a_comfunc[ 44 ] = ParticleKill;
		a_comfunc[ 45 ] = EventPlay;
		a_comfunc[ 46 ] = Effect;
		a_comfunc[ 47 ] = ErrorCode;
	}
	

	/**********/
	// ウェイト解除
	/**********/
	public void WaitRelease()
	{
		// Releases the input wait only once the message is fully shown and no transition is
		// pending (bit 1 off); it then clears the text, stops the voice and hides the click-wait
		// icon.
		if( (CAb2System.GetMessage().IsEnd()) ) {
			if( !m_state.Get( 1 ) && m_state.Get( 0 ) ) {
				m_state.Off( 0 );
				CAb2System.GetMessage().Clear();
				m_voice.Stop();
				ClickWaitIconOnOff( false );
			}
		}
	}

	
	/**********/
	// スキップ処理
	/**********/
	public void FastForward()
	{
		CAb2System.GetMessage().Skip();
	}


	/**********/
	// 実行
	/**********/
	public virtual bool Exec()
	{
		//ファイル切り替え
		if( b_reset_switch ) {
			// The flag is cleared before reloading so a failed Init does not retry every frame; on
			// failure Exec returns false and the script ends.
			b_reset_switch = false;
			Exit();
			if( !Init( m_filename ) ) {
				return false;
			}
		}

		//ラベルジャンプ
		if( m_jump_label != JUMP_DISABLE ) {
			// A jump requested by a choice in the previous frame lands here, before any line runs.
			LabelJump();
			m_jump_label = JUMP_DISABLE;
		}

		if( !m_state.Get( 0 ) ) {							// イベント待ち
			for( ; ; ) {
				// Stops at an interval wait, a transition or an open choice; these bits are
				// cleared later in this method or by the tasks they wait on.
				if( m_state.Get( 3 ) || m_state.Get( 1 ) || m_state.Get( 5 ) ) {
					break;
				}
				if( m_line_count >= m_line_num ) {
					break;
				}
				LineData a = a_line[ m_line_count ];
				// m_cmd -1 marks a text line that is sent to the message box with the current
				// speaker name.
				if( a.m_cmd != -1 ) {
					CommandExec();
				} else {
					CAb2System.GetMessage().SetMessage( a.m_str, m_name );
				}
				// The line count advances after the command returns, so commands that rewrite
				// m_line_count must allow for this increment.
				m_line_count++;
				// Checked after the increment, so a wait command's own line is consumed and the
				// next frame resumes after it.
				if( m_state.Get( 0 ) ) {
					break;
				}
			}
		}

		if( m_state.Get( 1 ) ) {								// トランジション待ち
			if( !TransitionTask.IsTrans() ) {
				m_state.Off( 1 );
			}
		}

		if( m_state.Get( 0 ) && (CAb2System.GetMessage().IsEnd()) && m_state.Get( 6 ) ) {	// メッセージ表示中でクリックウェイト中ならウェイトアイコン表示
			ClickWaitIconOnOff( true );
		}

		ShiftExec();									// 移動処理

		if( m_state.Get( 3 ) ) {								// インターバル待ち
			// The wait ends on the first frame where the timer has passed m_wait_second, e.g.
			// WaitStart(100) at time 500 clears bit 3 at time 501.
			int t = CAb2System.GetTimer().Time;
			if( m_wait_second < t ) {
				m_state.Off( 3 );
			}
		}

		if( m_state.Get( 5 ) ) {								// 選択肢表示中
			// The choice is handled only once the window's own Exec returns false; a negative
			// collision index means nothing picked yet.
			if( !p_select_window.Exec() ) {
				int n = SelectWindowCollision();
				if( n >= 0 ) {
					// The jump is only queued; it happens at the start of the next Exec call.
					m_jump_label = n;
					m_state.Off( 5 );
					p_select_window.Init();
				}
			}
		}

		if( m_state.Get( 2 ) ) {							// 画面揺れ
			QuakeExec();
		} else {
			m_offset_x = 0;
			m_offset_y = 0;
		}
		// Skip sets this flag, and it lasts only until the end of the current frame.
		m_skip_flag = false;

		// The script ends only when nothing is waiting and every line has run.
		if( !m_state.Get( 0 ) && !m_state.Get( 3 ) && !m_state.Get( 1 ) && !m_state.Get( 5 ) && m_line_count >= m_line_num ) {	// スクリプト終了
			return false;
		}

		return true;
	}


	/**********/
	// 描画コマンド処理
	/**********/
	public void DrawChangeExec()
	{
		// Walks backwards so removing an entry does not shift the ones not yet visited; FadeExec
		// returning -1 marks a finished fade-out.
		for( int i = l_draw.Count - 1; i >= 0; i-- ) {
			switch( l_draw[ i ].FadeExec() ) {
			case -1:
				l_draw[ i ]?.Dispose();
				l_draw.Remove( l_draw[ i ] );
				break;

			default:
				break;
			}
		}
	}


	/**********/
	// スクリプト内コマンド処理
	/**********/
	public void CommandExec()
	{
		LineData n = a_line[ m_line_count ];
		// Dispatches the current line's argument string to the callback at index m_cmd; a_comfunc
		// must already be filled.
		a_comfunc[ n.m_cmd ]( n.m_str );
	}


	/**********/
	// メッセージウィンドウ切り替え
	/**********/
	public void WindowSwitch( bool b )
	{
		bool set_msg = false;
		bool set_name_flag = false;
		foreach( var a in l_draw ) {
			if( a.m_state.Get( (int)SD_STATE.MWIN ) ) {
				if( b ) {
					a.m_state.On( (int)SD_STATE.DRAW_ON );
				} else {
					a.m_state.Off( (int)SD_STATE.DRAW_ON );
				}
				// Keeps the message text's visibility in step with its window background.
				CAb2System.GetMessage().DrawOnOff( a.m_state.Get( (int)SD_STATE.DRAW_ON ) );
				set_msg = true;
			} else if( a.m_state.Get( (int)SD_STATE.NAME_WIN_L, (int)SD_STATE.NAME_R ) ) {
				if( b ) {
					a.m_state.On( (int)SD_STATE.DRAW_ON );
				} else {
					a.m_state.Off( (int)SD_STATE.DRAW_ON );
				}
				set_name_flag = true;
			}
		}
		if( !set_msg ) {
			WindowInit( m_message_window_file, WIN_X, WIN_Y, m_win_alpha, DRAW_FADETIME );
		}
		if( !set_name_flag ) {
			NameLInit();
		}
	}


	public void WindowSwitch( string str ) {
		bool set_msg = false;
		bool set_name_flag = false;
		// An argument beginning with '0' hides the windows and one beginning with '1' shows them;
		// any other argument, or none, toggles each window's current state.
		if( ((str != null) && (!str.Equals( string.Empty ))) ) {
			str = str.Trim();
			if( str[ 0 ] == '0' ) {
				WindowSwitch( false );
				return;
			}
			if( str[ 0 ] == '1' ) {
				WindowSwitch( true );
				return;
			}
		}
		foreach( var a in l_draw ) {
			if( a.m_state.Get( (int)SD_STATE.MWIN ) ) {
				if( a.m_state.Get( (int)SD_STATE.DRAW_ON ) ) {
					a.m_state.Off( (int)SD_STATE.DRAW_ON );
				} else {
					a.m_state.On( (int)SD_STATE.DRAW_ON );
				}
				CAb2System.GetMessage().DrawOnOff( a.m_state.Get( (int)SD_STATE.DRAW_ON ) );
				set_msg = true;
			} else if( a.m_state.Get( (int)SD_STATE.NAME_WIN_L, (int)SD_STATE.NAME_R ) ) {
				if( a.m_state.Get( (int)SD_STATE.DRAW_ON ) ) {
					a.m_state.Off( (int)SD_STATE.DRAW_ON );
				} else {
					a.m_state.On( (int)SD_STATE.DRAW_ON );
				}
				set_name_flag = true;
			}
		}
		if( !set_msg ) {
			WindowInit( m_message_window_file, WIN_X, WIN_Y, m_win_alpha, DRAW_FADETIME );
		}
		if( !set_name_flag ) {
			NameLInit();
		}
	}


	/**********/
	// メッセージウィンドウ描画設定
	/**********/
	public void WindowInit( string file, int x, int y, int a, int time )
	{
		// The new draw is flagged MWIN so WindowSwitch and later deletes can find it, and it fades
		// in from zero up to alpha a over time ticks.
		ScriptDraw scriptDraw = new ScriptDraw( file, Prio.WINDOW_00 );
		scriptDraw.SetPos( x, y );
		scriptDraw.m_state.On( (int)SD_STATE.MWIN );
		scriptDraw.SetAlphaMax( a );
		scriptDraw.FadeStart( time, 1 );
		l_draw.Add( scriptDraw );
	}


	/**********/
	// ウィンドウ変更コマンドコールバック
	/**********/
	public void WindowChange( string str )
	{
		// An empty argument selects the centre window; only the first character is read, so "left"
		// acts as 'l'.
		if( str.Equals( string.Empty ) ) {
			str = "c";
		} else {
			str = str.Trim();
		}
		// Old images fade out in half the usual time, e.g. 30 ticks becomes 15, matching the new
		// window's fade-in; an unknown letter leaves no window.
		Delete( SD_STATE.DRAW_NUM, DRAW_FADETIME >> 1 );	// 全画像描画削除

		switch( str[ 0 ] ) {
		case 'c':	// センターウィンドウ
			WindowInit( m_message_window_file, WIN_X, WIN_Y, m_win_alpha, DRAW_FADETIME >> 1 );
			CAb2System.GetMessage().SetPos( M_X, M_Y );
			CAb2System.GetMessage().SetLineMaxPixel( M_W );
			break;
		case 'l':	// レフトウィンドウ
			WindowInit( m_l_message_window_file, WINL_X, WINL_Y, m_win_alpha, DRAW_FADETIME >> 1 );
			CAb2System.GetMessage().SetPos( ML_X, ML_Y );
			CAb2System.GetMessage().SetLineMaxPixel( ML_W );
			break;
		case 'r':	// ライトウィンドウ
			WindowInit( m_r_message_window_file, WINR_X, WINR_Y, m_win_alpha, DRAW_FADETIME >> 1 );
			CAb2System.GetMessage().SetPos( MR_X, MR_Y );
			CAb2System.GetMessage().SetLineMaxPixel( MR_W );
			break;
		}

	}


	/**********/
	// 左用名前窓描画初期化
	/**********/
	public void NameLInit()
	{
		// A null file name means no left name window is used.
		if( m_l_name_window_filename != null ) {
			ScriptDraw scriptDraw = new ScriptDraw( m_l_name_window_filename, Prio.WINDOW_00 );
			scriptDraw.SetPos( NWINL_X, NWINL_Y );
			scriptDraw.m_state.On( (int)SD_STATE.NAME_WIN_L );
			scriptDraw.SetAlphaMax( m_win_alpha );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}


	/**********/
	// 右用名前窓描画初期化
	/**********/
	public void NameRInit()
	{
		if( m_r_name_window_filename != null ) {
			ScriptDraw scriptDraw = new ScriptDraw( m_r_name_window_filename, Prio.WINDOW_00 );
			scriptDraw.SetPos( NWINR_X, NWINR_Y );
			scriptDraw.m_state.On( (int)SD_STATE.NAME_WIN_R );
			scriptDraw.SetAlphaMax( m_win_alpha );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}


	/**********/
	// スキップ
	/**********/
	public void Skip()
	{
		// Does nothing while the message is hidden; otherwise finishes the text or releases the
		// wait, and forces every movement, camera move and transition to its end.
		if( CAb2System.GetMessage().GetDrawOnOff() )  {
			//メッセージ入りきってたら解除
			if( CAb2System.GetMessage().IsEnd() ) {
				WaitRelease();
			} else {
				CAb2System.GetMessage().Skip();
			}
			foreach( var d in l_draw ) {
				d.SetExecPercent( 1f );
			}
			DrawTask.SetOffset( 0, 0 );
			m_camera.Skip();
			if( TransitionTask.IsTrans() ) {
				TransitionTask.Skip();
			}
			m_skip_flag = true;
		}
	}

	public void InputForward()
	{
		// One input either finishes typing out the message or, if it is already complete, releases
		// the wait.
		if( (CAb2System.GetMessage().IsEnd()) ) {//メッセージを入れきったかチェック
			WaitRelease();
		} else {
			CAb2System.GetMessage().Skip();
		}
	}

	/**********/
	// 指定フラグを持ったスクリプト描画がいるかチェック
	/**********/
	public bool IsScriptDraw( SD_STATE s )
	{
		// Searches draws first and then animations; the first match of either kind returns true.
		foreach ( var a in l_draw ) {
			if( a.m_state.Get( (int)s ) ) {
				return true;
			}
		}
		int i = l_anim.Count;
		while( --i >= 0 ) {
			if( l_anim[ i ].m_state.Get( (int)s ) ) {
				return true;
			}
		}
		return false;
	}


	/**********/
	// 指定フラグを持ったスクリプト描画のファイル名取得
	/**********/
	public string GetDrawFileName( SD_STATE s )
	{
		foreach( var a in l_draw ) {
			if( a.m_state.Get( (int)s ) ) {
				// Returns the file of the first matching draw only; animations are not searched.
				return a.GetFileName();
			}
		}
		return null;
	}


	/**********/
	// ファイル名比較
	/**********/
	public bool IsAgreeFileName( string f1, string f2 )
	{
		// Splits on '/' and '_' and compares the third piece, e.g. "a/b_c" gives "c"; both names
		// need at least three pieces.
		string[] f1split = f1.Split( '/', '_' );
		string[] f2split = f2.Split( '/', '_' );
		return string.Compare( f1split[ 2 ], f2split[ 2 ] ) == 0;
	}


	/**********/
	// 背景描画コマンドコールバック
	/**********/
	public virtual void DrawBg( string str )
	{
		if( !str.Equals( string.Empty ) ) {
			// Keeps the raw argument so the current background command can be read back later.
			a_scrpt_cmd[ 0 ] = str;
			string[] a = str.Split( ',' );
			for( int i = 0; i < a.Length; i++ ) {
				a[ i ] = a[ i ].Trim();
			}
			int j = 0;
			if( a.Length >= 2 ) {
				j = CAb2System.StrToVal( a[ 1 ] );
			}
			ScriptDraw scriptDraw = new ScriptDraw( m_bg_head + a[ 0 ], Prio.BG_01 );
			// "name" or "name,0" replaces the main background, placed at minus the margin;
			// "name,1" replaces the extra layer at the origin.
			if( j == 0 ) {
				Delete( SD_STATE.BG, DRAW_FADETIME );
				scriptDraw.m_state.On( (int)SD_STATE.BG );
				scriptDraw.SetPos( -BG_SPACE_X, -BG_SPACE_Y );
			} else {
				Delete( SD_STATE.BG_OPT, DRAW_FADETIME );
				scriptDraw.m_state.On( (int)SD_STATE.BG_OPT );
				scriptDraw.SetPos( 0, 0 );
			}
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}
	

	/**********/
	// 描画削除
	/**********/
	public void Delete( SD_STATE s, int t )
	{
		// Matching draws are removed at once while a transition is pending, otherwise they fade
		// out over t ticks and lose flag s so later lookups skip them.
		bool has_draw = false;
		for( int i = l_draw.Count - 1; i >= 0; i-- ) {
			if( l_draw[ i ].m_state.Get( (int)s ) ) {
				if( m_state.Get( 1 ) ) {
					l_draw[ i ]?.Dispose();
					l_draw.Remove( l_draw[ i ] );
				} else {
					l_draw[ i ].FadeStart( t, -1 );
					l_draw[ i ].m_state.Off( (int)s );
				}
				has_draw = true;
			}
		}
		// Animations with flag s are removed only when no draw had it.
		if( has_draw ) {
			return;
		}
		for( int j = l_anim.Count - 1; j >= 0; j-- ) {
			if( l_anim[ j ].m_state.Get( (int)s ) ) {
				l_anim[ j ]?.Dispose();
				l_anim.Remove( l_anim[ j ] );
			}
		}
	}

	public void Delete( SD_STATE s )
	{
		Delete( s, DRAW_FADETIME );
	}
	

	/**********/
	// 指定行ジャンプ処理
	/**********/
	public void LabelJump( int no )
	{
		// Sets the pending label just for this jump and clears it again, so Exec will not repeat
		// the jump.
		m_jump_label = no;
		LabelJump();
		m_jump_label = JUMP_DISABLE;
	}
	public void LabelJump()
	{
		for( int i = 0; i < m_line_num; i++ ) {
			LineData a = a_line[ i ];
			// Takes the first LabelCheck line whose label matches; with no match the current line
			// is kept.
			if( a.m_cmd == 32 && a.m_label == m_jump_label ) {
				m_line_count = i;
				break;
			}
		}
	}


	/**********/
	// "cmd,str" を分割して引数テーブルへ格納
	/**********/
	unsafe public static void String2SplitVal( int* arg, int n, string str )
	{
		// Splits on ',' and '=', e.g. "3,10=5" with n 2 stores 3 and 10; slots past the parsed
		// count are left unchanged, and arg must hold n ints.
		string[] f = str.Split( ',', '=' );
		for( int i = 0; i < n && i < f.Length; i++ ) {
			arg[ i ] = CAb2System.StrToVal( f[ i ] );
		}
	}


	/**********/
	// SDの名前変更
	/**********/
	public void NameChange( string str )
	{
		// Sets the speaker name used for messages and also redraws the left name window.
		m_name = str;
		LNameChange( str );
	}


	//画面揺れ実行
	public void QuakeExec()
	{
		if( m_state.Get( 2 ) ) {
			// A shake with a positive time ends once elapsed ticks exceed it, and the offsets are
			// reset so nothing stays shifted.
			if( m_quake_time > 0 && m_quake_time < CAb2System.GetTimer().Time - m_quake_start ) {
				m_state.Off( 2 );
				m_offset_x = 0;
				m_offset_y = 0;
				DrawTask.SetOffset( 0, 0 );
			} else {
				int offsety;
				int offsetx;
				int period_x;
				int period_y;
				int elapsed = CAb2System.GetTimer().Time - m_quake_start;
				// A count of zero is treated as one so the period division below cannot divide by
				// zero.
				if( m_quake_cnt_x == 0 ) {
					m_quake_cnt_x = 1;
				}
				if( m_quake_cnt_y == 0 ) {
					m_quake_cnt_y = 1;
				}
				// Period per swing in ticks; e.g. time 600 with count 3 gives 200, so at 250 ticks
				// elapsed the angle is 50/200 of a full turn and the offset is lv_x * sin(pi/2) =
				// lv_x. The period is at least 1, as a time of zero (endless) or one smaller than the
				// count gives none.
				period_x = Math.Max( m_quake_time / m_quake_cnt_x, 1 );
				float angle_x = (float)(elapsed % period_x) / period_x * 6.28318548f;
				offsetx = (int)( m_quake_lv_x * (double)(float)Math.Sin( angle_x ) );
				m_offset_x = offsetx;
				period_y = Math.Max( m_quake_time / m_quake_cnt_y, 1 );
				float angle_y = (float)( elapsed % period_y ) / period_y * 6.28318548f;
				offsety = (int)( m_quake_lv_y * (double)(float)Math.Sin( angle_y ) );
				m_offset_y = offsety;
				DrawTask.SetOffset( offsetx, offsety );
			}
		}
	}


	//画面揺れ終了
	public void QuakeEnd()
	{
		m_state.Off( 2 );
		m_offset_x = 0;
		m_offset_y = 0;
		DrawTask.SetOffset( 0, 0 );
	}


	//画面白フラッシュ
	public void FlashDraw()
	{
		// While the current window of FLASH_TIME ticks lasts, the white board covers the screen if
		// this window is an on window.
		if( CAb2System.GetTimer().Time - m_flash_time <= FLASH_TIME ) {
			if( b_flash_draw ) {
				Size size = new Size( 800f, 600f );
				DrawTask.Draw( m_board, 0, 0, null, size, Prio.FRONT_END );
			}
		} else {
			// Each expired window decrements the count and, while it stays positive, starts a new
			// window with the on state flipped; a count of 3 gives two flips.
			m_flash_num--;
			if( m_flash_num > 0 ) {
				m_flash_time = CAb2System.GetTimer().Time;
				b_flash_draw = !b_flash_draw;
			}
		}
	}


	/**********/
	// クリックウェイトアイコンの表示非表示変更
	/**********/
	public void ClickWaitIconOnOff( bool b )
	{
		// Only the first animation flagged CLICK_WAIT is changed.
		foreach( var d in l_anim ) {
			if( d.m_state.Get( (int)SD_STATE.CLICK_WAIT ) ) {
				if( b ) {
					d.m_state.On( (int)SD_STATE.DRAW_ON );
				} else {
					d.m_state.Off( (int)SD_STATE.DRAW_ON );
				}
				break;
			}
		}
	}


	/**********/
	// アニメーションオブジェクトのポーズ設定
	/**********/
	public void AnimPause( bool b )
	{
		if( b ) {
			foreach( var a in l_anim ) {
				a.Pause();
			}
		} else {
			foreach( var a in l_anim ) {
				a.Play();
			}
		}
	}


	/**********/
	// カラートーン反転
	/**********/
	public void ColorToneReverse( string s ) {
		m_state.On( 4 );
	}

	public void ColorToneRestore( string s ) {
		m_state.Off( 4 );
	}

	public bool IsWait()
	{
		return m_state.Get( 0 );
	}

	public LineData[] GetLineData()
	{
		return a_line;
	}

	public int GetNowLineCount()
	{
		return m_line_count;
	}

	public void SetNowLineCount( int c )
	{
		m_line_count = c;
	}

	//trueで表示、falseで非表示
	public void SetWindowState( bool b )
	{
		if( b ) {
			m_state.On( 6 );
		} else {
			m_state.Off( 6 );
		}
	}


	/**********/
	// スクリプトファイルを設定
	/**********/
	unsafe public static void SetScriptFile(sbyte* file)
	{
		string m, a;
		// A name without a dot gets FILE_EXT appended; FILE_PATH is always put in front, so "op"
		// becomes path + "op" + extension.
		if( new string( file ).IndexOf( '.' ) >= 0 ) {
			m_filename = new string( file );
		} else {
			m = new string( FILE_EXT );
			m_filename = new string( file );
			m_filename += m;
		}
		a = new string( FILE_PATH );
		m_filename = m_filename.Insert( 0, a );
	}


	/**********/
	// ジャンプラベルを設定
	/**********/
	public static void SetJumpLabel( int no )
	{
		m_jump_label = no;
	}


	/**********/
	// ワークをリセット
	/**********/
	public static void SetResetFlag()
	{
		// Exit and Init run at the start of the next Exec, not here.
		b_reset_switch = true;
	}

	public static void SetEventModeFlag()
	{
		b_event_mode = true;
	}


	/**********/
	// メッセージウィンドウの背景画像のアルファを設定
	/**********/
	public static void SetWindowAlpha( int a )
	{
		m_win_alpha = a;
	}

	public static int GetWindowAlpha()
	{
		return m_win_alpha;
	}


	/**********/
	// 画面揺れしているかを返す
	/**********/
	public bool IsQuake()
	{
		return m_state.Get( 2 );
	}


	/**********/
	// 左用名前窓描画初期化
	/**********/
	protected void LNameChange( string str )
	{
		m_name = str;
		// Redraws only when the name differs from the one shown.
		if( string.Compare( m_name_l, str ) != 0 ) {
			m_name_l = str;
			Delete( SD_STATE.NAME_L, DRAW_FADETIME );
			// Width is estimated as font size times character count, e.g. size 16 and 5 characters
			// give 80.
			int text_w = CDrawString.Get().GetFontSize() * str.Length;
			GlTexture shadowTexture = new GlTexture();
			// The shadow texture is drawn under the text at MESSAGE_00S priority.
			CDrawString.MakeStringTexCloudy( shadowTexture, str, (uint)SHADOW_COL, SHADOW_LV );
			ScriptDraw shadowDraw = new ScriptDraw( shadowTexture, Prio.MESSAGE_00S );
			int shadow_off = SHADOW_LV >> 1;
			// Subtraction binds before the shift, so with N_W 200 and width 80 the text starts 60
			// pixels in and the shadow another SHADOW_LV/2 right and down.
			int shadow_x = ( N_W - text_w >> 1 ) + ( SHADOW_LV >> 1 );
			shadowDraw.SetPos( NWINL_X + shadow_x, NL_Y + shadow_off );
			shadowDraw.m_state.On( (int)SD_STATE.NAME_L );
			shadowDraw.SetAlphaMax( 255 );
			shadowDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( shadowDraw );
			GlTexture glTexture = new GlTexture();
			CDrawString.Get().SetFontColor( 255, 255, 255 );
			CDrawString.MakeStringTexture( glTexture, str );
			ScriptDraw scriptDraw = new ScriptDraw( glTexture, Prio.MESSAGE_00 );
			int x = N_W - text_w >> 1;
			scriptDraw.SetPos( NWINL_X + x, NL_Y );
			scriptDraw.m_state.On( (int)SD_STATE.NAME_L );
			scriptDraw.SetAlphaMax( 255 );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}


	/**********/
	// 右用名前窓描画初期化
	/**********/
	protected void RNameChange( string str )
	{
		m_name = str;
		if( string.Compare( m_name_r, str ) != 0 ) {
			m_name_r = str;
			Delete( SD_STATE.NAME_R, DRAW_FADETIME );
			GlTexture glTexture = new GlTexture();
			CDrawString.Get().SetFontColor( 255, 255, 255 );
			CDrawString.MakeStringTexture( glTexture, str );
			ScriptDraw scriptDraw = new ScriptDraw( glTexture, Prio.WINDOW_01 );
			int text_w = CDrawString.Get().GetFontSize() * str.Length;
			// Centres the text in N_W; unlike the left name, no shadow is drawn and NR_X is the
			// base.
			int x = ( N_W >> 1 ) - ( text_w >> 1 );
			scriptDraw.SetPos( NR_X + x, NR_Y );
			scriptDraw.m_state.On( (int)SD_STATE.NAME_R );
			scriptDraw.SetAlphaMax( 255 );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}
	

	/**********/
	// 効果音再生処理
	/**********/
	protected void PlaySe( string str )
	{
		if( !str.Equals( string.Empty ) ) {
			// "l=5" loops sound 5, "s=5" stops it, and a plain "5" plays it once; any other first
			// letter falls to the plain case.
			string[] a = str.Split( '=' );
			if( !a[ 0 ].Equals( string.Empty ) ) {
				switch( a[ 0 ][ 0 ] ) {
				case 'l':
					CPlaySound.Get().PlaySe( CAb2System.StrToVal( a[ 1 ] ), -1 );
					break;
				case 's':
					CPlaySound.Get().StopSe( CAb2System.StrToVal( a[ 1 ] ) );
					break;
				default:
					CPlaySound.Get().PlaySe( CAb2System.StrToVal( a[ 0 ] ) );
					break;
				}
			}
		}
	}


	/**********/
	// BGM 再生処理
	/**********/
	protected virtual void PlayBgm( string str )
	{
		if( !str.Equals( string.Empty ) ) {
			string[] a = str.Split( '=' );
			if( !a[ 0 ].Equals( string.Empty ) ) {
				// "s=n" fades the music out using n; any other argument is read as a track number
				// to play.
				if( a[ 0 ][ 0 ] == 's' ) {
					CPlaySound.Get().FadeoutBgm( CAb2System.StrToVal( a[ 1 ] ) );
				} else {
					CPlaySound.Get().PlayBgmWait( CAb2System.StrToVal( a[ 0 ] ) );
				}
			}
		}
	}


	/**********/
	// ウェイト処理
	/**********/
	protected void InputWait( string str )
	{
		// Bit 0 makes Exec stop running lines after this one until WaitRelease clears it.
		m_state.On( 0 );
		CAb2System.GetMessage().RecordMessageLog( m_name );
		CAb2System.GetMesLog().SetMessage( null, null );
	}


	/**********/
	// トランジション終了
	/**********/
	protected void TransitionEnd()
	{
		m_state.Off( 1 );
	}
	

	/**********/
	// 移動処理
	/**********/
	protected void ShiftExec()
	{
		m_camera.Exec();									// カメラ
		// Removes finished fade-outs before the per-item updates below.
		DrawChangeExec();									// 表示物の入れ替え
		foreach( var item in l_draw ) {
			item.MoveExec();
			item.FadeExec();
			item.JumpExec();
			item.ScaleExec();
			item.QuakeExec();
		}
		foreach( var item in l_anim ) {
			item.Exec();
		}
	}


	/**********/
	// インターバルウェイト
	/**********/
	protected void WaitStart( int time )
	{
		// Stores the end time, not the duration; Exec and WaitExec compare it with the timer.
		m_wait_second = CAb2System.GetTimer().Time + time;
		m_state.On( 3 );
	}


	protected void TransitionWait( string str )
	{
	}


	/**********/
	// インターバルウェイト実行
	/**********/
	protected void WaitExec()
	{
		if( m_state.Get( 3 ) ) {
			if( m_wait_second < CAb2System.GetTimer().Time ) {
				m_state.Off( 3 );
			}
		}
	}


	/**********/
	// スクリプトファイル切り替え
	/**********/
	protected void NextFileInit( string str )
	{
		// Loads the named script in place of the current one.
		Exit();
		Init( str );
		// Exec increments the line count after this command returns; this decrement cancels that
		// increment.
		m_line_count--;
	}
	

	/**********/
	// 全てのメッセージを消去
	/**********/
	protected void MessageClear( string str )
	{
		// Clears the speaker name too, so following text lines are shown without one.
		m_name = "";
		CAb2System.GetMessage().Clear();
	}
	

	/**********/
	// ラベルチェック
	/**********/
	protected void LabelCheck( string str )
	{
	}
	

	/**********/
	// パーティクルを全て消去
	/**********/
	protected void ParticleKill( string str )
	{
		ParticleCtrl.AllParticleKill();
	}


	/**********/
	// イベント再生
	/**********/
	protected void EventPlay( string str )
	{
		// Outside event mode the command does nothing; inside it, moving to the end makes Exec
		// finish the script.
		if (b_event_mode) {
			m_line_count = m_line_num;
		}
	}


	protected void ErrorCode( string str )
	{
	}


	/**********/
	// クリックウェイトアイコンが表示中か判定
	/**********/
	protected bool IsClickWaitIconDrawState()
	{
		foreach( var item in l_anim ) {
			if ( item.m_state.Get( (int)SD_STATE.CLICK_WAIT ) ) {
				// Reports the draw state of the first CLICK_WAIT animation; with none, the icon
				// counts as hidden.
				return item.m_state.Get( (int)SD_STATE.DRAW_ON );
			}
		}
		return false;
	}


	/**********/
	// イベントコマンドを検索
	/**********/
	protected int SearchEventCommand( int s )
	{
		int n = s;
		// Returns the index of the first EventPlay line from s on, or s itself when there is none.
		for( int i = s; i < m_line_num; i++ ) {
			if( a_line[ i ].m_cmd == 45 ) {
				n = i;
				break;
			}
		}
		return n;
	}


	unsafe protected void GetStandPos( SD_STATE s, int* x, int* y, int w )
	{
		// Sets only *x, centred on a stand point by subtracting half the width w; *y is untouched
		// and other states leave *x unchanged.
		switch( s ) {
		case SD_STATE.A:
			//left visible character
			*x = DRAW_L - (w>>1);
			break;
		case SD_STATE.B:
			//middle visible character
			*x = 400 - (w>>1);
			break;
		case SD_STATE.C:
			//right visible character
			*x = DRAW_R - (w>>1);
			break;
		}
	}
	

	/**********/
	// パーティクルコマンドのコールバックダミー
	/**********/
	protected virtual void Particle( string str )
	{
	}
	

	/**********/
	// 関数呼び出しコマンドのコールバック
	/**********/
	protected virtual void CallFunction( string str )
	{
	}


	/**********/
	// 指定フラグを持ったスクリプト描画を返す
	/**********/
	protected ScriptDraw GetSDFlag( SD_STATE s )
	{
		// Returns the first draw carrying flag s, or null.
		foreach( var a in l_draw ) {
			if( a.m_state.Get( (int)s ) ) {
			    return a;
			}
		}
		return null;
	}


	/// <summary>
	/// Releases resources only on the explicit path where a is true.
	/// </summary>
	protected virtual void Dispose( bool a ) {
		if( a ) {
			ReleaseResources();
		}
	}

	
	/// <summary>
	/// Suppresses finalization since the resources were released here.
	/// </summary>
	public void Dispose() {
		Dispose( true );
		GC.SuppressFinalize( this );
	}

	
}//ScriptPlayer

}//ab2
