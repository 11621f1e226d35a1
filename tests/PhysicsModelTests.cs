/*
 * Checks PhysicsModel with xUnit. The facts cover the naming and lookup of created parts,
 * destroying parts together with those that depend on them, clearing and disposing, bounds, push
 * and pop, copying, and saving and loading. They also cover the transform reset, world state,
 * editor members, load errors, and Quat turning and composition. CreateModel builds one fixed
 * declaration, and AssertModel checks a model against it, including that joints and motors link to
 * that model's own bodies and joint. The save and load facts pass the declaration through
 * SaveToText and LoadText, which goes by a temporary file into PhysicsWorld.LoadPhysicsModel, so
 * one text yields both a runtime model and its declaration.
 */
using System;
using System.ComponentModel;
using System.IO;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Utils;
using Xunit;

namespace PhysicsSystem.Tests
{
	public class PhysicsModelTests
	{
		/// <summary>
		/// Both the sine and cosine of 45 degrees, the half angle a quaternion uses for a 90-degree
		/// turn; as a float it is rounded, so turned vectors are compared with AssertNear.
		/// </summary>
		static readonly float half = (float)Math.Sqrt( 0.5 );
		//90 degrees about Z
		static readonly Quat turnZ = new Quat( 0, 0, half, half );

		//two bodies, a universal joint, motors on each of its axes and a disabled attractor
		static PhysicsModel CreateModel()
		{
			PhysicsModel model = new PhysicsModel();
			Body body1 = model.CreateBody();
			Body body2 = model.CreateBody();
			body1.Position = new Vec3( 1, 2, 3 );
			body2.Position = new Vec3( -1, 0, 5 );
			// A unit quaternion (0.36 + 0.64 = 1) that is not the identity, so a rotation other
			// than the default must survive saving and loading.
			body2.Rotation = new Quat( 0, 0.6f, 0, 0.8f );
			UniversalJoint joint = (UniversalJoint)model.CreateJoint( Joint.Type.Universal, body1, body2 );
			joint.Anchor = new Vec3( 0, 1, 0 );
			joint.Axis1.Direction = new Vec3( 1, 0, 0 );
			joint.Axis2.Direction = new Vec3( 0, 0, 1 );
			model.CreateGearedMotor( joint, joint.Axis2 );
			model.CreateServoMotor( joint, joint.Axis1 );
			// The bodies go in reversed and the motor disabled, so AssertModel can see that body
			// order and a false Enabled both survive copying and saving.
			model.CreateAttractorMotor( body2, body1 ).Enabled = false;
			return model;
		}

		//the model holds what CreateModel builds, linked among its own parts
		static void AssertModel( PhysicsModel model )
		{
			// Bodies keep their creation order and the names body1 and body2.
			Assert.Equal( new string[] { "body1", "body2" }, Array.ConvertAll( model.Bodies, body => body.Name ) );
			Body body1 = model.Bodies[ 0 ];
			Body body2 = model.Bodies[ 1 ];
			Assert.Equal( new Vec3( 1, 2, 3 ), body1.Position );
			Assert.Equal( Quat.Identity, body1.Rotation );
			Assert.Equal( new Vec3( -1, 0, 5 ), body2.Position );
			Assert.Equal( new Quat( 0, 0.6f, 0, 0.8f ), body2.Rotation );

			UniversalJoint joint = (UniversalJoint)Assert.Single( model.Joints );
			Assert.Equal( "universalJoint1", joint.Name );
			// Same, not Equal: the joint must point at this model's own body objects, which
			// matters when the model is a copy or a reload.
			Assert.Same( body1, joint.Body1 );
			Assert.Same( body2, joint.Body2 );
			Assert.Equal( new Vec3( 0, 1, 0 ), joint.Anchor );
			Assert.Equal( new Vec3( 1, 0, 0 ), joint.Axis1.Direction );
			Assert.Equal( new Vec3( 0, 0, 1 ), joint.Axis2.Direction );

			Assert.Equal( new string[] { "gearedMotor1", "servoMotor1", "attractorMotor1" },
				Array.ConvertAll( model.Motors, motor => motor.Name ) );
			GearedMotor geared = (GearedMotor)model.Motors[ 0 ];
			ServoMotor servo = (ServoMotor)model.Motors[ 1 ];
			AttractorMotor attractor = (AttractorMotor)model.Motors[ 2 ];
			Assert.Same( joint, geared.Joint );
			// The motor must hold the very axis object of this model's joint, Axis2 as CreateModel
			// chose, not an equal axis from another model.
			Assert.Same( joint.Axis2, geared.JointAxis );
			Assert.Same( joint, servo.Joint );
			Assert.Same( joint.Axis1, servo.JointAxis );
			Assert.Same( body2, attractor.Body1 );
			Assert.Same( body1, attractor.Body2 );
			Assert.True( geared.Enabled );
			Assert.False( attractor.Enabled );
		}

