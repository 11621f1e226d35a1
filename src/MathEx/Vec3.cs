using System;
using System.Globalization;

namespace Engine.MathEx
{
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public Vec3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// Adds per component, so result may be the same variable as v1 or v2.
		/// </summary>
		public static void Add( ref Vec3 v1, ref Vec3 v2, out Vec3 result )
		{
			result.X = v1.X + v2.X;
			result.Y = v1.Y + v2.Y;
			result.Z = v1.Z + v2.Z;
		}

		public static Vec3 operator +( Vec3 v1, Vec3 v2 )
		{
			Vec3 result;
			Add( ref v1, ref v2, out result );
			return result;
		}

		/// <summary>
		/// The vector turned by the rotation.
		/// </summary>
		public static Vec3 operator *( Vec3 v, Quat q )
		{
			Vec3 result;
			Quat.Multiply( ref v, ref q, out result );
			return result;
		}

		public static bool operator ==( Vec3 v1, Vec3 v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z;
		}

		public static bool operator !=( Vec3 v1, Vec3 v2 )
		{
			return !( v1 == v2 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R}", X, Y, Z );
		}

		/// <summary>
		/// Reads the text that ToString writes.
		/// </summary>
		public static Vec3 Parse( string text )
		{
			string[] parts = text.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			return new Vec3( float.Parse( parts[ 0 ], CultureInfo.InvariantCulture ),
				float.Parse( parts[ 1 ], CultureInfo.InvariantCulture ),
				float.Parse( parts[ 2 ], CultureInfo.InvariantCulture ) );
		}
	}
}
