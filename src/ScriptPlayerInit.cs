using System;
using System.Collections.Generic;
using System.Text;
using Yanesdk.Sound;
using Yanesdk.System;

namespace ab2
{

public abstract partial class ScriptPlayer
{
	/**********/
	// 初期化 (スクリプトファイル読み込み)
	/**********/
	// Creates what Exit releases, then reads the script: UTF-8, one LineData a non-empty line.
	// "@Name args" runs the command whose method is named Name (ErrorCode when there is none);
	// any other line is message text. False when the file cannot be read, leaving an empty
	// script that Exec ends at once.
	public bool Init( string file )
	{
		l_draw = new List<ScriptDraw>();
		l_anim = new List<AnimObject>();
		p_dic = new Dictionary<string, int>();
		p_func_dic = new Dictionary<string, WorkFunc>();
		a_comfunc = new CommandDivide[ 48 ];
		CommandFuncInit();
		a_scrpt_cmd = new string[ (int)SD_STATE.DRAW_NUM ];
		m_camera = new ScriptCamera();
		m_voice = new Sound();
		// The name plates went with l_draw, so the next name is drawn again.
		m_name_l = null;
		m_name_r = null;
		EntryVariable();
		EntryFunc();

		if( m_click_wait_file != null ) {
			AnimObject icon = new AnimObject();
			icon.Load( m_click_wait_file );
			icon.AddPart( 0 );
			icon.SetPos( CLC_WAIT_X, CLC_WAIT_Y );
			icon.m_state.On( (int)SD_STATE.CLICK_WAIT );		// shown by ClickWaitIconOnOff (bit 21)
			icon.Play();
			l_anim.Add( icon );
		}

		a_line = new LineData[ 0 ];
		m_line_num = 0;
		m_line_count = 0;
		byte[] data = FileSys.Read( file );
		if( data == null ) {
			return false;
		}
		int error = CommandIndex( "ErrorCode" );
		List<LineData> lines = new List<LineData>();
		foreach( string raw in Encoding.UTF8.GetString( data ).TrimStart( '\uFEFF' ).Split( '\n' ) ) {
			string s = raw.TrimEnd( '\r' );
			string t = s.Trim();
			if( t.Length == 0 ) {
				continue;
			}
			LineData d = new LineData();
			d.m_cmd = -1;
			d.m_str = s;
			if( t[ 0 ] == '@' ) {
				int sp = t.IndexOfAny( new char[]{ ' ', '\t' } );
				string name = sp < 0 ? t.Substring( 1 ) : t.Substring( 1, sp - 1 );
				d.m_str = sp < 0 ? string.Empty : t.Substring( sp + 1 ).Trim();
				d.m_cmd = CommandIndex( name );
				if( d.m_cmd < 0 ) {
					d.m_cmd = error;
				}
				if( name == "LabelCheck" && d.m_str.Length > 0 ) {
					d.m_label = CAb2System.StrToVal( d.m_str );
				}
			}
			lines.Add( d );
		}
		a_line = lines.ToArray();
		m_line_num = a_line.Length;
		return true;
	}

	// Index in a_comfunc of the command whose method is named name, or -1.
	int CommandIndex( string name )
	{
		for( int i = 0; i < a_comfunc.Length; i++ ) {
			if( a_comfunc[ i ].Method.Name == name ) {
				return i;
			}
		}
		return -1;
	}


	/**********/
	// 描画 (毎フレーム)
	/**********/
	// Queues everything the script shows: each ScriptDraw at its layer moved by the camera (the
	// quake reaches the screen through DrawTask.SetOffset), the shown animations (bit 21), the
	// choice window, the flash, the reversed tone and the particle layers.
	public unsafe void Draw()
	{
		int x, y;
		foreach( var d in l_draw ) {
			x = 0;
			y = 0;
			m_camera.GetPos( &x, &y, d.GetPrio() );
			d.Draw( x, y );
		}
		foreach( var a in l_anim ) {
			if( a.m_state.Get( (int)SD_STATE.DRAW_ON ) ) {
				a.Draw();
			}
		}
		p_select_window.Draw();
		if( m_flash_num > 0 ) {
			FlashDraw();
		}
		if( m_state.Get( 4 ) ) {
			DrawTask.SetBlend( Blend.REVERSE );
		}
		CallParticleDraw.AddDrawTask( ParticleCtrl.Prio.PRIO_00, Prio.OBJ_3D_00 );
		CallParticleDraw.AddDrawTask( ParticleCtrl.Prio.PRIO_01, Prio.OBJ_3D_01 );
		CallParticleDraw.AddDrawTask( ParticleCtrl.Prio.PRIO_02, Prio.OBJ_3D_02 );
	}


