/*
 * Base task for a displayed effect that stores a model plus an integer position and a float angle
 * and scale per axis, which callers set through SetPos, SetAngle and SetScale. Task does nothing
 * here and returns 0. Disposing the effect disposes its model, so a model obtained from GetModel
 * must not be used after that.
 */
using System;
using Yanesdk.Std;
using Yanesdk.Draw;
using Yanesdk.System;

namespace ab2
{
	public class EffectBase : TaskBase, IDisposable
	{
	    protected ModelData m_model;
	    protected int m_x;
	    protected int m_y;
	    protected int m_z;
	    protected float m_ax;
	    protected float m_ay;
	    protected float m_az;
	    protected float m_sx;
	    protected float m_sy;
	    protected float m_sz;
	    protected int m_stime;
	    protected int m_etime;
	
		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{
			if (m_model != null)
			{
				m_model.Dispose();
			}
		}

		public override int Task(object o)
		{
	        return 0;
		}

		public void SetPos(int x, int y, int z)
		{
			m_x = x;
			m_y = y;
			m_z = z;
		}

		public void SetAngle(float x, float y, float z)
		{
			m_ax = x;
			m_ay = y;
			m_az = z;
		}

		public void SetScale(float x, float y, float z)
		{
			m_sx = x;
			m_sy = y;
			m_sz = z;
		}

		public ModelData GetModel()
		{
			return m_model;
		}
		
		//  $B%G%9%H%i%/%?(B
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
			}
		}

		public sealed override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