		/// <summary>
		/// Saves the model into a fresh root block and returns its text form, the text that
		/// LoadText reads back.
		/// </summary>
		static string SaveToText( PhysicsModel model )
		{
			//an empty text gives an empty root block
			TextBlock block = TextBlock.Parse( "", out string error );
			model.Save( block );
			return block.DumpToString();
		}

		static PhysicsModel LoadText( string text )
		{
			// A temporary file, because LoadPhysicsModel takes a file name; it reads the whole
			// file before returning, and finally deletes the file even when loading throws.
			string fileName = Path.GetTempFileName();
			try
			{
				File.WriteAllText( fileName, text );
				return PhysicsWorld.Instance.LoadPhysicsModel( fileName );
			}
			finally
			{
				File.Delete( fileName );
			}
		}

		static void AssertNear( Vec3 expected, Vec3 actual )
		{
			// Five decimal places, since the turns use the rounded float half and a coordinate
			// meant to be 8 may land just beside it.
			Assert.Equal( expected.X, actual.X, 5 );
			Assert.Equal( expected.Y, actual.Y, 5 );
			Assert.Equal( expected.Z, actual.Z, 5 );
		}

		[Fact]
		public void CreateMethodsNameTheParts()
		{
			PhysicsModel model = new PhysicsModel();
			Body body1 = model.CreateBody();
			Body body2 = model.CreateBody();
			HingeJoint hinge = (HingeJoint)model.CreateJoint( Joint.Type.Hinge, body1, body2 );
			// The System.Type overload names by the same per-type count as the enum one:
			// ballJoint1 sits between hingeJoint1 and hingeJoint2.
			BallJoint ball = (BallJoint)model.CreateJoint( typeof( BallJoint ), body1, body2 );
			model.CreateJoint( Joint.Type.Hinge, body2, body1 );
			model.CreateGearedMotor( hinge, hinge.Axis );
			Motor servo = model.CreateServoMotor( ball, ball.Axis2 );
			model.CreateAttractorMotor( body1, body2 );

			Assert.Equal( new string[] { "body1", "body2" }, Array.ConvertAll( model.Bodies, body => body.Name ) );
			Assert.Equal( new string[] { "hingeJoint1", "ballJoint1", "hingeJoint2" },
				Array.ConvertAll( model.Joints, joint => joint.Name ) );
			Assert.Equal( new string[] { "gearedMotor1", "servoMotor1", "attractorMotor1" },
				Array.ConvertAll( model.Motors, motor => motor.Name ) );
			Assert.Same( body2, model.GetBody( "body2" ) );
			Assert.Same( ball, model.GetJoint( "ballJoint1" ) );
			Assert.Same( servo, model.GetMotor( "servoMotor1" ) );
			// A name that no part has gives null.
			Assert.Null( model.GetBody( "body3" ) );
		}