	/**********/
	// インターバルウェイト / ラベルジャンプ (文字列引数)
	/**********/
	// @WaitStart ms
	protected void WaitStart( string str )
	{
		WaitStart( CAb2System.StrToVal( str ) );
	}

	// @LabelJump n : goes on after the line "@LabelCheck n".
	public void LabelJump( string str )
	{
		LabelJump( CAb2System.StrToVal( str ) );
	}


	/**********/
	// 選択肢
	/**********/
	// @Select text=label,text=label[,...] : an item without "=" is the title.
	public unsafe void Select( string str )
	{
		p_select_window.Init();
		foreach( string item in str.Split( ',' ) ) {
			string[] a = item.Split( '=' );
			if( a.Length >= 2 ) {
				p_select_window.AddChoice( a[ 0 ].Trim(), CAb2System.StrToVal( a[ 1 ] ) );
			} else {
				p_select_window.TitleSet( a[ 0 ].Trim(), 1 );
			}
		}
		int w, h;
		p_select_window.GetWindowSize( &w, &h );
		p_select_window.SetPos( 400 - ( w >> 1 ), 300 - ( h >> 1 ) );
		p_select_window.OpenStart();
		m_state.On( 5 );
	}

	// The label of the choice clicked, or of the pad cursor's choice on B0; else -1.
	public int SelectWindowCollision()
	{
		int n = p_select_window.Collision( CMouseInput.Get().PosX(), CMouseInput.Get().PosY() );
		if( n >= 0 && CMouseInput.Get().Press( MB.L ) ) {
			return p_select_window.GetNumber( n );
		}
		n = p_select_window.GetCursor();
		if( n >= 0 && CAb2System.GetJoyPad( 0 ).Press( PB.B0 ) ) {
			return p_select_window.GetNumber( n );
		}
		return -1;
	}


	/**********/
	// 変数
	/**********/
	// @Flag name[,0|1] : sets the variable to 1 (or to the value given).
	public unsafe void Flag( string str )
	{
		string[] a = str.Split( ',', '=' );
		int* v = GetVariable( a[ 0 ].Trim() );
		if( v != null ) {
			*v = a.Length >= 2 ? CAb2System.StrToVal( a[ 1 ] ) : 1;
		}
	}

	// @Variable name=n | name+=n | name-=n
	public unsafe void Variable( string str )
	{
		int i = str.IndexOf( '=' );
		if( i <= 0 ) {
			return;
		}
		string name = str.Substring( 0, i ).Trim();
		char op = name[ name.Length - 1 ];
		if( op == '+' || op == '-' ) {
			name = name.Substring( 0, name.Length - 1 ).Trim();
		}
		int* v = GetVariable( name );
		if( v == null ) {
			return;
		}
		int n = CAb2System.StrToVal( str.Substring( i + 1 ).Trim() );
		if( op == '+' ) {
			*v += n;
		} else if( op == '-' ) {
			*v -= n;
		} else {
			*v = n;
		}
	}

	// @VarCheck name=n,label : jumps to the label when the variable holds n.
	public unsafe void VarCheck( string str )
	{
		string[] a = str.Split( ',', '=' );
		int* v = GetVariable( a[ 0 ].Trim() );
		if( v != null && a.Length >= 3 && *v == CAb2System.StrToVal( a[ 1 ] ) ) {
			LabelJump( a[ 2 ] );
		}
	}

	// @VarDisplay name : the value as message text under the current speaker.
	public unsafe void VarDisplay( string str )
	{
		int* v = GetVariable( str.Trim() );
		if( v != null ) {
			CAb2System.GetMessage().SetMessage( ( *v ).ToString(), m_name );
		}
	}

}//ScriptPlayer

}//ab2
