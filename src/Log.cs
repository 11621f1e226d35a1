using System;

namespace Engine
{
	/// <summary>
	/// Writes the engine's error messages to standard error.
	/// </summary>
	public static class Log
	{
		public static void Error( string format, params object[] args )
		{
			Console.Error.WriteLine( "Error: " + string.Format( format, args ) );
		}

		/// <summary>
		/// Logs the message and returns; the caller goes on.
		/// </summary>
		public static void Fatal( string format, params object[] args )
		{
			Console.Error.WriteLine( "Fatal: " + string.Format( format, args ) );
		}
	}
}