		[Fact]
		public void DestroyDropsThePartsThatDependOnIt()
		{
			PhysicsModel model = new PhysicsModel();
			Body body1 = model.CreateBody();
			Body body2 = model.CreateBody();
			Body body3 = model.CreateBody();
			HingeJoint hinge = (HingeJoint)model.CreateJoint( Joint.Type.Hinge, body1, body2 );
			model.CreateJoint( Joint.Type.Slider, body2, body3 );
			model.CreateJoint( Joint.Type.Fixed, body3, body1 );
			Motor geared = model.CreateGearedMotor( hinge, hinge.Axis );
			model.CreateAttractorMotor( body2, body3 );
			model.CreateAttractorMotor( body3, body1 );
			Motor attractor = model.CreateAttractorMotor( body1, body2 );

			// body3 is in the slider and fixed joints and two of the attractors, so those four go
			// with it; the hinge, its geared motor and the body1-body2 attractor stay.
			model.DestroyBody( body3 );
			Assert.Equal( new Body[] { body1, body2 }, model.Bodies );
			Assert.Equal( new Joint[] { hinge }, model.Joints );
			Assert.Equal( new Motor[] { geared, attractor }, model.Motors );

			// Destroying the hinge also drops the geared motor that drives its axis.
			model.DestroyJoint( hinge );
			Assert.Empty( model.Joints );
			Assert.Equal( new Motor[] { attractor }, model.Motors );

			// Destroying a motor disposes it and leaves the bodies it used in place.
			model.DestroyMotor( attractor );
			Assert.Empty( model.Motors );
			Assert.True( attractor.IsDisposed );
			Assert.Equal( new Body[] { body1, body2 }, model.Bodies );
		}

		[Fact]
		public void ClearAndDisposeReleaseEveryPart()
		{
			PhysicsModel model = CreateModel();
			Body body = model.Bodies[ 0 ];
			Joint joint = model.Joints[ 0 ];
			Motor motor = model.Motors[ 0 ];
			// Clear disposes each part it drops, so the references taken above report IsDisposed.
			model.Clear();
			Assert.Empty( model.Bodies );
			Assert.Empty( model.Joints );
			Assert.Empty( model.Motors );
			Assert.True( body.IsDisposed );
			Assert.True( joint.IsDisposed );
			Assert.True( motor.IsDisposed );

			model = CreateModel();
			body = model.Bodies[ 1 ];
			model.Dispose();
			Assert.True( body.IsDisposed );
			// After Dispose the part arrays are null rather than empty.
			Assert.Null( model.Bodies );
			// A second Dispose must not throw.
			model.Dispose();
		}

		[Fact]
		public void ChildrenUserDataReachesOldAndNewParts()
		{
			PhysicsModel model = CreateModel();
			object data = new object();
			// Set after CreateModel's parts exist and before more are made, so the checks cover
			// parts both older and newer than the setting.
			model._ChildrenInternalUserData = data;
			Body body = model.CreateBody();
			model.CreateJoint( Joint.Type.Fixed, body, model.Bodies[ 0 ] );
			model.CreateAttractorMotor( body, model.Bodies[ 0 ] );

			Assert.All( model.Bodies, part => Assert.Same( data, part._InternalUserData ) );
			Assert.All( model.Joints, part => Assert.Same( data, part._InternalUserData ) );
			Assert.All( model.Motors, part => Assert.Same( data, part._InternalUserData ) );
			// One joint from CreateModel plus the fixed joint; three motors plus the attractor.
			Assert.Equal( 2, model.Joints.Length );
			Assert.Equal( 4, model.Motors.Length );
		}

		[Fact]
		public void GlobalBoundsSpanAllBodies()
		{
			PhysicsModel model = new PhysicsModel();
			Action<Bounds> assertBounds = expected =>
			{
				Assert.Equal( expected, model.GetGlobalBounds() );
				Bounds bounds;
				model.GetGlobalBounds( out bounds );
				Assert.Equal( expected, bounds );
			};

			// An empty model gives Bounds.Cleared, minimum float.MaxValue and maximum
			// float.MinValue, not a box at the origin.
			assertBounds( Bounds.Cleared );
			model.CreateBody().Position = new Vec3( 1, 2, 3 );
			// One body gives a box of its single point, since Body.GetGlobalBounds has no size.
			assertBounds( new Bounds( new Vec3( 1, 2, 3 ), new Vec3( 1, 2, 3 ) ) );
			model.CreateBody().Position = new Vec3( -1, 0, 5 );
			model.CreateBody().Position = new Vec3( 0, 4, -2 );
			// Per axis over (1, 2, 3), (-1, 0, 5) and (0, 4, -2): minimum x -1, y 0, z -2; maximum
			// x 1, y 4, z 5.
			assertBounds( new Bounds( new Vec3( -1, 0, -2 ), new Vec3( 1, 4, 5 ) ) );
		}

