/*
 * Keeps up to 32 on/off flags as the bits of one unsigned integer, which are set, cleared, toggled
 * and tested by bit index.
 */
using System;

namespace ab2 {
    public class BitFlag : IDisposable {
	uint flag;

	public BitFlag() {
		flag = 0;
	}

	public void On( int n ) {
		flag |= (uint)(1<<n);
	}

	public void Off( int n ) {
		flag &= ~(uint)(1<<n);
	}

	/// <summary>
	/// Scans bits s through e inclusive and returns true at the first set bit. It returns false if
	/// none is set or if s is greater than e.
	/// </summary>
	public bool Get( int s, int e ) {
		int i = s;
		uint f = flag;
		if( s<=e ) {
			while( ((1u<<i) & f)==0 ) {
				i++;
				if( i>e ) {
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public bool Get( int n ) {
		return (flag & (1u<<n))!=0;
	}

	public void Change( int n ) {
		uint bit = (uint)(1<<n);
		uint f = flag;
		if( (f & bit)!=0 ) {
			flag= ~bit & f;
		} else {
			flag= bit | f;
		}
	}

	public void Clear() {
		flag = 0;
	}

	protected virtual void Dispose( bool a ) {
	}
	
	public void Dispose() {
	    Dispose(true);
	    GC.SuppressFinalize(this);
	}

    }
}
