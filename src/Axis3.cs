/*
 * A three-component float vector whose arithmetic methods overwrite the instance instead of
 * returning a new one, so each result depends on the fields' current values. Range chains Mul,
 * Rand, Div, Sub and Pls to pick a random point around a centre. Dispose does no work here.
 */
using System;
using Yanesdk.Std;
using Yanesdk.System;

namespace ab2
{
	public class Axis3 : IDisposable
	{
		public float x;
		public float y;
		public float z;
		
		//  $B%3%s%9%H%i%/%?(B
		public Axis3(float ax, float ay, float az)
		{
			x = ax;
			y = ay;
			z = az;
		}

		//  $B%G%U%)%k%H%3%s%9%H%i%/%?(B
		public Axis3()
		{
			x = 0f;
			y = 0f;
			z = 0f;
		}

		//  $B%G%9%H%i%/%?(B
		private void Destroy()
		{

		}

		public void Set(float ax, float ay, float az)
		{
			x = ax;
			y = ay;
			z = az;
		}
		
		public void Copy(Axis3 s)
		{
			x = s.x;
			y = s.y;
			z = s.z;
		}
		
		public void Mul(Axis3 a, float v)
		{
			x = a.x * v;
			y = a.y * v;
			z = a.z * v;
		}

		public void Div(float v)
		{
			x = x / v;
			y = y / v;
			z = z / v;
		}

		public void Sub(Axis3 a)
		{
			x = x - a.x;
			y = y - a.y;
			z = z - a.z;
		}

		public void Pls(Axis3 a)
		{
			x = a.x + x;
			y = a.y + y;
			z = a.z + z;
		}

		public void op_AdditionAssignment(Axis3 a)
		{
			Pls(a);
		}

		public void Range(Axis3 a, Axis3 r)
		{
			// Picks each component in [a - r, a + r] in steps of 0.001: r.x = 1.5 gives ta.x =
			// 3000, Rand yields 0 to 3000, Div makes 0 to 3.0, and adding that to a.x - 1.5 spans
			// a.x ± 1.5.
			using (Axis3 ta = new Axis3())
			{
				ta.Mul(r, 2000f);
				ta.Rand();
				ta.Div(1000f);
				x = a.x;
				y = a.y;
				z = a.z;
				Sub(r);
				Pls(ta);
			}
		}

		public void Rand()
		{
			x = (float)(double)(CAb2System.GetRand().GetRand() % (uint)(x + 1.0));
			y = (float)(double)(CAb2System.GetRand().GetRand() % (uint)(y + 1.0));
			z = (float)(double)(CAb2System.GetRand().GetRand() % (uint)(z + 1.0));
		}
		
		//  $B%G%9%H%i%/%?(B
		protected virtual void Dispose(bool a)
		{
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