		[Fact]
		public void SavedDeclarationLoadsBackWhole()
		{
			// Runs the declaration through text and a file, then checks both the runtime model and
			// the declaration it was copied from.
			PhysicsModel model = LoadText( SaveToText( CreateModel() ) );

			AssertModel( model );
			AssertModel( model.ModelDeclaration );
			// The two hold distinct body objects, so moving the runtime model leaves the
			// declaration as loaded.
			Assert.NotSame( model.ModelDeclaration.Bodies[ 0 ], model.Bodies[ 0 ] );
		}

		[Fact]
		public void CopyHasItsOwnLinkedParts()
		{
			PhysicsModel source = CreateModel();
			PhysicsModel copy = new PhysicsModel();
			// The copy is filled from the source, so AssertModel's Same checks prove its links
			// point inside the copy.
			copy.InternalCopyDataFrom( source );

			AssertModel( copy );
			// No body or motor object of the copy may be one of the source's.
			Assert.Empty( Array.FindAll( copy.Bodies, body => Array.IndexOf( source.Bodies, body ) != -1 ) );
			Assert.NotSame( source.Joints[ 0 ], copy.Joints[ 0 ] );
			Assert.Empty( Array.FindAll( copy.Motors, motor => Array.IndexOf( source.Motors, motor ) != -1 ) );
		}

		[Fact]
		public void PushAndPopMarkEveryPart()
		{
			PhysicsModel model = CreateModel();
			// Every body, joint and motor must be marked by the push and unmarked again by the
			// pop.
			model.PushToWorld();
			Assert.All( model.Bodies, part => Assert.True( part.PushedToWorld ) );
			Assert.All( model.Joints, part => Assert.True( part.PushedToWorld ) );
			Assert.All( model.Motors, part => Assert.True( part.PushedToWorld ) );

			model.PopFromWorld();
			Assert.All( model.Bodies, part => Assert.False( part.PushedToWorld ) );
			Assert.All( model.Joints, part => Assert.False( part.PushedToWorld ) );
			Assert.All( model.Motors, part => Assert.False( part.PushedToWorld ) );
		}

		[Fact]
		public void ResetTransformMovesAndTurnsTheDeclaration()
		{
			PhysicsModel model = LoadText( SaveToText( CreateModel() ) );
			UniversalJoint joint = (UniversalJoint)model.Joints[ 0 ];
			Vec3 position = new Vec3( 10, 0, 0 );
			Quat rotation = Quat.Identity;
			// An identity rotation only shifts: body1 (1, 2, 3) becomes (11, 2, 3) and the anchor
			// (0, 1, 0) becomes (10, 1, 0).
			model.ResetTransformFromModelDeclaration( ref position, ref rotation );
			Assert.Equal( new Vec3( 11, 2, 3 ), model.Bodies[ 0 ].Position );
			Assert.Equal( new Vec3( 10, 1, 0 ), joint.Anchor );

			rotation = turnZ;
			// The reset starts again from the declaration, not from the shifted pose. turnZ maps
			// (x, y, z) to (-y, x, z), so body1 (1, 2, 3) turns to (-2, 1, 3) and moves to (8, 1,
			// 3), and the anchor goes to (9, 0, 0).
			model.ResetTransformFromModelDeclaration( ref position, ref rotation );
			AssertNear( new Vec3( 8, 1, 3 ), model.Bodies[ 0 ].Position );
			// Body1's declared identity rotation becomes exactly turnZ.
			Assert.Equal( turnZ, model.Bodies[ 0 ].Rotation );
			AssertNear( new Vec3( 9, 0, 0 ), joint.Anchor );
			// Axis directions turn but don't move: (1, 0, 0) becomes (0, 1, 0), and (0, 0, 1), on
			// the turn axis, stays.
			AssertNear( new Vec3( 0, 1, 0 ), joint.Axis1.Direction );
			AssertNear( new Vec3( 0, 0, 1 ), joint.Axis2.Direction );
			//the declaration stays where it was
			Assert.Equal( new Vec3( 1, 2, 3 ), model.ModelDeclaration.Bodies[ 0 ].Position );
		}

