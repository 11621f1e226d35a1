/*
 * A joint of two bodies with one rotation axis, index 0.
 */
namespace Engine.PhysicsSystem
{
	public sealed class HingeJoint : Joint
	{
		public HingeJoint( Body body1, Body body2 )
			: base( Type.Hinge, body1, body2, 1 )
		{
		}

		public RotationAxis Axis
		{
			get { return GetAxisByIndex( 0 ); }
		}
	}
}
