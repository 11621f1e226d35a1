/*
 * A joint of two bodies with two axes; Axis1 and Axis2 are the base's indexes 0 and 1.
 */
namespace Engine.PhysicsSystem
{
	public sealed class Hinge2Joint : Joint
	{
		public Hinge2Joint( Body body1, Body body2 )
			: base( Type.Hinge2, body1, body2, 2 )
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
