using Engine.Utils;

namespace Engine.PhysicsSystem
{
	public abstract class Motor
	{
		public enum Type
		{
			Geared,
			Servo,
			Attractor,
		}

		bool disposed;

		protected Motor( Type motorType )
		{
			MotorType = motorType;
			Enabled = true;
		}

		public Type MotorType { get; private set; }

		public string Name { get; set; }

		public object _InternalUserData { get; set; }

		/// <summary>
		/// Gets or sets whether the motor drives: the state that a motor has at run time.
		/// </summary>
		public bool Enabled { get; set; }

		public bool PushedToWorld { get; set; }

		/// <summary>
		/// Gets whether the motor, or a part that it uses, is disposed.
		/// </summary>
		public virtual bool IsDisposed
		{
			get { return disposed; }
		}

		public void Dispose()
		{
			disposed = true;
		}

		internal bool Load( TextBlock block, string sourceFile )
		{
			if ( !block.IsAttributeExist( "name" ) )
			{
				Log.Error( "Motor: \"name\" attribute not defined \"{0}\".", sourceFile );
				return false;
			}
			Name = block.GetAttribute( "name" );
			LoadWorldSerialization( block );
			return true;
		}

		internal void Save( TextBlock block )
		{
			block.SetAttribute( "name", Name );
			block.SetAttribute( "enabled", Enabled.ToString() );
		}

		internal void CopyDataFrom( Motor source )
		{
			Name = source.Name;
			Enabled = source.Enabled;
		}

		/// <summary>
		/// Writes the enabled state where it differs from the declaration motor's.
		/// </summary>
		internal void SaveWorldSerialization( Motor declarationMotor, TextBlock block )
		{
			if ( Enabled != declarationMotor.Enabled )
				block.SetAttribute( "enabled", Enabled.ToString() );
		}

		internal void LoadWorldSerialization( TextBlock block )
		{
			if ( block.IsAttributeExist( "enabled" ) )
				Enabled = bool.Parse( block.GetAttribute( "enabled" ) );
		}
	}
}
