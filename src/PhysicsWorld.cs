using System;
using System.IO;
using Engine.Utils;

namespace Engine.PhysicsSystem
{
	/// <summary>
	/// Creates every physics part, and loads model files. No simulation runs here: parts only
	/// record that they are in the world.
	/// </summary>
	public sealed class PhysicsWorld
	{
		static PhysicsWorld instance;

		PhysicsWorld()
		{
		}

		public static PhysicsWorld Instance
		{
			get
			{
				if ( instance == null )
					instance = new PhysicsWorld();
				return instance;
			}
		}

		public Body CreateBody()
		{
			return new Body();
		}

		public Joint CreateJointByType( Joint.Type jointType, Body body1, Body body2 )
		{
			switch ( jointType )
			{
			case Joint.Type.Hinge:
				return new HingeJoint( body1, body2 );
			case Joint.Type.Universal:
				return new UniversalJoint( body1, body2 );
			case Joint.Type.Hinge2:
				return new Hinge2Joint( body1, body2 );
			case Joint.Type.Ball:
				return new BallJoint( body1, body2 );
			case Joint.Type.Slider:
				return new SliderJoint( body1, body2 );
			case Joint.Type.Fixed:
				return new FixedJoint( body1, body2 );
			}
			throw new ArgumentException( "Unknown joint type.", "jointType" );
		}

		/// <summary>
		/// Creates an instance of the given Joint class through its ( Body, Body ) constructor.
		/// </summary>
		public Joint CreateJointByType( System.Type jointType, Body body1, Body body2 )
		{
			return (Joint)Activator.CreateInstance( jointType, body1, body2 );
		}

		public GearedMotor CreateGearedMotor( Joint joint, Joint.RotationAxis jointAxis )
		{
			return new GearedMotor( joint, jointAxis );
		}

		public ServoMotor CreateServoMotor( Joint joint, Joint.RotationAxis jointAxis )
		{
			return new ServoMotor( joint, jointAxis );
		}

		public AttractorMotor CreateAttractorMotor( Body body1, Body body2 )
		{
			return new AttractorMotor( body1, body2 );
		}

		/// <summary>
		/// Reads a model file into a declaration, and returns a runtime model copied from it, or
		/// null when the file can't be read as a model.
		/// </summary>
		public PhysicsModel LoadPhysicsModel( string fileName )
		{
			string error;
			TextBlock block = TextBlock.Parse( File.ReadAllText( fileName ), out error );
			if ( block == null )
			{
				Log.Error( "PhysicsWorld: LoadPhysicsModel: Parsing file failed \"{0}\" ({1}).", fileName, error );
				return null;
			}

			PhysicsModel declaration = new PhysicsModel();
			if ( !declaration.Load( block, fileName ) )
			{
				declaration.Dispose();
				return null;
			}

			PhysicsModel model = new PhysicsModel();
			model.modelDeclaration = declaration;
			model.InternalCopyDataFrom( declaration );
			return model;
		}
	}
}
