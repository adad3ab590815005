using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using Yanesdk.Draw;
using Yanesdk.System;

namespace ab2.Tests
{
	/// <summary>
	/// The loaders of transitions, animations, particles and the archive, on data files the tests
	/// write into a temp folder. Time passes through CAb2System.Update.
	/// </summary>
	public unsafe class LoaderTests
	{
		static readonly string Dir = Path.Combine(Path.GetTempPath(), "ab2-loader-" + Guid.NewGuid().ToString("N"));

		public LoaderTests()
		{
			Harness.Init();
			Directory.CreateDirectory(Dir);
		}

		static string Png(string name, int w, int h, Func<int, Color> byX)
		{
			string path = Path.Combine(Dir, name);
			using (var b = new Bitmap(w, h))
			{
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						b.SetPixel(x, y, byX(x));
				b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			return path;
		}

		static Color Grey(int v) { return Color.FromArgb(v, v, v); }

		static int Tick(int ms)
		{
			Thread.Sleep(ms);
			CAb2System.Update();
			return CAb2System.GetTimer().Time;
		}

		/// <summary>Runs a transition frame onto a cleared screen; the green level at two points.</summary>
		static int[] Frame(params int[] xs)
		{
			CAb2System.ScreenOpen();
			TransitionTask.Get().Task(null);
			CAb2System.CallDrawTask(null);
			Surface s = CAb2System.GetScr().GetSurface();
			CAb2System.ScreenClose();
			var r = new int[xs.Length];
			for (int i = 0; i < xs.Length; i++)
				r[i] = (int)((((uint*)s.Pixels)[300 * 800 + xs[i]] >> 8) & 255);
			s.Dispose();
			return r;
		}

		/// <summary>Draws out what earlier tests left queued.</summary>
		static void Flush()
		{
			CAb2System.ScreenOpen();
			CAb2System.CallDrawTask(null);
			CAb2System.ScreenClose();
		}

		// Rule levels 200 on the left half, 50 on the right, at a tenth of the picture's size.
		static string Rule() { return Png("rule.png", 80, 60, x => Grey(x < 40 ? 200 : 50)); }

		[Fact]
		public void PictureAppearsThroughRuleAndTaskEnds()
		{
			string pic = Png("pic.png", 800, 600, x => Color.Lime);
			Flush();
			int t0 = Tick(0);
			TransitionTask.StartPictureAppear(pic, Rule(), 2000, 0);
			Assert.True(TransitionTask.IsTrans());
			Assert.Equal(new[] { 0, 0 }, Frame(200, 600));
			Tick(1000);         // level 200 shows after 22%, level 50 after 81%
			Assert.Equal(new[] { 255, 0 }, Frame(200, 600));
			Tick(Math.Max(0, t0 + 1900 - CAb2System.GetTimer().Time));
			Assert.Equal(new[] { 255, 255 }, Frame(200, 600));
			Tick(400);
			TransitionTask.Get().Task(null);
			Assert.False(TransitionTask.IsTrans());
		}

		[Fact]
		public void CapturedScreenIsErasedThroughRule()
		{
			Flush();
			DrawTask.Draw(Texture(Png("green.png", 800, 600, x => Color.Lime)), 0, 0, Prio.BG_00);
			CAb2System.ScreenOpen();
			Tick(0);
			TransitionTask.Start(Rule(), 1000, 0);
			CAb2System.CallDrawTask(null);      // empties the queue the capture drew
			CAb2System.ScreenClose();
			Tick(500);          // level 50 is gone after 20%, level 200 after 78%
			Assert.Equal(new[] { 255, 0 }, Frame(200, 600));
			TransitionTask.Skip();
			TransitionTask.Get().Task(null);
			Assert.False(TransitionTask.IsTrans());
		}

		static GlTexture Texture(string file)
		{
			var t = new GlTexture();
			t.Load(file);
			return t;
		}

		// One motion as AnimPart.SetAnim reads it: one 16x16 frame at ofsx, endless; the x track's
		// keys as given (value, ms, type), rewinding to its last key; the other tracks still.
		static void Motion(BinaryWriter w, int ofsx, params float[] xKeys)
		{
			w.Write(1); w.Write(0); w.Write(0);
			w.Write(0f); w.Write(0f); w.Write(16f); w.Write(16f);
			w.Write(ofsx); w.Write(0); w.Write(1000);
			w.Write(xKeys.Length / 3); w.Write(xKeys.Length / 3 - 1);
			for (int i = 0; i < xKeys.Length; i += 3)
			{
				w.Write(xKeys[i]); w.Write((int)xKeys[i + 1]); w.Write((int)xKeys[i + 2]);
			}
			foreach (float still in new[] { 0f, 0f, 255f, 1f, 0f })   // y, angle, alpha, scale, prio
			{
				w.Write(1); w.Write(0); w.Write(still); w.Write(100000); w.Write(0);
			}
		}

		static string AnimFile(string name, params int[] ofsx)
		{
			string path = Path.Combine(Dir, name);
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write(Encoding.UTF8.GetBytes(Png("face.png", 16, 16, x => Color.Red)));
				w.Write((byte)0);
				w.Write(ofsx.Length);
				Motion(w, ofsx[0], 0, 300, 0, 100, 300, 1, 200, 100000, 0);
				for (int i = 1; i < ofsx.Length; i++)
					Motion(w, ofsx[i], 0, 100000, 0);
			}
			return path;
		}

