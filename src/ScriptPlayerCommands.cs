using System;
using Yanesdk.Draw;

namespace ab2
{

public abstract partial class ScriptPlayer
{
	protected static string m_effect_head;


	/**********/
	// 引数の分割 (DrawBg と同じく ',' で区切り前後の空白を除く)
	/**********/
	static string[] SplitArgs( string str )
	{
		string[] a = str.Split( ',' );
		for( int i = 0; i < a.Length; i++ ) {
			a[ i ] = a[ i ].Trim();
		}
		return a;
	}

	// The number at a[i], or def when the argument is missing.
	static int Arg( string[] a, int i, int def )
	{
		return a.Length > i ? CAb2System.StrToVal( a[ i ] ) : def;
	}

	// Character places: 'l' left (A), 'c' centre (B), 'r' right (C).
	static SD_STATE PosOf( string s )
	{
		switch( s[ 0 ] ) {
		case 'l':
			return SD_STATE.A;
		case 'r':
			return SD_STATE.C;
		default:
			return SD_STATE.B;
		}
	}


	/**********/
	// キャラクター描画コマンドコールバック
	/**********/
	// @DrawAdd file,l|c|r : the character image stands at its place, fading in; the one there fades
	// out. The same character (a new face) keeps the place's position and layer.
	protected unsafe void DrawAdd( string str )
	{
		if( !str.Equals( string.Empty ) ) {
			string[] a = SplitArgs( str );
			SD_STATE s = PosOf( a.Length >= 2 ? a[ 1 ] : "c" );
			a_scrpt_cmd[ (int)s ] = str;
			ScriptDraw scriptDraw = new ScriptDraw( m_chr_head + a[ 0 ], Prio.CHAR_00 );
			int x = 0;
			int y = 600 - scriptDraw.GetHeight();
			GetStandPos( s, &x, &y, scriptDraw.GetWidth() );
			if( IsScriptDraw( s ) && IsAgreeFileName( GetDrawFileName( s ), m_chr_head + a[ 0 ] ) ) {
				GetSDFlag( s ).GetPos( &x, &y );
				scriptDraw.SetPrio( GetSDFlag( s ).GetPrio() );
			}
			Delete( s, DRAW_FADETIME );
			scriptDraw.m_state.On( (int)s );
			scriptDraw.SetPos( x, y );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}

	// @DrawDel l|c|r|n : the character at the place (or the animation of slot n) fades out.
	protected void DrawDel( string str )
	{
		if( !str.Equals( string.Empty ) ) {
			str = str.Trim();
			SD_STATE s = char.IsDigit( str[ 0 ] ) ? SD_STATE.ANIM_0 + CAb2System.StrToVal( str ) : PosOf( str );
			a_scrpt_cmd[ (int)s ] = null;
			Delete( s, DRAW_FADETIME );
		}
	}

	// @SetPos l|c|r,x,y : the character's top left corner.
	protected void SetPos( string str )
	{
		string[] a = SplitArgs( str );
		GetSDFlag( PosOf( a[ 0 ] ) )?.SetPos( Arg( a, 1, 0 ), Arg( a, 2, 0 ) );
	}

	// @SetPriority l|c|r,0|1 : the character's layer, 1 in front of 0.
	protected void SetPriority( string str )
	{
		string[] a = SplitArgs( str );
		GetSDFlag( PosOf( a[ 0 ] ) )?.SetPrio( Arg( a, 1, 0 ) == 0 ? Prio.CHAR_00 : Prio.CHAR_01 );
	}


	/**********/
	// ボイス再生
	/**********/
	// @PlayVoice file : a voice file (path from the game folder); a click stops it.
	protected void PlayVoice( string str )
	{
		CPlaySound.Get().PlayVoice( m_voice, str.Trim(), -1 );
	}


	/**********/
	// トランジション開始 (終わるまでスクリプトは止まる)
	/**********/
	// @TransitionStart rule,time[,vague] : the screen as last shown is erased through the rule image.
	protected void TransitionStart( string str )
	{
		string[] a = SplitArgs( str );
		TransitionTask.Start( a[ 0 ], Arg( a, 1, DRAW_FADETIME ), Arg( a, 2, 0 ) );
		m_state.On( 1 );
	}


	/**********/
	// 画面揺れ
	/**********/
	// @MsgQuakeStart x,y,xcnt,ycnt,time : the message window and its name plates shake.
	protected unsafe void MsgQuakeStart( string str )
	{
		int* v = stackalloc int[ 5 ];
		String2SplitVal( v, 5, str );
		foreach( var d in l_draw ) {
			if( d.m_state.Get( (int)SD_STATE.MWIN, (int)SD_STATE.NAME_R ) ) {
				d.QuakeStart( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ], v[ 4 ] );
			}
		}
	}

