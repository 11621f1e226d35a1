using System;
using System.Globalization;

namespace Engine.MathEx
{
	public struct Quat
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// The Hamilton product q1 * q2: the turn of q2, then that of q1.
		/// </summary>
		public static void Multiply( ref Quat q1, ref Quat q2, out Quat result )
		{
			result = new Quat(
				q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y,
				q1.W * q2.Y - q1.X * q2.Z + q1.Y * q2.W + q1.Z * q2.X,
				q1.W * q2.Z + q1.X * q2.Y - q1.Y * q2.X + q1.Z * q2.W,
				q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z );
		}

		/// <summary>
		/// The vector v turned by q.
		/// </summary>
		public static void Multiply( ref Vec3 v, ref Quat q, out Vec3 result )
		{
			//t = q.xyz x v; v + 2 * ( w * t + q.xyz x t )
			float x = q.Y * v.Z - q.Z * v.Y;
			float y = q.Z * v.X - q.X * v.Z;
			float z = q.X * v.Y - q.Y * v.X;
			result = new Vec3(
				v.X + 2 * ( q.W * x + q.Y * z - q.Z * y ),
				v.Y + 2 * ( q.W * y + q.Z * x - q.X * z ),
				v.Z + 2 * ( q.W * z + q.X * y - q.Y * x ) );
		}

		public static bool operator ==( Quat q1, Quat q2 )
		{
			return q1.X == q2.X && q1.Y == q2.Y && q1.Z == q2.Z && q1.W == q2.W;
		}

		public static bool operator !=( Quat q1, Quat q2 )
		{
			return !( q1 == q2 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0:R} {1:R} {2:R} {3:R}", X, Y, Z, W );
		}

		/// <summary>
		/// Reads the text that ToString writes.
		/// </summary>
		public static Quat Parse( string text )
		{
			string[] parts = text.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			return new Quat( float.Parse( parts[ 0 ], CultureInfo.InvariantCulture ),
				float.Parse( parts[ 1 ], CultureInfo.InvariantCulture ),
				float.Parse( parts[ 2 ], CultureInfo.InvariantCulture ),
				float.Parse( parts[ 3 ], CultureInfo.InvariantCulture ) );
		}
	}
}
