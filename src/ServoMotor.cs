namespace Engine.PhysicsSystem
{
	public sealed class ServoMotor : Motor
	{
		public ServoMotor( Joint joint, Joint.RotationAxis jointAxis )
			: base( Type.Servo )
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
