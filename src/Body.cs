/*
 * Holds a body's name, position and rotation and moves them to and from text blocks. Load requires
 * a name, then reuses LoadWorldSerialization for the optional position and rotation. SaveTo writes
 * all three, while SaveWorldSerialization writes only what differs from a declaration body.
 */
using Engine.MathEx;
using Engine.Utils;

namespace Engine.PhysicsSystem
{
	public class Body
	{
		internal Body()
		{
			// A new body starts unturned; Position keeps its default (0, 0, 0).
			Rotation = Quat.Identity;
		}

		public string Name { get; set; }

		public object _InternalUserData { get; set; }

		public Vec3 Position { get; set; }

		public Quat Rotation { get; set; }

		public void SetTransform( ref Vec3 position, ref Quat rotation )
		{
			Position = position;
			Rotation = rotation;
		}

		public bool PushedToWorld { get; set; }

		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}

		/// <summary>
		/// Gets the box of the body's position: a body has no shapes here.
		/// </summary>
		public void GetGlobalBounds( out Bounds result )
		{
			result = new Bounds( Position, Position );
		}

		internal bool Load( TextBlock block, string sourceFile )
		{
			// A block without a name fails the load, logged with the file name, and nothing else
			// in it is read.
			if ( !block.IsAttributeExist( "name" ) )
			{
				Log.Error( "Body: \"name\" attribute not defined \"{0}\".", sourceFile );
				return false;
			}
			Name = block.GetAttribute( "name" );
			LoadWorldSerialization( block );
			return true;
		}

		internal void SaveTo( TextBlock block )
		{
			block.SetAttribute( "name", Name );
			block.SetAttribute( "position", Position.ToString() );
			block.SetAttribute( "rotation", Rotation.ToString() );
		}

		internal void CopyDataFrom( Body source )
		{
			Name = source.Name;
			Position = source.Position;
			Rotation = source.Rotation;
		}

		/// <summary>
		/// Writes the position and rotation where they differ from the declaration body's.
		/// </summary>
		internal void SaveWorldSerialization( Body declarationBody, TextBlock block )
		{
			// Exact float comparison: any change is written, and an equal value is left out.
			if ( Position != declarationBody.Position )
				block.SetAttribute( "position", Position.ToString() );
			if ( Rotation != declarationBody.Rotation )
				block.SetAttribute( "rotation", Rotation.ToString() );
		}

		internal void LoadWorldSerialization( TextBlock block )
		{
			// An absent attribute keeps the current value, so a sparse state block overrides only
			// what it names.
			if ( block.IsAttributeExist( "position" ) )
				Position = Vec3.Parse( block.GetAttribute( "position" ) );
			if ( block.IsAttributeExist( "rotation" ) )
				Rotation = Quat.Parse( block.GetAttribute( "rotation" ) );
		}
	}
}
