using System;
using System.Runtime.InteropServices;
using Yanesdk.System;

namespace ab2
{

/// <summary>
/// The game's own script player: the 800x600 layout, the data heads under dat/, the game's
/// variables (flag0..flag7, var0..var7, kept across script files), its work functions and its
/// choice window.
/// </summary>
public unsafe class GameScriptPlayer : ScriptPlayer
{
	const int VAR_NUM = 16;
	const string PARTICLE_HEAD = "dat/particle/";

	int* a_var;				// 変数の値 (p_dic の番号で引く)

	static GameScriptPlayer()
	{
		// centre / left / right message windows (760x150, 620x150) and their text areas
		WIN_X = 20;		WIN_Y = 440;
		WINL_X = 20;	WINL_Y = 440;
		WINR_X = 160;	WINR_Y = 440;
		M_X = 50;		M_Y = 465;		M_W = 700;
		ML_X = 50;		ML_Y = 465;		ML_W = 560;
		MR_X = 190;		MR_Y = 465;		MR_W = 560;
		// name windows (200x40) above the message window, and the name text in them
		NWINL_X = 20;	NWINL_Y = 398;
		NWINR_X = 580;	NWINR_Y = 398;
		N_W = 200;
		NL_X = 20;		NL_Y = 403;
		NR_X = 580;		NR_Y = 403;
		// backgrounds are 880x660: 40/30 pixels to spare on each side for the camera
		BG_SPACE_X = 40;
		BG_SPACE_Y = 30;
		DRAW_FADETIME = 300;
		DRAW_L = 200;
		DRAW_R = 600;
		LINE_SPACE = 4;
		CLC_WAIT_X = 744;
		CLC_WAIT_Y = 556;
		SHADOW_COL = unchecked( (int)0xFF000000 );
		SHADOW_LV = 4;
		m_win_alpha = 200;

		FILE_PATH = (sbyte*)Marshal.StringToHGlobalAnsi( "dat/scr/" );
		FILE_EXT = (sbyte*)Marshal.StringToHGlobalAnsi( ".txt" );

		m_message_window_file = "dat/sys/mwin_c.png";
		m_l_message_window_file = "dat/sys/mwin_l.png";
		m_r_message_window_file = "dat/sys/mwin_r.png";
		m_l_name_window_filename = "dat/sys/nwin_l.png";
		m_r_name_window_filename = "dat/sys/nwin_r.png";
		m_bg_head = "dat/bg/";
		m_chr_head = "dat/chr/";
		m_cutin_head = "dat/cutin/";
		m_anim_head = "dat/anim/";
		m_effect_head = "dat/effect/";
		m_click_wait_file = "dat/sys/click_wait.anm";
	}

	public GameScriptPlayer()
	{
		a_var = (int*)Marshal.AllocHGlobal( sizeof( int ) * VAR_NUM );
		VarClear( null );
		p_select_window?.Dispose();
		p_select_window = new GameSelectWindow();
		p_select_window.Load();
	}

	protected override void EntryVariable()
	{
		for( int i = 0; i < VAR_NUM / 2; i++ ) {
			p_dic.Add( "flag" + i, i );
			p_dic.Add( "var" + i, VAR_NUM / 2 + i );
		}
	}

	protected override int* GetVariable( string key )
	{
		int n;
		if( a_var != null && p_dic.TryGetValue( key, out n ) ) {
			return a_var + n;
		}
		return null;
	}

	protected override void EntryFunc()
	{
		p_func_dic.Add( "Random", Random );
		p_func_dic.Add( "VarClear", VarClear );
	}

	// @CallFunction name[,args]
	protected override void CallFunction( string str )
	{
		int i = str.IndexOf( ',' );
		WorkFunc f;
		if( p_func_dic.TryGetValue( ( i < 0 ? str : str.Substring( 0, i ) ).Trim(), out f ) ) {
			f( i < 0 ? string.Empty : str.Substring( i + 1 ) );
		}
	}

	// Random,name,n : the variable gets 0..n-1
	void Random( string arg )
	{
		string[] a = arg.Split( ',' );
		int* v = GetVariable( a[ 0 ].Trim() );
		if( v != null && a.Length >= 2 ) {
			*v = CAb2System.GetRand().GetRand( CAb2System.StrToVal( a[ 1 ] ) );
		}
	}

	// VarClear : every variable back to 0
	void VarClear( string arg )
	{
		for( int i = 0; i < VAR_NUM; i++ ) {
			a_var[ i ] = 0;
		}
	}

	// @Particle file,x,y,z[,layer] : a particle data file of dat/particle/ started at x,y,z
	protected override void Particle( string str )
	{
		string[] a = str.Split( ',' );
		int[] v = new int[ 4 ];
		for( int i = 1; i < a.Length && i <= 4; i++ ) {
			v[ i - 1 ] = CAb2System.StrToVal( a[ i ] );
		}
		byte[] data = FileSys.Read( PARTICLE_HEAD + a[ 0 ].Trim() );
		if( data == null || data.Length < 115 * sizeof( float ) ) {
			return;
		}
		fixed( byte* p = data ) {
			FileDataParticle.Call( p, v[ 0 ], v[ 1 ], v[ 2 ], (ParticleCtrl.Prio)v[ 3 ] );
		}
	}

	protected override void Dispose( bool a )
	{
		base.Dispose( a );
		if( a_var != null ) {
			Marshal.FreeHGlobal( (IntPtr)a_var );
			a_var = null;
		}
	}
}


/// <summary>
/// The game's choice window: its frame pieces, title plates and cursor from dat/sys/, opening
/// in 300 ms (width, then height, then the choices).
/// </summary>
public class GameSelectWindow : SelectWindow
{
	static GameSelectWindow()
	{
		H_RATE = 0.4f;
		V_RATE = 0.4f;
		S_RATE = 0.2f;
		W_TIME = 300;
	}

	public GameSelectWindow()
	{
		SetPrio( Prio.WINDOW_01 );		// above the message text
	}

	public override void Load()
	{
		string[] part = { "tl", "tr", "bl", "br", "t", "l", "r", "b" };
		for( int i = 0; i < (int)Part.NUM; i++ ) {
			a_frame[ i ].Load( "dat/sys/sel_" + part[ i ] + ".png" );
		}
		p_title_1.Load( "dat/sys/sel_title1.png" );
		p_title_2.Load( "dat/sys/sel_title2.png" );
		p_cursor.Load( "dat/sys/sel_cursor.png" );
	}
}

}//ab2