		static int SpotX(AnimObject a, int id)
		{
			int x, y;
			a.GetSpotOff(id, &x, &y);
			return x;
		}

		[Fact]
		public void PartPlaysMotionAlongKeyFramesAcrossFiles()
		{
			var anim = new AnimObject();
			Assert.Equal(0, anim.Load(AnimFile("two.anm", 0, 500)));
			Assert.Equal(1, anim.Load(AnimFile("one.anm", 700)));
			int t0 = Tick(0);
			int walk = anim.AddPart(0);
			int second = anim.AddPart(1);
			int third = anim.AddPart(2);
			Assert.Equal(-1, anim.AddPart(3));
			anim.Play();
			Assert.Equal(500, SpotX(anim, second));
			Assert.Equal(700, SpotX(anim, third));
			// x holds 0 for 300 ms, goes linearly to 100 over the next 300, then jumps to 200.
			var seen = new HashSet<int>();
			for (int t = 0; t < 800; t = Tick(15) - t0)
			{
				anim.Exec();
				int want = t > 600 ? 200 : t > 300 ? (int)((t - 300) / 300f * 100f) : 0;
				Assert.InRange(SpotX(anim, walk), want - 1, want + 1);
				seen.Add(t > 600 ? 2 : t > 300 ? 1 : 0);
			}
			Assert.Equal(3, seen.Count);
			anim.Dispose();
		}

		// A scaled frame draws exactly its source rectangle: the picture's red and blue halves are
		// the two frames, each shown as one square of its own colour at twice its size.
		[Fact]
		public void ScaledFrameShowsOnlyItsOwnRectangle()
		{
			string path = Path.Combine(Dir, "halves.anm");
			using (var w = new BinaryWriter(File.Create(path)))
			{
				w.Write(Encoding.UTF8.GetBytes(Png("halves.png", 128, 64, x => x < 64 ? Color.Red : Color.Blue)));
				w.Write((byte)0);
				w.Write(2);
				for (int l = 0; l < 128; l += 64)
				{
					w.Write(1); w.Write(0); w.Write(0);
					w.Write((float)l); w.Write(0f); w.Write(l + 64f); w.Write(64f);
					w.Write(0); w.Write(0); w.Write(100000);
					foreach (float still in new[] { 0f, 0f, 0f, 255f, 2f, 0f })
					{
						w.Write(1); w.Write(0); w.Write(still); w.Write(100000); w.Write(0);
					}
				}
			}
			var anim = new AnimObject();
			anim.Load(path);
			anim.AddPart(0);
			anim.SetPosPart(anim.AddPart(1), 300, 0);
			anim.SetPos(100, 100);
			anim.Play();
			anim.Exec();
			Flush();
			anim.Draw();
			Surface s = Harness.Frame();
			uint* p = (uint*)s.Pixels;
			// Edges are filtered: a pixel counts as its colour where that channel is over half.
			foreach (int shift in new[] { 16, 0 })
			{
				int[] b = { 800, 600, -1, -1 };
				for (int y = 0; y < 600; y++)
					for (int x = 0; x < 800; x++)
						if (((p[y * 800 + x] >> shift) & 255) > 128)
						{
							b[0] = Math.Min(b[0], x); b[1] = Math.Min(b[1], y);
							b[2] = Math.Max(b[2], x); b[3] = Math.Max(b[3], y);
						}
				Assert.Equal(new[] { 127, 127 }, new[] { b[2] - b[0], b[3] - b[1] });
				Assert.Equal(shift == 0 ? 400 : 100, b[0]);
			}
			s.Dispose();
			anim.Dispose();
		}

		[Fact]
		public void MissingAnimationFileLoadsNothing()
		{
			var anim = new AnimObject();
			Assert.Equal(-1, anim.Load(Path.Combine(Dir, "none.anm")));
			Assert.Equal(-1, anim.AddPart(0));
		}

