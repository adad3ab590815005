/*
 * Configures a particle generator from a raw memory block that is read as 32-bit floats at float
 * indices 64 through 114, which are byte offsets 256 through 459. The overload without an id first
 * creates the effect, taking its name from the same pointer read as a zero-terminated byte string,
 * and then hands off to the full overload. That overload copies twelve scalar settings and
 * thirteen x, y, z triples into the generator for the id, and starts playback last.
 */
using Yanesdk.Draw;
using Yanesdk.System;

namespace ab2
{
	public unsafe class FileDataParticle
	{
		public static int Call(void* pv, int id, int x, int y, int z, ParticleCtrl.Prio p)
		{
			ParticleGenerate particleGenerate = ParticleCtrl.GetGenerate(id);
			// Each integer setting is its float truncated toward zero by the cast, so 2.9 in the
			// block becomes 2.
			particleGenerate.SetInterval((int)(*(((float*)pv) + 64)));
			particleGenerate.SetValue((int)(*(((float*)pv) + 65)));
			particleGenerate.SetLimit((int)(*(((float*)pv) + 66)));
			// The float is cast to int and then to Blend, so 3.0 selects ADD and 0.0 selects
			// NORMAL.
			particleGenerate.SetBlend((Blend)(((int)(*(((float*)pv) + 67)))));
			// A value of zero or below skips the setter and leaves the generator's existing
			// animation count in place.
			if (*(((float*)pv) + 68) > 0)
				particleGenerate.SetAnimCount((int)(*(((float*)pv) + 68)));
			particleGenerate.SetAnimIntvl((int)(*(((float*)pv) + 69)));

			// Flags are stored as floats, and any nonzero value, negatives included, counts as
			// true.
			particleGenerate.SetHorizonRev(*(((float*)pv) + 70) != 0);
			particleGenerate.SetPtclLimit((int)(*(((float*)pv) + 71)));
			particleGenerate.SetPtclLimitRng((int)(*(((float*)pv) + 72)));
			particleGenerate.SetAnimLoop(*(((float*)pv) + 73) != 0);
			particleGenerate.SetAllSclRng((*(((float*)pv) + 74)));
			particleGenerate.SetAllSclSpdRng((*(((float*)pv) + 75)));

			{
				// From here on, indices 76 through 114 supply three consecutive floats per vector,
				// in x, y, z order.
				Axis3 posRng = particleGenerate.PosRng();

				posRng.x = *(((float*)pv) + 76);
				posRng.y = *(((float*)pv) + 77);
				posRng.z = *(((float*)pv) + 78);
			}
			{
				Axis3 speed = particleGenerate.Speed();

				speed.x = *(((float*)pv) + 79);
				speed.y = *(((float*)pv) + 80);
				speed.z = *(((float*)pv) + 81);
			}

			{
				Axis3 rng = particleGenerate.SpdRng();

				rng.x = *(((float*)pv) + 82);
				rng.y = *(((float*)pv) + 83);
				rng.z = *(((float*)pv) + 84);
			}

			{
				Axis3 accele = particleGenerate.Accele();

				accele.x = *(((float*)pv) + 85);
				accele.y = *(((float*)pv) + 86);
				accele.z = *(((float*)pv) + 87);
			}
			{
				Axis3 angle = particleGenerate.Angle();

				angle.x = *(((float*)pv) + 88);
				angle.y = *(((float*)pv) + 89);
				angle.z = *(((float*)pv) + 90);
			}

			{
				Axis3 angRng = particleGenerate.AngRng();
				angRng.x = *(((float*)pv) + 91);
				angRng.y = *(((float*)pv) + 92);
				angRng.z = *(((float*)pv) + 93);
			}

			{
				Axis3 angSpd = particleGenerate.AngSpd();

				angSpd.x = *(((float*)pv) + 94);
				angSpd.y = *(((float*)pv) + 95);
				angSpd.z = *(((float*)pv) + 96);
			}

			{
				Axis3 angRngSpd = particleGenerate.AngSpdRng();

				angRngSpd.x = *(((float*)pv) + 97);
				angRngSpd.y = *(((float*)pv) + 98);
				angRngSpd.z = *(((float*)pv) + 99);
			}
			{
				Axis3 scale = particleGenerate.Scale();

				scale.x = *(((float*)pv) + 100);
				scale.y = *(((float*)pv) + 101);
				scale.z = *(((float*)pv) + 102);
			}
			{
				Axis3 sclRng = particleGenerate.SclRng();

				sclRng.x = *(((float*)pv) + 103);
				sclRng.y = *(((float*)pv) + 104);
				sclRng.z = *(((float*)pv) + 105);
			}

			{
				Axis3 sclSpd = particleGenerate.SclSpd();

				sclSpd.x = *(((float*)pv) + 106);
				sclSpd.y = *(((float*)pv) + 107);
				sclSpd.z = *(((float*)pv) + 108);
			}

			{
				Axis3 sclRngSpd = particleGenerate.SclSpdRng();

				sclRngSpd.x = *(((float*)pv) + 109);
				sclRngSpd.y = *(((float*)pv) + 110);
				sclRngSpd.z = *(((float*)pv) + 111);
			}
			{
				Axis3 sclAccele = particleGenerate.SclAccele();

				sclAccele.x = *(((float*)pv) + 112);
				sclAccele.y = *(((float*)pv) + 113);
				sclAccele.z = *(((float*)pv) + 114);
			}

			// Playback starts only after every parameter above has been written.
			ParticleCtrl.Play(id);
			return (id);
		}

		public static unsafe int Call(void* pv, int x, int y, int z, ParticleCtrl.Prio p)
		{
			// The leading bytes up to the first zero byte become the effect name, decoded with the
			// platform default encoding. The full overload then rereads the same pointer as
			// floats.
			int id = ParticleCtrl.Create(new string((sbyte*)pv), x, y, z);
			Call(pv, id, x, y, z, p);
			return (id);

		}
	}
}
