/*
 * A motor tied to two bodies; it reads as disposed once it, or either of its bodies, is disposed.
 */
namespace Engine.PhysicsSystem
{
	public sealed class AttractorMotor : Motor
	{
		public AttractorMotor( Body body1, Body body2 )
			: base( Type.Attractor )
		{
			Body1 = body1;
			Body2 = body2;
		}

		public Body Body1 { get; private set; }

		public Body Body2 { get; private set; }

		public override bool IsDisposed
		{
			get { return base.IsDisposed || Body1.IsDisposed || Body2.IsDisposed; }
		}
	}
}