	// @QuakeStart x,y,xcnt,ycnt,time : the whole screen shakes xcnt/ycnt times by x/y pixels.
	protected unsafe void QuakeStart( string str )
	{
		int* v = stackalloc int[ 5 ];
		String2SplitVal( v, 5, str );
		m_quake_lv_x = v[ 0 ];
		m_quake_lv_y = v[ 1 ];
		m_quake_cnt_x = v[ 2 ];
		m_quake_cnt_y = v[ 3 ];
		m_quake_time = v[ 4 ];
		m_quake_start = CAb2System.GetTimer().Time;
		m_state.On( 2 );
	}


	/**********/
	// キャラクターの動き
	/**********/
	// @MoveStart l|c|r,x,y,time : the character moves by x,y.
	protected void MoveStart( string str )
	{
		string[] a = SplitArgs( str );
		ScriptDraw d = GetSDFlag( PosOf( a[ 0 ] ) );
		if( d != null ) {
			d.PatternFuncInit();
			d.MoveStart( Arg( a, 1, 0 ), Arg( a, 2, 0 ), Arg( a, 3, DRAW_FADETIME ) );
		}
	}

	// @PosChange from,to[,time] : the character moves to the other place and becomes its character.
	protected unsafe void PosChange( string str )
	{
		string[] a = SplitArgs( str );
		SD_STATE s = PosOf( a[ 0 ] );
		SD_STATE t = PosOf( a[ 1 ] );
		ScriptDraw d = GetSDFlag( s );
		if( d != null ) {
			d.m_state.Off( (int)s );
			Delete( t, DRAW_FADETIME );
			d.m_state.On( (int)t );
			int x = 0;
			int y = d.GetYPos();
			GetStandPos( t, &x, &y, d.GetWidth() );
			d.PatternFuncInit();
			d.SetTargetStart( x, y, Arg( a, 2, DRAW_FADETIME ) );
			string f = SplitArgs( a_scrpt_cmd[ (int)s ] )[ 0 ];
			a_scrpt_cmd[ (int)s ] = null;
			a_scrpt_cmd[ (int)t ] = f + "," + a[ 1 ];
		}
	}

	// @JumpStart l|c|r,height,time
	protected void JumpStart( string str )
	{
		string[] a = SplitArgs( str );
		GetSDFlag( PosOf( a[ 0 ] ) )?.JumpStart( Arg( a, 1, 0 ), Arg( a, 2, DRAW_FADETIME ) );
	}

	// @StepStart l|c|r[,height,time] : a short hop that lands where it started.
	protected void StepStart( string str )
	{
		string[] a = SplitArgs( str );
		ScriptDraw d = GetSDFlag( PosOf( a[ 0 ] ) );
		if( d != null ) {
			d.PatternFuncInit();
			d.SetTransPatternY( SD_PTN.SIN );
			d.MoveStart( 0, -Arg( a, 1, 16 ), Arg( a, 2, 200 ) );
		}
	}

	// @WalkInStart file,l|c|r[,time] : the character comes in from the screen edge (from the right
	// to r, else from the left) to its place, fading in.
	protected void WalkInStart( string str )
	{
		string[] a = SplitArgs( str );
		SD_STATE s = PosOf( a.Length >= 2 ? a[ 1 ] : "c" );
		DrawAdd( str );
		ScriptDraw d = GetSDFlag( s );
		int x = d.GetXPos();
		int sx = s == SD_STATE.C ? 800 : -d.GetWidth();
		int t = Arg( a, 2, DRAW_FADETIME );
		d.SetPos( sx, d.GetYPos() );
		d.SetTransPatternX( SD_PTN.ROOT );
		d.MoveStart( x - sx, 0, t );
		d.FadeStart( t, 1 );
	}

