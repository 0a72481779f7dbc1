using System;

namespace ZenneVo.Logging
{
	/// <summary>
	/// Log event levels defined here as constants.
	/// </summary>
	/// <remarks>
	/// These values are defined here as constants rather than an enum for extensibility. These values
	/// do not limit what you can use as a level. Your custom log event levels
	/// should ensure that they do not conflict with the values already defined
	/// here.
	/// </remarks>
	public struct Level
	{
		/// <summary>
		/// No log event levels.
		/// </summary>
		public const int Off=0;

		/// <summary>
		/// Critical log events. These are usually exceptions.
		/// </summary>
		public const int Error=256;

		/// <summary>
		/// Warning log events. These are usually inconsistencies in program execution.
		/// </summary>
		public const int Warning=512;

		/// <summary>
		/// Information messages. These are activities that the program need to track.
		/// </summary>
		public const int Info=1024;

		/// <summary>
		/// These are casual information that are useless 90% of the time.
		/// </summary>
		public const int Verbose=2048;

		/// <summary>
		/// Converts the specified log event level number into its corresponding
		/// friendly name.
		/// </summary>
		/// <param name="level">
		/// The log event level number.
		/// </param>
		/// <returns>
		/// String containing the friendly name of the log event level.
		/// </returns>
		public static string GetName(int level)
		{
			// The thresholds are upper bounds rather than exact values. Anything up to 256 is
			// "Error", including Off and negative values. 257–512 is "Warning" and 513–1024 is
			// "Info". Everything above, including int.MaxValue, is "Verbose". The result is never
			// null.
			if(level<=Error)
				return "Error";
			else if(level<=Warning)
				return "Warning";
			else if(level<=Info)
				return "Info";
			else
				return "Verbose";
		}
	}
}
