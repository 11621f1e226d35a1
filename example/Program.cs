using System;
using System.IO;
using Engine.MathEx;
using Engine.PhysicsSystem;
using Engine.Utils;

namespace Example
{
	/// <summary>
	/// Declares a small model, writes it to a file, loads it back and places it in the world.
	/// </summary>
	static class Program
	{
		static void Main( string[] args )
		{
			string fileName = args.Length > 0 ? args[ 0 ] : "example.physics";

			//the declaration, built in code
			PhysicsModel declaration = new PhysicsModel();
			Body body1 = declaration.CreateBody();
			Body body2 = declaration.CreateBody();
			body2.Position = new Vec3( 0, 0, 2 );
			HingeJoint hinge = (HingeJoint)declaration.CreateJoint( Joint.Type.Hinge, body1, body2 );
			hinge.Anchor = new Vec3( 0, 0, 1 );
			hinge.Axis.Direction = new Vec3( 1, 0, 0 );
			declaration.CreateGearedMotor( hinge, hinge.Axis );
			declaration.CreateAttractorMotor( body1, body2 );

			//an empty text gives an empty root block
			TextBlock block = TextBlock.Parse( "", out string error );
			declaration.Save( block );
			File.WriteAllText( fileName, block.DumpToString() );
			declaration.Dispose();

			//the runtime model, loaded from the file and placed in the world
			PhysicsModel model = PhysicsWorld.Instance.LoadPhysicsModel( fileName );
			model.PushToWorld();
			Vec3 position = new Vec3( 10, 0, 0 );
			Quat rotation = new Quat( 0, 0, (float)Math.Sqrt( 0.5 ), (float)Math.Sqrt( 0.5 ) );
			model.ResetTransformFromModelDeclaration( ref position, ref rotation );

			Console.WriteLine( "{0}:", fileName );
			Console.Write( File.ReadAllText( fileName ) );
			Console.WriteLine( "Bodies: {0}", string.Join( ", ", Array.ConvertAll( model.Bodies, b => b.Name ) ) );
			Console.WriteLine( "Joints: {0}", string.Join( ", ", Array.ConvertAll( model.Joints, j => j.Name ) ) );
			Console.WriteLine( "Motors: {0}", string.Join( ", ", Array.ConvertAll( model.Motors, m => m.Name ) ) );
			Bounds bounds = model.GetGlobalBounds();
			Console.WriteLine( "Bounds: {0} .. {1}", bounds.Minimum, bounds.Maximum );

			TextBlock state = TextBlock.Parse( "", out error );
			model.SaveWorldSerialization( state );
			Console.WriteLine( "World state:" );
			Console.Write( state.DumpToString() );

			model.PopFromWorld();
			model.Dispose();
		}
	}
}
