using System;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.PhysicsSystem
{
	public abstract class Joint
	{
		public enum Type
		{
			Hinge,
			Universal,
			Hinge2,
			Ball,
			Slider,
			Fixed,
		}

		public class RotationAxis
		{
			public Vec3 Direction { get; set; }
		}

		RotationAxis[] axes;
		bool disposed;

		protected Joint( Type jointType, Body body1, Body body2, int axisCount )
		{
			JointType = jointType;
			Body1 = body1;
			Body2 = body2;
			axes = new RotationAxis[ axisCount ];
			for ( int n = 0; n < axisCount; n++ )
				axes[ n ] = new RotationAxis();
		}

		public Type JointType { get; private set; }

		public string Name { get; set; }

		public object _InternalUserData { get; set; }

		public Body Body1 { get; private set; }

		public Body Body2 { get; private set; }

		public Vec3 Anchor { get; set; }

		/// <summary>
		/// Gets the index of the axis among this joint's axes, or -1 when it is not one of them.
		/// </summary>
		public int GetAxisIndex( RotationAxis axis )
		{
			return Array.IndexOf<RotationAxis>( axes, axis );
		}

		public RotationAxis GetAxisByIndex( int index )
		{
			return axes[ index ];
		}

		public bool PushedToWorld { get; set; }

		/// <summary>
		/// Gets whether the joint, or a body that it joins, is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return disposed || Body1.IsDisposed || Body2.IsDisposed; }
		}

		public void Dispose()
		{
			disposed = true;
		}

		//the attribute that a file keeps an axis direction in: axis1, axis2
		static string GetAxisAttributeName( int index )
		{
			return "axis" + ( index + 1 ).ToString();
		}

		internal bool Load( TextBlock block, string sourceFile )
		{
			if ( !block.IsAttributeExist( "name" ) )
			{
				Log.Error( "Joint: \"name\" attribute not defined \"{0}\".", sourceFile );
				return false;
			}
			Name = block.GetAttribute( "name" );
			LoadWorldSerialization( block );
			return true;
		}

		internal void Save( TextBlock block )
		{
			block.SetAttribute( "name", Name );
			block.SetAttribute( "anchor", Anchor.ToString() );
			for ( int n = 0; n < axes.Length; n++ )
				block.SetAttribute( GetAxisAttributeName( n ), axes[ n ].Direction.ToString() );
		}

		internal void CopyDataFrom( Joint source )
		{
			Name = source.Name;
			Anchor = source.Anchor;
			for ( int n = 0; n < axes.Length; n++ )
				axes[ n ].Direction = source.axes[ n ].Direction;
		}

		/// <summary>
		/// Writes the anchor and axis directions where they differ from the declaration joint's.
		/// </summary>
		internal void SaveWorldSerialization( Joint declarationJoint, TextBlock block )
		{
			if ( Anchor != declarationJoint.Anchor )
				block.SetAttribute( "anchor", Anchor.ToString() );
			for ( int n = 0; n < axes.Length; n++ )
			{
				if ( axes[ n ].Direction != declarationJoint.axes[ n ].Direction )
					block.SetAttribute( GetAxisAttributeName( n ), axes[ n ].Direction.ToString() );
			}
		}

		internal void LoadWorldSerialization( TextBlock block )
		{
			if ( block.IsAttributeExist( "anchor" ) )
				Anchor = Vec3.Parse( block.GetAttribute( "anchor" ) );
			for ( int n = 0; n < axes.Length; n++ )
			{
				string name = GetAxisAttributeName( n );
				if ( block.IsAttributeExist( name ) )
					axes[ n ].Direction = Vec3.Parse( block.GetAttribute( name ) );
			}
		}
	}
}
