using System;

namespace Engine.MathEx
{
	public struct Bounds
	{
		public Vec3 Minimum;
		public Vec3 Maximum;

		/// <summary>
		/// A box that holds nothing, so that the first Add takes the other box whole.
		/// </summary>
		public static readonly Bounds Cleared = new Bounds(
			new Vec3( float.MaxValue, float.MaxValue, float.MaxValue ),
			new Vec3( float.MinValue, float.MinValue, float.MinValue ) );

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		/// <summary>
		/// Widens the box to hold the other one.
		/// </summary>
		public void Add( ref Bounds bounds )
		{
			Minimum = new Vec3( Math.Min( Minimum.X, bounds.Minimum.X ), Math.Min( Minimum.Y, bounds.Minimum.Y ),
				Math.Min( Minimum.Z, bounds.Minimum.Z ) );
			Maximum = new Vec3( Math.Max( Maximum.X, bounds.Maximum.X ), Math.Max( Maximum.Y, bounds.Maximum.Y ),
				Math.Max( Maximum.Z, bounds.Maximum.Z ) );
		}
	}
}
