/*
 * Holds one physical model as three arrays of bodies, joints and motors, created through
 * PhysicsWorld.Instance and tracked here under unique generated names. Joints refer to bodies and
 * motors refer to joints or bodies, so multi-part work runs in dependency order: Load and Save
 * handle bodies, then joints, then motors, while Clear and PopFromWorld handle motors first. A
 * model can also be a runtime copy of a declaration model held in modelDeclaration. World
 * serialization and ResetTransformFromModelDeclaration pair runtime elements with declaration
 * elements purely by array index. The collections are never changed in place: each add or remove
 * allocates a new array and swaps the reference.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Engine;
using Engine.MathEx;
using Engine.Utils;

#endregion

namespace Engine.PhysicsSystem
{
	/// <summary>
	/// Represents a class for describing a physical model.
	/// </summary>
	/// <seealso cref="PhysicsWorld"/>
	/// <seealso cref="Body"/>
	/// <seealso cref="Joint"/>
	/// <seealso cref="Motor"/>
	public sealed class PhysicsModel : IDisposable
	{
		/// <summary>
		/// Template model this runtime instance was built from; it is set from outside this class.
		/// LoadWorldSerialization, SaveWorldSerialization and ResetTransformFromModelDeclaration
		/// require it and match its arrays to this model's arrays by position.
		/// </summary>
		internal PhysicsModel modelDeclaration = null;

		//collections
		static Body[] emptyBodies = new Body[ 0 ];
		static Joint[] emptyJoints = new Joint[ 0 ];
		static Motor[] emptyMotors = new Motor[ 0 ];
		/// <summary>
		/// Each collection starts at a shared zero-length array, so Bodies, Joints and Motors never
		/// return null until Dispose sets them to null. A zero-length array has no slots to change,
		/// so sharing it between instances needs no copying.
		/// </summary>
		Body[] bodies = emptyBodies;
		Joint[] joints = emptyJoints;
		Motor[] motors = emptyMotors;

		//internal user data, that runtime PhysicsModel objects inherit.
		object internalUserData = null;

		/////////////////////////////////////////

		/// <summary>
		/// Initializes a new instance of the <see cref="PhysicsModel"/> class.
		/// </summary>
		public PhysicsModel()
		{
		}

		/////////////////////////////////////////

		/// <summary>
		/// Clears and removes all bodies, joints and motors from the physic model.
		/// </summary>
		public void Clear()
		{
			// Dispose nulls all three arrays, so Clear on a disposed model stops here instead of
			// iterating a null array.
			if ( bodies == null )
				return;

			// Motors are disposed first, then joints, then bodies, which is the reverse of the
			// order in which Load creates them.
			foreach ( Motor motor in motors )
				motor.Dispose();
			motors = emptyMotors;

			foreach ( Joint joint in joints )
				joint.Dispose();
			joints = emptyJoints;

			foreach ( Body body in bodies )
				body.Dispose();
			bodies = emptyBodies;
		}

		/// <summary>
		/// Releases resources used by this <see cref="PhysicsModel"/>.
		/// </summary>
		public void Dispose()
		{
			Clear();

			// After this the collection properties return null, so the model must not be used
			// again. A repeat Dispose returns early from Clear through its null check.
			motors = null;
			joints = null;
			bodies = null;

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets the physic model declaration.
		/// </summary>
		[Browsable( false )]
		public PhysicsModel ModelDeclaration
		{
			get { return modelDeclaration; }
		}

		/// <summary>
		/// Copies into an array one slot longer and appends at the end, so insertion order is kept.
		/// Load, Save and the index-based pairing with the declaration all depend on that order. An
		/// array previously returned by Bodies keeps its old contents.
		/// </summary>
		void AddBody( Body body )
		{
			Body[] newBodies = new Body[ bodies.Length + 1 ];
			for ( int n = 0; n < bodies.Length; n++ )
				newBodies[ n ] = bodies[ n ];
			newBodies[ bodies.Length ] = body;
			bodies = newBodies;
		}

		/// <summary>
		/// Returns early when the body isn't in the array, so an unknown body leaves the collection
		/// untouched. Otherwise it builds an array one shorter that holds the other bodies in their
		/// original order.
		/// </summary>
		void RemoveBody( Body body )
		{
			if ( Array.IndexOf<Body>( bodies, body ) == -1 )
				return;

			Body[] newBodies = new Body[ bodies.Length - 1 ];

			int n = 0;
			foreach ( Body body2 in bodies )
			{
				if ( body2 != body )
				{
					newBodies[ n ] = body2;
					n++;
				}
			}

			bodies = newBodies;
		}

		/// <summary>
		/// Same append-by-copy scheme as AddBody, applied to joints.
		/// </summary>
		void AddJoint( Joint joint )
		{
			Joint[] newJoints = new Joint[ joints.Length + 1 ];
			for ( int n = 0; n < joints.Length; n++ )
				newJoints[ n ] = joints[ n ];
			newJoints[ joints.Length ] = joint;
			joints = newJoints;
		}

		/// <summary>
		/// Same order-preserving shrink as RemoveBody; a joint that isn't present leaves the array
		/// untouched.
		/// </summary>
		void RemoveJoint( Joint joint )
		{
			if ( Array.IndexOf<Joint>( joints, joint ) == -1 )
				return;

			Joint[] newJoints = new Joint[ joints.Length - 1 ];

			int n = 0;
			foreach ( Joint joint2 in joints )
			{
				if ( joint2 != joint )
				{
					newJoints[ n ] = joint2;
					n++;
				}
			}

			joints = newJoints;
		}

		/// <summary>
		/// Same append-by-copy scheme as AddBody, applied to motors.
		/// </summary>
		void AddMotor( Motor motor )
		{
			Motor[] newMotors = new Motor[ motors.Length + 1 ];
			for ( int n = 0; n < motors.Length; n++ )
				newMotors[ n ] = motors[ n ];
			newMotors[ motors.Length ] = motor;
			motors = newMotors;
		}

		/// <summary>
		/// Same order-preserving shrink as RemoveBody; a motor that isn't present leaves the array
		/// untouched.
		/// </summary>
		void RemoveMotor( Motor motor )
		{
			if ( Array.IndexOf<Motor>( motors, motor ) == -1 )
				return;

			Motor[] newMotors = new Motor[ motors.Length - 1 ];

			int n = 0;
			foreach ( Motor motor2 in motors )
			{
				if ( motor2 != motor )
				{
					newMotors[ n ] = motor2;
					n++;
				}
			}

			motors = newMotors;
		}

		/// <summary>
		/// Creates the new physic body and add to collection.
		/// </summary>
		/// <returns></returns>
		public Body CreateBody()
		{
			// The body comes from the world singleton. This model only names it, hands on the
			// shared user data and records it.
			Body body = PhysicsWorld.Instance.CreateBody();
			string name = null;
			int i = 1;
			// Probes body1, body2 and so on, and takes the first name that GetBody doesn't find.
			// With body1 and body3 present, the new body gets body2.
			while ( true )
			{
				name = "body" + i.ToString();
				if ( GetBody( name ) == null )
					break;
				i++;
			}
			body.Name = name;
			body._InternalUserData = internalUserData;

			AddBody( body );
			return body;
		}

		/// <summary>
		/// Destroys the specified physic body and remove from collection.
		/// </summary>
		/// <param name="body">The body to be destroyed.</param>
		public void DestroyBody( Body body )
		{
			// The body leaves the array before it is disposed, so the sweeps below only look at
			// joints and motors.
			RemoveBody( body );
			body.Dispose();

			//remove childs that depends on body
			for ( int n = 0; n < Joints.Length; n++ )
			{
				// After RemoveJoint the array is one shorter and later joints shift down one slot.
				// The n-- makes the loop re-test the same index; without it, the joint that moved
				// into slot n would be skipped. Joints is read again on each pass because
				// RemoveJoint replaces the array.
				if ( Joints[ n ].IsDisposed )
				{
					RemoveJoint( Joints[ n ] );
					n--;
				}
			}
			// Motors that report IsDisposed are dropped the same way, with the same re-test of the
			// shifted index.
			for ( int n = 0; n < Motors.Length; n++ )
			{
				if ( Motors[ n ].IsDisposed )
				{
					RemoveMotor( Motors[ n ] );
					n--;
				}
			}
		}

		void InitJoint( Joint joint )
		{
			// Builds the base name from the enum value with its first letter lowercased, so
			// Joint.Type.Hinge gives hingeJoint1, then hingeJoint2 when that name is taken. The
			// numbered probe works as in CreateBody.
			string className = joint.JointType.ToString();
			string baseName = className.Substring( 0, 1 ).ToLower() + className.Substring( 1 ) + "Joint";
			string name = null;
			int i = 1;
			while ( true )
			{
				name = baseName + i.ToString();
				if ( GetJoint( name ) == null )
					break;
				i++;
			}
			joint.Name = name;
			joint._InternalUserData = internalUserData;

			AddJoint( joint );
		}

		/// <summary>
		/// Creates the new joint of the specified <see cref="Joint.Type"/> and add to collection.
		/// </summary>
		public Joint CreateJoint( Joint.Type jointType, Body body1, Body body2 )
		{
			// Both CreateJoint overloads go through InitJoint, so naming, user data and
			// registration are the same however the type is given.
			Joint joint = PhysicsWorld.Instance.CreateJointByType( jointType, body1, body2 );
			InitJoint( joint );
			return joint;
		}

		/// <summary>
		/// Creates the new joint of the specified type and add to collection.
		/// </summary>
		public Joint CreateJoint( System.Type jointType, Body body1, Body body2 )
		{
			Joint joint = PhysicsWorld.Instance.CreateJointByType( jointType, body1, body2 );
			InitJoint( joint );
			return joint;
		}

		/// <summary>
		/// Destroys the specified joint and remove from collection.
		/// </summary>
		/// <param name="joint">The joint to be destroyed.</param>
		public void DestroyJoint( Joint joint )
		{
			// Only motors are swept here; bodies are left alone when a joint is destroyed.
			RemoveJoint( joint );
			joint.Dispose();

			//remove childs that depends on joint
			for ( int n = 0; n < Motors.Length; n++ )
			{
				// Same index re-test as in DestroyBody: n-- compensates for the slot shift caused
				// by RemoveMotor.
				if ( Motors[ n ].IsDisposed )
				{
					RemoveMotor( Motors[ n ] );
					n--;
				}
			}
		}

		void InitMotor( Motor motor )
		{
			// Naming follows InitJoint with a Motor suffix, so Motor.Type.Geared gives
			// gearedMotor1.
			string className = motor.MotorType.ToString();
			string baseName = className.Substring( 0, 1 ).ToLower() + className.Substring( 1 ) + "Motor";
			string name = null;
			int i = 1;
			while ( true )
			{
				name = baseName + i.ToString();
				if ( GetMotor( name ) == null )
					break;
				i++;
			}
			motor.Name = name;
			motor._InternalUserData = internalUserData;

			AddMotor( motor );
		}

		/// <summary>
		/// Creates the new geared motor.
		/// </summary>
		/// <param name="joint">The joint to be geared.</param>
		/// <param name="jointAxis">The joint axis.</param>
		/// <returns>The created geared motor.</returns>
		public GearedMotor CreateGearedMotor( Joint joint, Joint.RotationAxis jointAxis )
		{
			GearedMotor motor = PhysicsWorld.Instance.CreateGearedMotor( joint, jointAxis );
			InitMotor( motor );
			return motor;
		}

		/// <summary>
		/// Creates the new servo motor.
		/// </summary>
		/// <param name="joint">The joint to be geared.</param>
		/// <param name="jointAxis">The joint axis.</param>
		/// <returns>The created servo motor.</returns>
		public ServoMotor CreateServoMotor( Joint joint, Joint.RotationAxis jointAxis )
		{
			ServoMotor motor = PhysicsWorld.Instance.CreateServoMotor( joint, jointAxis );
			InitMotor( motor );
			return motor;
		}

		/// <summary>
		/// Creates the new attractor motor.
		/// </summary>
		/// <returns>The created attractor motor.</returns>
		public AttractorMotor CreateAttractorMotor( Body body1, Body body2 )
		{
			AttractorMotor motor = PhysicsWorld.Instance.CreateAttractorMotor( body1, body2 );
			InitMotor( motor );
			return motor;
		}

		/// <summary>
		/// Destroys the specified motor and remove from collection.
		/// </summary>
		/// <param name="motor">The motor to be destroyed.</param>
		public void DestroyMotor( Motor motor )
		{
			// No dependent sweep follows, unlike DestroyBody and DestroyJoint.
			RemoveMotor( motor );
			motor.Dispose();
		}

		/// <summary>
		/// Gets the collection of bodies.
		/// </summary>
		[Browsable( false )]
		public Body[] Bodies
		{
			// Returns the live array reference. Add and remove swap in new arrays, so a caller
			// holding an older array keeps the membership it had when it was read.
			get { return bodies; }
		}
		/// <summary>
		/// Editor-facing view hidden from code completion. The getter hands out a new List copy
		/// each time, so changes to that list reach the model only through _SetBodiesForEditor.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Editor( "Engine.PhysicsSystem.Editor.BodiesCollectionEditor, PhysicsSystem.Editor",
					   typeof( System.Drawing.Design.UITypeEditor ) )]
		[DisplayName( "Bodies" )]
		[Category( "General" )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public List<Body> _BodiesAsListForEditor
		{
			get { return new List<Body>( bodies ); }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetBodiesForEditor( Body[] value )
		{
			// Stores the given array reference as it is, with no naming, no user-data assignment
			// and no disposal of bodies that are left out.
			bodies = value;
		}

		/// <summary>
		/// Gets the collection of joints.
		/// </summary>
		[Browsable( false )]
		public Joint[] Joints
		{
			get { return joints; }
		}
		/// <summary>
		/// Editor-facing joint view; like _BodiesAsListForEditor, it returns a fresh List copy.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Editor( "Engine.PhysicsSystem.Editor.JointsCollectionEditor, PhysicsSystem.Editor",
					   typeof( System.Drawing.Design.UITypeEditor ) )]
		[DisplayName( "Joints" )]
		[Category( "General" )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public List<Joint> _JointsAsListForEditor
		{
			get { return new List<Joint>( joints ); }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetJointsForEditor( Joint[] value )
		{
			// Stores the array reference directly, the same way _SetBodiesForEditor does.
			joints = value;
		}

		/// <summary>
		/// Gets the collection of motors.
		/// </summary>
		[Browsable( false )]
		public Motor[] Motors
		{
			get { return motors; }
		}
		/// <summary>
		/// Editor-facing motor view; like _BodiesAsListForEditor, it returns a fresh List copy.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Editor( "Engine.PhysicsSystem.Editor.MotorsCollectionEditor, PhysicsSystem.Editor",
					   typeof( System.Drawing.Design.UITypeEditor ) )]
		[DisplayName( "Motors" )]
		[Category( "General" )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public List<Motor> _MotorsAsListForEditor
		{
			get { return new List<Motor>( motors ); }
		}
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetMotorsForEditor( Motor[] value )
		{
			// Stores the array reference directly, the same way _SetBodiesForEditor does.
			motors = value;
		}

		/// <summary>
		/// Gets the body in the collection by the specified name.
		/// </summary>
		/// <param name="name">The name of the body.</param>
		/// <returns>Found body, or null if the body is not found.</returns>
		public Body GetBody( string name )
		{
			// Linear scan that returns the first body whose Name matches. Load resolves joint and
			// motor references through this lookup, and the create methods use it to pick names
			// that are not yet taken.
			foreach ( Body body in bodies )
			{
				if ( body.Name == name )
					return body;
			}
			return null;
		}

		/// <summary>
		/// Gets the joint in the collection by the specified name.
		/// </summary>
		/// <param name="name">The name of the joint.</param>
		/// <returns>Found joint, or null if the joint is not found.</returns>
		public Joint GetJoint( string name )
		{
			// Linear scan that returns the first joint whose Name matches. Load's geared and servo
			// branches depend on it.
			foreach ( Joint joint in joints )
			{
				if ( joint.Name == name )
					return joint;
			}
			return null;
		}

		/// <summary>
		/// Gets the motor in the collection by the specified name.
		/// </summary>
		/// <param name="name">The name of the motor.</param>
		/// <returns>Found motor, or null if the motor is not found.</returns>
		public Motor GetMotor( string name )
		{
			foreach ( Motor motor in motors )
			{
				if ( motor.Name == name )
					return motor;
			}
			return null;
		}

		/// <summary>
		/// Gets or sets the name user data for setting <see cref="Body._InternalUserData"/>, <see cref="Joint._InternalUserData"/> and <see cref="Motor._InternalUserData"/>
		/// of all bodies, joints and motors.
		/// </summary>
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public object _ChildrenInternalUserData
		{
			get { return internalUserData; }
			set
			{
				// Setting the value pushes it onto every existing child. Children made later by
				// CreateBody, InitJoint or InitMotor receive it there; children added through Load
				// or InternalCopyDataFrom are not assigned it in this class.
				internalUserData = value;

				foreach ( Body body in bodies )
					body._InternalUserData = value;
				foreach ( Joint joint in joints )
					joint._InternalUserData = value;
				foreach ( Motor motor in motors )
					motor._InternalUserData = value;
			}
		}

		/// <summary>
		/// Gets the global bounding box for all bodies.
		/// </summary>
		/// <param name="result">The result bounding box.</param>
		public void GetGlobalBounds( out Bounds result )
		{
			// With one body, its bounds are the answer. With none, the result is Bounds.Cleared.
			// Otherwise the method starts from the first body's bounds and Adds each other body's
			// bounds, giving a box that encloses them all.
			if ( bodies.Length == 1 )
			{
				bodies[ 0 ].GetGlobalBounds( out result );
				return;
			}

			if ( bodies.Length == 0 )
			{
				result = Bounds.Cleared;
				return;
			}

			bodies[ 0 ].GetGlobalBounds( out result );

			for ( int n = 1; n < bodies.Length; n++ )
			{
				Bounds bounds;
				bodies[ n ].GetGlobalBounds( out bounds );
				result.Add( ref bounds );
			}
		}

		/// <summary>
		/// Gets the global bounding box for all bodies.
		/// </summary>
		public Bounds GetGlobalBounds()
		{
			// Same three cases as the out overload, returning the box instead.
			if ( bodies.Length == 1 )
			{
				Bounds bounds;
				bodies[ 0 ].GetGlobalBounds( out bounds );
				return bounds;
			}

			if ( bodies.Length == 0 )
				return Bounds.Cleared;

			Bounds resultBounds;
			bodies[ 0 ].GetGlobalBounds( out resultBounds );

			for ( int n = 1; n < bodies.Length; n++ )
			{
				Bounds bounds;
				bodies[ n ].GetGlobalBounds( out bounds );
				resultBounds.Add( ref bounds );
			}

			return resultBounds;
		}

		/// <summary>
		/// Copies data to the current physics model from the specified physics model.
		/// </summary>
		/// <param name="source">The source physics model.</param>
		public void InternalCopyDataFrom( PhysicsModel source )
		{
			//bodies
			foreach ( Body body in source.Bodies )
			{
				// Each copy is appended in source order before CopyDataFrom runs. So the copy of
				// source body k sits at the same index as its original, as long as this model
				// started empty.
				Body body2 = PhysicsWorld.Instance.CreateBody();
				AddBody( body2 );
				body2.CopyDataFrom( body );
			}

			//joints
			foreach ( Joint joint in source.Joints )
			{
				// Maps the source joint's bodies to this model's copies by position: IndexOf in
				// source.bodies gives the index, and that index is read from bodies.
				Body body1 = bodies[ Array.IndexOf<Body>( source.bodies, joint.Body1 ) ];
				Body body2 = bodies[ Array.IndexOf<Body>( source.bodies, joint.Body2 ) ];
				Joint joint2 = PhysicsWorld.Instance.CreateJointByType( joint.JointType, body1, body2 );
				AddJoint( joint2 );
				joint2.CopyDataFrom( joint );
			}

			//motors
			foreach ( Motor motor in source.Motors )
			{
				Motor motor2 = null;

				switch ( motor.MotorType )
				{
				case Motor.Type.Geared:
					{
						GearedMotor typedMotor = (GearedMotor)motor;

						Joint joint = typedMotor.Joint;
						// Axis objects belong to one particular joint. So the source axis is
						// turned into an index and resolved again on the matching copied joint.
						int index = joint.GetAxisIndex( typedMotor.JointAxis );

						// The copied joint is found the same positional way as the bodies, using
						// source.joints against joints.
						Joint joint2 = joints[ Array.IndexOf<Joint>( source.joints, joint ) ];
						Joint.RotationAxis axis = joint2.GetAxisByIndex( index );

						motor2 = PhysicsWorld.Instance.CreateGearedMotor( joint2, axis );
					}
					break;

				case Motor.Type.Servo:
					{
						ServoMotor typedMotor = (ServoMotor)motor;

						Joint joint = typedMotor.Joint;
						int index = joint.GetAxisIndex( typedMotor.JointAxis );

						Joint joint2 = joints[ Array.IndexOf<Joint>( source.joints, joint ) ];
						Joint.RotationAxis axis = joint2.GetAxisByIndex( index );

						motor2 = PhysicsWorld.Instance.CreateServoMotor( joint2, axis );
					}
					break;

				case Motor.Type.Attractor:
					{
						AttractorMotor typedMotor = (AttractorMotor)motor;

						// Attractor motors link two bodies directly, so both bodies are mapped by
						// index as in the joint loop.
						Body body1 = bodies[ Array.IndexOf<Body>( source.bodies, typedMotor.Body1 ) ];
						Body body2 = bodies[ Array.IndexOf<Body>( source.bodies, typedMotor.Body2 ) ];
						motor2 = PhysicsWorld.Instance.CreateAttractorMotor( body1, body2 );
					}
					break;

				default:
					// Trace.Assert(false) flags a motor type that has no copy branch.
					Trace.Assert( false );
					break;
				}

				AddMotor( motor2 );
				motor2.CopyDataFrom( motor );
			}
		}

		internal bool Load( TextBlock block, string sourceFile )
		{
			// Logs an error and returns false when the physicsModel child is missing. Any element
			// added before a later failure stays in the collections.
			TextBlock physicsModelBlock = block.FindChild( "physicsModel" );
			if ( physicsModelBlock == null )
			{
				Log.Error( "PhysicsModel.Load: \"physicsModel\" element not defined \"{0}\".", sourceFile );
				return false;
			}

			// Makes three passes over the same children. Bodies come first so joints can find them
			// by name, and joints come next so motors can find theirs. Both body and solid tags
			// create a body.
			foreach ( TextBlock childBlock in physicsModelBlock.Children )
			{
				//body
				if ( childBlock.Name == "body" || childBlock.Name == "solid" )
				{
					Body body = PhysicsWorld.Instance.CreateBody();
					AddBody( body );
					if ( !body.Load( childBlock, sourceFile ) )
						return false;
				}
			}

			//joint
			foreach ( TextBlock childBlock in physicsModelBlock.Children )
			{
				if ( childBlock.Name == "joint" )
				{
					// Enum.Parse with ignoreCase set to true accepts the lowercase type names that
					// Save writes.
					Joint.Type type = (Joint.Type)Enum.Parse( typeof( Joint.Type ), childBlock.GetAttribute( "type" ), true );

					string name1 = childBlock.GetAttribute( "body1" );
					// When solid1 or solid2 is present, it overrides body1 or body2.
					if ( childBlock.IsAttributeExist( "solid1" ) )
						name1 = childBlock.GetAttribute( "solid1" );

					string name2 = childBlock.GetAttribute( "body2" );
					if ( childBlock.IsAttributeExist( "solid2" ) )
						name2 = childBlock.GetAttribute( "solid2" );

					Body body1 = GetBody( name1 );
					Body body2 = GetBody( name2 );
					if ( body1 == null )
					{
						Log.Error( "Body with name \"{0}\" not exists \"{1}\"", name1, sourceFile );
						return false;
					}
					if ( body2 == null )
					{
						Log.Error( "Body with name \"{0}\" not exists \"{1}\"", name2, sourceFile );
						return false;
					}

					Joint joint = PhysicsWorld.Instance.CreateJointByType( type, body1, body2 );
					AddJoint( joint );
					if ( !joint.Load( childBlock, sourceFile ) )
						return false;
				}
			}

			//motor
			foreach ( TextBlock childBlock in physicsModelBlock.Children )
			{
				if ( childBlock.Name == "motor" )
				{
					Motor.Type type = (Motor.Type)Enum.Parse( typeof( Motor.Type ), childBlock.GetAttribute( "type" ), true );

					Motor motor = null;

					switch ( type )
					{
					case Motor.Type.Geared:
						{
							string jointName = childBlock.GetAttribute( "joint" );
							// jointAxis is a numeric index, as Save writes it from GetAxisIndex.
							// It is resolved on the named joint with GetAxisByIndex.
							int jointAxisIndex = int.Parse( childBlock.GetAttribute( "jointAxis" ) );

							Joint joint = GetJoint( jointName );
							if ( joint == null )
							{
								Log.Error( "Joint with name \"{0}\" not exists \"{1}\"", jointName, sourceFile );
								return false;
							}

							Joint.RotationAxis jointAxis = joint.GetAxisByIndex( jointAxisIndex );

							motor = PhysicsWorld.Instance.CreateGearedMotor( joint, jointAxis );
						}
						break;

					case Motor.Type.Servo:
						{
							string jointName = childBlock.GetAttribute( "joint" );
							int jointAxisIndex = int.Parse( childBlock.GetAttribute( "jointAxis" ) );

							Joint joint = GetJoint( jointName );
							if ( joint == null )
							{
								Log.Error( "Joint with name \"{0}\" not exists \"{1}\"", jointName, sourceFile );
								return false;
							}

							Joint.RotationAxis jointAxis = joint.GetAxisByIndex( jointAxisIndex );

							motor = PhysicsWorld.Instance.CreateServoMotor( joint, jointAxis );
						}
						break;

					case Motor.Type.Attractor:
						{
							string name1 = childBlock.GetAttribute( "body1" );
							// Attractor motors accept the same solid1 and solid2 overrides that
							// joints use.
							if ( childBlock.IsAttributeExist( "solid1" ) )
								name1 = childBlock.GetAttribute( "solid1" );

							string name2 = childBlock.GetAttribute( "body2" );
							if ( childBlock.IsAttributeExist( "solid2" ) )
								name2 = childBlock.GetAttribute( "solid2" );

							Body body1 = GetBody( name1 );
							Body body2 = GetBody( name2 );
							if ( body1 == null )
							{
								Log.Error( "Body with name \"{0}\" not exists \"{1}\"", name1, sourceFile );
								return false;
							}
							if ( body2 == null )
							{
								Log.Error( "Body with name \"{0}\" not exists \"{1}\"", name2, sourceFile );
								return false;
							}

							motor = PhysicsWorld.Instance.CreateAttractorMotor( body1, body2 );
						}
						break;

					default:
						// Trace.Assert(false) flags a motor type that has no load branch.
						Trace.Assert( false );
						break;
					}

					AddMotor( motor );
					if ( !motor.Load( childBlock, sourceFile ) )
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Writes bodies, joints and motors in array order under one physicsModel block. Joints and
		/// motors refer to bodies and joints by Name, which Load resolves with GetBody and
		/// GetJoint.
		/// </summary>
		public void Save( TextBlock block )
		{
			//physicsModel
			TextBlock physicsModelBlock = block.AddChild( "physicsModel" );

			//body
			foreach ( Body body in Bodies )
			{
				TextBlock childBlock = physicsModelBlock.AddChild( "body" );
				body.SaveTo( childBlock );
			}

			//joint
			foreach ( Joint joint in Joints )
			{
				TextBlock childBlock = physicsModelBlock.AddChild( "joint" );
				// The type is written in lowercase; Load parses it without regard to case.
				childBlock.SetAttribute( "type", joint.JointType.ToString().ToLower() );
				childBlock.SetAttribute( "body1", joint.Body1.Name );
				childBlock.SetAttribute( "body2", joint.Body2.Name );

				joint.Save( childBlock );
			}

			//motor
			foreach ( Motor motor in Motors )
			{
				TextBlock childBlock = physicsModelBlock.AddChild( "motor" );
				childBlock.SetAttribute( "type", motor.MotorType.ToString().ToLower() );

				switch ( motor.MotorType )
				{
				case Motor.Type.Geared:
					{
						GearedMotor typedMotor = (GearedMotor)motor;
						// The axis is stored as its index on the joint, not as an object, so Load
						// can rebuild it on whichever joint carries that name.
						int index = typedMotor.Joint.GetAxisIndex( typedMotor.JointAxis );
						childBlock.SetAttribute( "joint", typedMotor.Joint.Name );
						childBlock.SetAttribute( "jointAxis", index.ToString() );
					}
					break;

				case Motor.Type.Servo:
					{
						ServoMotor typedMotor = (ServoMotor)motor;
						int index = typedMotor.Joint.GetAxisIndex( typedMotor.JointAxis );
						childBlock.SetAttribute( "joint", typedMotor.Joint.Name );
						childBlock.SetAttribute( "jointAxis", index.ToString() );
					}
					break;

				case Motor.Type.Attractor:
					{
						AttractorMotor typedMotor = (AttractorMotor)motor;
						childBlock.SetAttribute( "body1", typedMotor.Body1.Name );
						childBlock.SetAttribute( "body2", typedMotor.Body2.Name );
					}
					break;

				default:
					Trace.Assert( false );
					break;
				}

				motor.Save( childBlock );
			}
		}

		/// <summary>
		/// Loads the physic model.
		/// </summary>
		/// <param name="block">The text block for loading.</param>
		public void LoadWorldSerialization( TextBlock block )
		{
			// Reports a missing declaration through Log.Fatal.
			if ( ModelDeclaration == null )
				Log.Fatal( "PhysicsModel: LoadWorldSerialization: ModelDeclaration == null." );

			TextBlock dataBlock = block.FindChild( "physicsModelData" );
			if ( dataBlock != null )
			{
				//body
				int bodyCounter = 0;
				// Body blocks are applied to Bodies by position, so the kth body block goes to the
				// kth body. The break ignores blocks beyond Bodies.Length, and bodies without a
				// block are left as they are.
				foreach ( TextBlock childBlock in dataBlock.Children )
				{
					if ( childBlock.Name == "body" )
					{
						if ( bodyCounter == Bodies.Length )
							break;

						Body body = Bodies[ bodyCounter ];
						body.LoadWorldSerialization( childBlock );

						bodyCounter++;
					}
				}

				//joint
				{
					int jointCounter = 0;
					// Joint blocks are matched to Joints by position in the same way.
					foreach ( TextBlock childBlock in dataBlock.Children )
					{
						if ( childBlock.Name == "joint" )
						{
							if ( jointCounter == Joints.Length )
								break;

							Joint joint = Joints[ jointCounter ];
							joint.LoadWorldSerialization( childBlock );

							jointCounter++;
						}
					}

					//motor
					{
						int motorCounter = 0;
						// Motor blocks are matched to Motors by position in the same way.
						foreach ( TextBlock childBlock in dataBlock.Children )
						{
							if ( childBlock.Name == "motor" )
							{
								if ( motorCounter == Motors.Length )
									break;

								Motor motor = Motors[ motorCounter ];
								motor.LoadWorldSerialization( childBlock );

								motorCounter++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves the physic model.
		/// </summary>
		/// <param name="block">The text block for saving.</param>
		public void SaveWorldSerialization( TextBlock block )
		{
			// Reports a missing declaration through Log.Fatal.
			if ( ModelDeclaration == null )
				Log.Fatal( "PhysicsModel: SaveWorldSerialization: ModelDeclaration == null." );

			TextBlock dataBlock = block.AddChild( "physicsModelData" );

			//body
			for ( int n = 0; n < Bodies.Length; n++ )
			{
				Body body = Bodies[ n ];

				// Only elements that have a declaration counterpart at the same index are written,
				// each one saved against that counterpart. With three bodies and a two-body
				// declaration, the third body gets no block. Because writing starts at index 0
				// without gaps, positional loading lines up again.
				if ( n < ModelDeclaration.Bodies.Length )
				{
					Body declarationBody = ModelDeclaration.Bodies[ n ];

					TextBlock childBlock = dataBlock.AddChild( "body" );
					body.SaveWorldSerialization( declarationBody, childBlock );
				}
			}

			//joint
			for ( int n = 0; n < Joints.Length; n++ )
			{
				Joint joint = Joints[ n ];

				if ( n < ModelDeclaration.Joints.Length )
				{
					Joint declarationJoint = ModelDeclaration.Joints[ n ];

					TextBlock childBlock = dataBlock.AddChild( "joint" );
					joint.SaveWorldSerialization( declarationJoint, childBlock );
				}
			}

			//motor
			for ( int n = 0; n < Motors.Length; n++ )
			{
				Motor motor = Motors[ n ];

				if ( n < ModelDeclaration.Motors.Length )
				{
					Motor declarationMotor = ModelDeclaration.Motors[ n ];

					TextBlock childBlock = dataBlock.AddChild( "motor" );
					motor.SaveWorldSerialization( declarationMotor, childBlock );
				}
			}
		}

		public void PushToWorld()
		{
			// Sets the flag on bodies first, then joints, then motors.
			foreach ( Body body in Bodies )
				body.PushedToWorld = true;
			foreach ( Joint joint in Joints )
				joint.PushedToWorld = true;
			foreach ( Motor motor in Motors )
				motor.PushedToWorld = true;
		}

		public void PopFromWorld()
		{
			// Clears the flags in the reverse of PushToWorld's order: motors, then joints, then
			// bodies.
			foreach ( Motor motor in Motors )
				motor.PushedToWorld = false;
			foreach ( Joint joint in Joints )
				joint.PushedToWorld = false;
			foreach ( Body body in Bodies )
				body.PushedToWorld = false;
		}

		public void ResetTransformFromModelDeclaration( ref Vec3 position, ref Quat rotation )
		{
			// Reports through Log.Fatal when the declaration is missing or its body or joint
			// counts differ, because both loops below read the declaration arrays at the same
			// index. Motor counts are not compared, and motors are not touched here.
			if ( modelDeclaration == null )
				Log.Fatal( "PhysicsModel: ResetTransformFromModelDeclaration: modelDeclaration == null." );
			if ( modelDeclaration.Bodies.Length != bodies.Length )
				Log.Fatal( "PhysicsModel: ResetTransformFromModelDeclaration: modelDeclaration.Bodies.Length != bodies.Length." );
			if ( modelDeclaration.Joints.Length != joints.Length )
				Log.Fatal( "PhysicsModel: ResetTransformFromModelDeclaration: modelDeclaration.Joints.Length != joints.Length." );

			for ( int n = 0; n < bodies.Length; n++ )
			{
				Body body = bodies[ n ];
				Body declarationBody = modelDeclaration.Bodies[ n ];

				// Each body takes the declaration pose carried into the given pose. Its position
				// is rotated by rotation and then offset by position, and its rotation is rotation
				// times the declaration rotation. With identity rotation and position (0,0,5), a
				// declaration body at (1,0,0) ends at (1,0,5).
				Vec3 position2 = declarationBody.Position;
				Quat rotation2 = declarationBody.Rotation;

				Vec3 position3;
				Quat.Multiply( ref position2, ref rotation, out position3 );
				Vec3.Add( ref position, ref position3, out position3 );

				Quat rotation3;
				Quat.Multiply( ref rotation, ref rotation2, out rotation3 );

				body.SetTransform( ref position3, ref rotation3 );
			}

			for ( int n = 0; n < joints.Length; n++ )
			{
				Joint joint = joints[ n ];
				Joint declarationJoint = modelDeclaration.Joints[ n ];

				switch ( joint.JointType )
				{
				// Slider and fixed joints get no anchor or axis update here.
				case Joint.Type.Slider:
					break;

				case Joint.Type.Fixed:
					break;

				case Joint.Type.Hinge:
					{
						HingeJoint typedJoint = (HingeJoint)joint;
						HingeJoint typedJoint2 = (HingeJoint)declarationJoint;

						// The anchor uses the same rotate-then-offset mapping as the bodies. Axis
						// directions are only rotated, never offset, since they are directions
						// rather than points.
						typedJoint.Anchor = position + typedJoint2.Anchor * rotation;
						typedJoint.Axis.Direction = typedJoint2.Axis.Direction * rotation;
					}
					break;

				case Joint.Type.Universal:
					{
						UniversalJoint typedJoint = (UniversalJoint)joint;
						UniversalJoint typedJoint2 = (UniversalJoint)declarationJoint;

						typedJoint.Anchor = position + typedJoint2.Anchor * rotation;
						typedJoint.Axis1.Direction = typedJoint2.Axis1.Direction * rotation;
						typedJoint.Axis2.Direction = typedJoint2.Axis2.Direction * rotation;
					}
					break;

				case Joint.Type.Ball:
					{
						BallJoint typedJoint = (BallJoint)joint;
						BallJoint typedJoint2 = (BallJoint)declarationJoint;

						typedJoint.Anchor = position + typedJoint2.Anchor * rotation;
						typedJoint.Axis1.Direction = typedJoint2.Axis1.Direction * rotation;
						typedJoint.Axis2.Direction = typedJoint2.Axis2.Direction * rotation;
					}
					break;

				case Joint.Type.Hinge2:
					{
						Hinge2Joint typedJoint = (Hinge2Joint)joint;
						Hinge2Joint typedJoint2 = (Hinge2Joint)declarationJoint;

						typedJoint.Anchor = position + typedJoint2.Anchor * rotation;
						typedJoint.Axis1.Direction = typedJoint2.Axis1.Direction * rotation;
						typedJoint.Axis2.Direction = typedJoint2.Axis2.Direction * rotation;
					}
					break;

				default:
					// Trace.Assert(false) flags a joint type that has no branch.
					Trace.Assert( false );
					break;
				}
			}
		}
	}
}
