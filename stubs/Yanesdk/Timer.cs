// Stand-in for the Yanesdk game SDK: Yanesdk.Timer (frame timers) and Yanesdk.Math (random numbers,
// sine table), plus the namespaces Yanesdk.Std and Yanesdk.Ytl, which the code only names in `using`.
using System.Diagnostics;
using System.Threading;

namespace Yanesdk.Timer
{
	/// <summary>Milliseconds since Reset; the value changes only when Update is called.</summary>
	public class FixTimer
	{
		private readonly Stopwatch clock = Stopwatch.StartNew();
		private long start;
		private int time;

		public int Time { get { return time; } }

		public void Reset()
		{
			start = clock.ElapsedMilliseconds;
			time = 0;
		}

		public void Update()
		{
			time = (int)(clock.ElapsedMilliseconds - start);
		}
	}

	/// <summary>Keeps the frame rate: WaitFrame sleeps out what is left of the frame; RealFps is the
	/// rate measured over the last frames; ToBeSkip tells that the loop is running behind.</summary>
	public class FpsTimer
	{
		private const int HISTORY = 32;
		private readonly Stopwatch clock = Stopwatch.StartNew();
		private readonly double[] frames = new double[HISTORY];
		private int frameCount;
		private double next = -1;
		private float fps = 60f;
		private bool toBeSkip;

		public float Fps
		{
			get { return fps; }
			set { fps = value > 0 ? value : 1f; }
		}

		public float RealFps
		{
			get
			{
				int n = frameCount < HISTORY ? frameCount : HISTORY;
				if (n < 2)
					return 0f;
				double last = frames[(frameCount - 1) % HISTORY];
				double first = frames[(frameCount - n) % HISTORY];
				return last > first ? (float)((n - 1) * 1000.0 / (last - first)) : 0f;
			}
		}

		public bool ToBeSkip { get { return toBeSkip; } }

		public void WaitFrame()
		{
			double interval = 1000.0 / fps;
			double now = clock.Elapsed.TotalMilliseconds;
			if (next < 0)
				next = now;
			next += interval;
			if (now < next)
			{
				Thread.Sleep((int)(next - now));
				toBeSkip = false;
			}
			else
			{
				toBeSkip = now - next >= interval;
				// Far behind (a stall of over a second): start counting afresh instead of racing.
				if (now - next > 1000.0)
					next = now;
			}
			frames[frameCount % HISTORY] = clock.Elapsed.TotalMilliseconds;
			frameCount++;
		}
	}
}

namespace Yanesdk.Math
{
	/// <summary>Random numbers from a seed (xorshift).</summary>
	public class Rand
	{
		private uint state;

		public Rand(int seed)
		{
			state = (uint)seed * 2654435761u ^ 0x9E3779B9u;
			if (state == 0)
				state = 0x12345678u;
		}

		public uint GetRand()
		{
			uint x = state;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			state = x;
			return x;
		}

		/// <summary>0..n-1; 0 when n is not positive.</summary>
		public int GetRand(int n)
		{
			return n > 0 ? (int)(GetRand() % (uint)n) : 0;
		}
	}

	/// <summary>Sine with 256 steps a half turn: Sin(n, r) = r * sin(n * PI / 256).</summary>
	public class SinTable
	{
		public int Sin(int n, int r)
		{
			return (int)(r * global::System.Math.Sin(n * global::System.Math.PI / 256.0));
		}
	}
}

namespace Yanesdk.Std
{
	internal static class Placeholder { }
}

namespace Yanesdk.Ytl
{
	internal static class Placeholder { }
}
