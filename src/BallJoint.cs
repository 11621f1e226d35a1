/*
 * A two-axis joint of two bodies; Axis1 and Axis2 read the base's axes 0 and 1.
 */
namespace Engine.PhysicsSystem
{
	public sealed class BallJoint : Joint
	{
		public BallJoint( Body body1, Body body2 )
			: base( Type.Ball, body1, body2, 2 )
		{
		}

		public RotationAxis Axis1
		{
			get { return GetAxisByIndex( 0 ); }
		}

		public RotationAxis Axis2
		{
			get { return GetAxisByIndex( 1 ); }
		}
	}
}
