namespace Engine.PhysicsSystem
{
	public sealed class GearedMotor : Motor
	{
		public GearedMotor( Joint joint, Joint.RotationAxis jointAxis )
			: base( Type.Geared )
		{
			Joint = joint;
			JointAxis = jointAxis;
		}

		public Joint Joint { get; private set; }

		/// <summary>
		/// Gets the axis of the joint that the motor drives.
		/// </summary>
		public Joint.RotationAxis JointAxis { get; private set; }

		public override bool IsDisposed
		{
			get { return base.IsDisposed || Joint.IsDisposed; }
		}
	}
}
