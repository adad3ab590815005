/*
 * Declares the single abstract Call that each particle pattern implements.
 */
namespace ab2
{
	public abstract class ParticlePatternBase
	{
		public abstract void Call(int type, int x, int y, int z, int x_dir, ParticleCtrl.Prio prio);
	}
}
