/*
 * A joint of two bodies that keeps no rotation axes.
 */
namespace Engine.PhysicsSystem
{
	public sealed class SliderJoint : Joint
	{
		public SliderJoint( Body body1, Body body2 )
			: base( Type.Slider, body1, body2, 0 )
		{
		}
	}
}
