/*
 * Pans a camera position linearly to a target over a timed span. Move starts the pan, each Exec
 * call advances it from the game timer, and GetPos scales the position into per-layer offsets.
 */
using System;
using Yanesdk.Draw;

namespace ab2 {
    public class ScriptCamera : IDisposable {

	public bool exe;
	public float x, y;

	int st_x, st_y, end_x, end_y;
	int time, s_time;

	public ScriptCamera() {
		x = y = 0;
		time = 0;
		exe = false;
	}

	public void Move( int ex,  int ey, int t ) {
		// The condition is true only when exe was false, so a Move issued while a pan is still
		// running is ignored.
		if( exe!=(exe=true) ) {
			st_x = (int)x;
			st_y = (int)y;
			end_x = ex;
			end_y = ey;
			time = t;
			s_time = CAb2System.GetTimer().Time;
			exe = true;
		}
	}

	public void Exec() {
		if( exe ) {
			// Fraction of the span that has elapsed; for example, 300 of 600 ticks gives t = 0.5,
			// halfway between start and target.
			float t = ((float)(CAb2System.GetTimer().Time-s_time))/time;
			if( t>=1 ) {
				t = 1;
				exe = false;
			}
			x = (end_x-st_x)*t + st_x;
			y = (end_y-st_y)*t + st_y;
		}
	}

	public unsafe void GetPos( int* ax, int* ay, Prio p ) {
		switch( p ) {
		case Prio.BG_01:
			*ax = (int)(x * -1);
			*ay = (int)(y * -1);
			break;
		case Prio.BG_00:
			*ax = (int)(x * -1.1f);
			*ay = (int)(y * -1.1f);
			break;
		case Prio.BG_02:
			//no move
			break;
		case Prio.CHAR_00:
			*ax = (int)(x * -1.2f);
			*ay = (int)(y * -1.2f);
			break;
		case Prio.CHAR_01:
			*ax = (int)(x * -1.5);
			*ay = (int)(y * -1.5);
			break;
		}
	}

	public void Skip() {
		if( exe )
			time = 1;
	}

	protected virtual void Dispose( bool a ) {
	}
	
	public void Dispose() {
	    Dispose(true);
	    GC.SuppressFinalize(this);
	}
    }
}