		[Fact]
		public void WorldStateKeepsWhatDiffersFromTheDeclaration()
		{
			string text = SaveToText( CreateModel() );
			PhysicsModel model = LoadText( text );
			Vec3 position = new Vec3( 10, 0, 0 );
			Quat rotation = Quat.Identity;
			model.ResetTransformFromModelDeclaration( ref position, ref rotation );
			// Motors[2] is the attractor that CreateModel disabled, so Enabled now differs from
			// the declaration.
			model.Motors[ 2 ].Enabled = true;

			TextBlock block = TextBlock.Parse( "", out string error );
			model.SaveWorldSerialization( block );
			TextBlock data = block.FindChild( "physicsModelData" );
			// Two bodies, one joint and three motors in that order: indexes 0 and 1 are bodies, 2
			// the joint, 3 to 5 the motors.
			Assert.Equal( 6, data.Children.Count );
			// Vec3.ToString writes 11 as "11", so the text compares exactly; the unchanged
			// rotation is left out.
			Assert.Equal( "11 2 3", data.Children[ 0 ].GetAttribute( "position" ) );
			Assert.False( data.Children[ 0 ].IsAttributeExist( "rotation" ) );
			Assert.Equal( "10 1 0", data.Children[ 2 ].GetAttribute( "anchor" ) );
			// An identity turn leaves axis1 as declared, so only the moved anchor is written.
			Assert.False( data.Children[ 2 ].IsAttributeExist( "axis1" ) );
			// The geared motor stayed enabled as declared; only the attractor's change is kept.
			Assert.False( data.Children[ 3 ].IsAttributeExist( "enabled" ) );
			Assert.True( data.Children[ 5 ].IsAttributeExist( "enabled" ) );

			PhysicsModel restored = LoadText( text );
			// The state goes through text again, so it must survive DumpToString and Parse; body2
			// (-1, 0, 5) shifted by 10 gives (9, 0, 5).
			restored.LoadWorldSerialization( TextBlock.Parse( block.DumpToString(), out error ) );
			Assert.Equal( new Vec3( 11, 2, 3 ), restored.Bodies[ 0 ].Position );
			Assert.Equal( new Vec3( 9, 0, 5 ), restored.Bodies[ 1 ].Position );
			Assert.Equal( new Vec3( 10, 1, 0 ), restored.Joints[ 0 ].Anchor );
			Assert.True( restored.Motors[ 2 ].Enabled );
		}

		[Fact]
		public void EditorMembersHandOutCopiesAndStoreArrays()
		{
			PhysicsModel model = CreateModel();
			// Clearing the lists handed to the editor must leave the model's parts in place.
			model._BodiesAsListForEditor.Clear();
			model._JointsAsListForEditor.Clear();
			model._MotorsAsListForEditor.Clear();
			Assert.Equal( 2, model.Bodies.Length );
			Assert.Single( model.Joints );
			Assert.Equal( 3, model.Motors.Length );

			Body[] bodies = new Body[] { model.Bodies[ 1 ] };
			Joint[] joints = new Joint[ 0 ];
			Motor[] motors = new Motor[ 0 ];
			model._SetBodiesForEditor( bodies );
			model._SetJointsForEditor( joints );
			model._SetMotorsForEditor( motors );
			// The setters keep the passed arrays themselves.
			Assert.Same( bodies, model.Bodies );
			Assert.Same( joints, model.Joints );
			Assert.Same( motors, model.Motors );

			PropertyDescriptor property = TypeDescriptor.GetProperties( model )[ "_BodiesAsListForEditor" ];
			// The property's converter shows the one-body array in the text form
			// CollectionTypeConverter writes.
			Assert.Equal( "Count: 1", property.Converter.ConvertToString( property.GetValue( model ) ) );
		}