		// A particle data file: the image name, zero-ended, then floats at slots 64..114.
		static byte[] ParticleData(string image, int value, int genLimit, int ptclLimit, float speed, float accel)
		{
			var f = new float[115];
			f[65] = value; f[66] = genLimit; f[71] = ptclLimit;
			f[79] = speed; f[85] = accel;
			f[100] = f[101] = f[102] = 1f;
			var data = new byte[115 * 4];
			Buffer.BlockCopy(f, 0, data, 0, data.Length);
			Encoding.UTF8.GetBytes(image, 0, image.Length, data, 0);
			return data;
		}

		static int Emit(byte[] data, int x)
		{
			File.WriteAllBytes(Path.Combine(Dir, "ptcl.dat"), data);
			fixed (byte* p = File.ReadAllBytes(Path.Combine(Dir, "ptcl.dat")))
				return FileDataParticle.Call(p, x, 300, 0, ParticleCtrl.Prio.PRIO_00);
		}

		[Fact]
		public void GeneratorEmitsMovesDropsAndIsReleased()
		{
			ParticleCtrl.AllParticleKill();
			ParticleCtrl ctrl = ParticleCtrl.Get(0);
			int t1 = Tick(0);
			ctrl.Task(null);
			int id = Emit(ParticleData(Png("spark.png", 32, 16, x => Color.White), 3, 200, 400, 100f, 200f), 100);
			Assert.Equal(3, ctrl.GetPrclCount());
			Particle p = ParticleCtrl.GetGenerate(id).Add();
			Assert.Equal(6, ctrl.GetPrclCount());
			float x0 = p.pos.x;
			float dt = (Tick(100) - t1) / 1000f;
			ctrl.Task(null);
			Assert.Equal(100f + 200f * dt, p.pos_s.x, 2);
			Assert.Equal(x0 + (100f + 200f * dt) * dt, p.pos.x, 2);
			Assert.Equal(6, ctrl.GetPrclCount());
			Tick(400);          // past the particles' 400 ms and the generator's 200 ms
			ctrl.Task(null);
			Assert.Equal(0, ctrl.GetPrclCount());
			Assert.NotNull(ParticleCtrl.GetGenerate(id));
			ctrl.Task(null);
			Assert.Null(ParticleCtrl.GetGenerate(id));
		}

		[Fact]
		public void ParticleLeavingScreenIsDropped()
		{
			ParticleCtrl.AllParticleKill();
			ParticleCtrl ctrl = ParticleCtrl.Get(0);
			string img = Png("spark.png", 32, 16, x => Color.White);
			Tick(0);
			ctrl.Task(null);
			Emit(ParticleData(img, 1, 0, 100000, 20000f, 0f), 800);   // 1000 px in 50 ms
			Emit(ParticleData(img, 1, 0, 100000, 0f, 0f), 800);
			Tick(50);
			ctrl.Task(null);
			Assert.Equal(1, ctrl.GetPrclCount());
			ParticleCtrl.AllParticleKill();
		}

		static byte[] Archive(params KeyValuePair<string, byte[]>[] entries)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			int offset = 4;
			foreach (var e in entries)
				offset += 12 + Encoding.UTF8.GetByteCount(e.Key);
			w.Write(entries.Length);
			foreach (var e in entries)
			{
				byte[] name = Encoding.UTF8.GetBytes(e.Key);
				w.Write((ushort)name.Length); w.Write(name);
				w.Write((uint)offset); w.Write((uint)e.Value.Length); w.Write((short)7);
				offset += e.Value.Length;
			}
			foreach (var e in entries)
				w.Write(e.Value);
			return ms.ToArray();
		}

		[Fact]
		public void FileIsReadFromArchiveStandingForFolder()
		{
			byte[] a = Encoding.UTF8.GetBytes("hello");
			byte[] arc = Archive(new KeyValuePair<string, byte[]>("a.txt", a),
				new KeyValuePair<string, byte[]>("b.bin", new byte[] { 1, 2, 3 }));
			File.WriteAllBytes(Path.Combine(Dir, "pack"), arc);
			Assert.Equal(new byte[] { 1, 2, 3 }, FileSys.Read(Dir + "/pack/b.bin"));
			Assert.Equal(a, FileSys.Read(Dir + "/pack/sub/a.txt"));   // entries go by pure name
			Assert.Null(FileSys.Read(Dir + "/pack/none.txt"));
			// an entry cut short by the archive's end is not returned in part
			File.WriteAllBytes(Path.Combine(Dir, "cut"), new List<byte>(arc).GetRange(0, arc.Length - 1).ToArray());
			Assert.Equal(a, FileSys.Read(Dir + "/cut/a.txt"));
			Assert.Null(FileSys.Read(Dir + "/cut/b.bin"));
		}
	}
}
