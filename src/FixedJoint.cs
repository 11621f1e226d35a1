/*
 * A joint of two bodies that has no rotation axes.
 */
namespace Engine.PhysicsSystem
{
	public sealed class FixedJoint : Joint
	{
		public FixedJoint( Body body1, Body body2 )
			: base( Type.Fixed, body1, body2, 0 )
		{
		}
	}
}