		[Fact]
		public void DestroyedBodyNameIsReused()
		{
			PhysicsModel model = new PhysicsModel();
			model.CreateBody();
			Body body2 = model.CreateBody();
			model.CreateBody();
			// Names body1 to body3 are taken; removing body2 frees that name.
			model.DestroyBody( body2 );

			// The lowest free number is reused: body2 first, then body4 since 1 to 3 are taken
			// again.
			Assert.Equal( "body2", model.CreateBody().Name );
			Assert.Equal( "body4", model.CreateBody().Name );
		}

		[Fact]
		public void LoadFailsAndLogsOnBadFiles()
		{
			const string bodyA = "body\n{\nname = a\n}\n";
			const string joint = "joint\n{\ntype = hinge\nbody1 = a\nbody2 = b\nname = j\n}\n";
			// Log writes to Console.Error, so the fact captures it in a StringWriter and restores
			// the old writer in finally, even when an assertion fails.
			TextWriter error = Console.Error;
			StringWriter log = new StringWriter();
			Console.SetError( log );
			try
			{
				Assert.Null( LoadText( "physicsModel\n{\n}\n}\n" ) );
				// The log keeps growing, so each Contains searches the messages of every case so
				// far.
				Assert.Contains( "Line 4", log.ToString() );
				// The text parses, but with no physicsModel block the load must fail with that
				// message.
				Assert.Null( LoadText( "model\n{\n}\n" ) );
				Assert.Contains( "\"physicsModel\" element not defined", log.ToString() );
				// The joint names body b, but only a is declared.
				Assert.Null( LoadText( "physicsModel\n{\n" + bodyA + joint + "}\n" ) );
				Assert.Contains( "Body with name \"b\" not exists", log.ToString() );
				// No joint j is declared, so the servo motor can't find its joint.
				Assert.Null( LoadText( "physicsModel\n{\n" + bodyA + "motor\n{\ntype = servo\njoint = j\njointAxis = 0\nname = m\n}\n}\n" ) );
				Assert.Contains( "Joint with name \"j\" not exists", log.ToString() );
				// The body block has a position but no name, which Body.Load rejects.
				Assert.Null( LoadText( "physicsModel\n{\nbody\n{\nposition = 0 0 0\n}\n}\n" ) );
				Assert.Contains( "\"name\" attribute not defined", log.ToString() );
			}
			finally
			{
				Console.SetError( error );
			}
		}

		[Fact]
		public void SolidNamesStandForBodyNames()
		{
			// solid blocks load as bodies and solid1/solid2 stand for body1/body2; the joint has
			// body1 = b but solid1 = a, and Body1 must be a, so solid1 wins.
			PhysicsModel model = LoadText( "physicsModel\n{\nsolid\n{\nname = a\n}\nbody\n{\nname = b\n}\n" +
				"joint\n{\ntype = fixed\nbody1 = b\nsolid1 = a\nsolid2 = b\nname = j\n}\n" +
				"motor\n{\ntype = attractor\nsolid1 = b\nsolid2 = a\nname = m\n}\n}\n" );

			Joint joint = model.GetJoint( "j" );
			AttractorMotor motor = (AttractorMotor)model.GetMotor( "m" );
			Assert.Equal( "a", joint.Body1.Name );
			Assert.Equal( "b", joint.Body2.Name );
			Assert.Equal( "b", motor.Body1.Name );
			Assert.Equal( "a", motor.Body2.Name );
		}

		[Fact]
		public void QuatTurnsVectorsAndComposesInOrder()
		{
			Vec3 y = new Vec3( 0, 1, 0 );
			// A 90-degree turn about Z sends (x, y, z) to (-y, x, z), so y goes to -x.
			AssertNear( new Vec3( -1, 0, 0 ), y * turnZ );

			//turnZ * turnX turns by turnX first: y goes to z, which turnZ keeps
			Quat turnX = new Quat( half, 0, 0, half );
			Quat first = turnZ;
			Quat both;
			// In the other order y would first go to -x, which turnX keeps, giving (-1, 0, 0), so
			// this check tells the two orders apart.
			Quat.Multiply( ref first, ref turnX, out both );
			AssertNear( new Vec3( 0, 0, 1 ), y * both );
		}
	}
}