	// @WalkOutStart l|c|r[,time] : the character leaves toward the screen edge (left from l, else
	// right), fading out.
	protected void WalkOutStart( string str )
	{
		string[] a = SplitArgs( str );
		SD_STATE s = PosOf( a[ 0 ] );
		ScriptDraw d = GetSDFlag( s );
		if( d != null ) {
			int t = Arg( a, 1, DRAW_FADETIME );
			d.PatternFuncInit();
			d.SetTransPatternX( SD_PTN.SQUR );
			d.SetTargetStart( s == SD_STATE.A ? -d.GetWidth() : 800, d.GetYPos(), t );
			a_scrpt_cmd[ (int)s ] = null;
			Delete( s, t );
		}
	}

	// @ScaleStart l|c|r,percent,time : the character grows or shrinks about its centre.
	protected void ScaleStart( string str )
	{
		string[] a = SplitArgs( str );
		GetSDFlag( PosOf( a[ 0 ] ) )?.ScaleStart( Arg( a, 1, 100 ), Arg( a, 2, DRAW_FADETIME ) );
	}


	/**********/
	// アニメーション
	/**********/
	// @AnimAdd file,n[,x,y,motion] : the animation file plays its motion in slot n (0..7) at x,y.
	protected void AnimAdd( string str )
	{
		string[] a = SplitArgs( str );
		SD_STATE s = SD_STATE.ANIM_0 + Arg( a, 1, 0 );
		Delete( s );
		AnimObject anim = new AnimObject();
		anim.Load( m_anim_head + a[ 0 ] );
		anim.AddPart( Arg( a, 4, 0 ) );
		anim.SetPos( Arg( a, 2, 0 ), Arg( a, 3, 0 ) );
		anim.m_state.On( (int)s );
		anim.m_state.On( (int)SD_STATE.DRAW_ON );
		anim.Play();
		l_anim.Add( anim );
	}


	/**********/
	// カメラ移動
	/**********/
	// @CameraMove x,y,time : the view pans to x,y; nearer layers move further.
	protected unsafe void CameraMove( string str )
	{
		int* v = stackalloc int[ 3 ];
		v[ 2 ] = DRAW_FADETIME;
		String2SplitVal( v, 3, str );
		m_camera.Move( v[ 0 ], v[ 1 ], v[ 2 ] );
	}


	/**********/
	// 画面白フラッシュ開始
	/**********/
	// @Flash [n] : the screen flashes white n times (1 by default).
	protected void Flash( string str )
	{
		Surface s = DrawTask.CreateWhiteSurface();
		m_board.SetSurface( s );
		s.Dispose();
		// FlashDraw shows and hides the board by turns, one phase a count.
		m_flash_num = ( str.Equals( string.Empty ) ? 1 : CAb2System.StrToVal( str ) ) * 2 - 1;
		m_flash_time = CAb2System.GetTimer().Time;
		b_flash_draw = true;
	}


	/**********/
	// カットイン / エフェクト
	/**********/
	// @CutIn file[,x,y] : the cut-in image fades in over the scene (centred by default).
	protected void CutIn( string str )
	{
		ImageAdd( m_cutin_head, str, SD_STATE.CUT_IN );
	}

	// @CutOut : the cut-in fades out.
	protected void CutOut( string str )
	{
		Delete( SD_STATE.CUT_IN, DRAW_FADETIME );
	}

	// @Effect file[,x,y] : the effect image fades in over the scene; @Effect alone removes it.
	protected void Effect( string str )
	{
		ImageAdd( m_effect_head, str, SD_STATE.EFFECT );
	}

	// Replaces the image carrying flag s by head+file at x,y; an empty argument only removes it.
	void ImageAdd( string head, string str, SD_STATE s )
	{
		Delete( s, DRAW_FADETIME );
		if( !str.Equals( string.Empty ) ) {
			string[] a = SplitArgs( str );
			ScriptDraw scriptDraw = new ScriptDraw( head + a[ 0 ], Prio.CUT_IN_00 );
			scriptDraw.m_state.On( (int)s );
			scriptDraw.SetPos( Arg( a, 1, 400 - ( scriptDraw.GetWidth() >> 1 ) ), Arg( a, 2, 300 - ( scriptDraw.GetHeight() >> 1 ) ) );
			scriptDraw.FadeStart( DRAW_FADETIME, 1 );
			l_draw.Add( scriptDraw );
		}
	}

}//ScriptPlayer

}//ab2
