namespace Telrevex.Util.Log
{
	/// <summary>
	/// The log levels, from the least to the most important one.
	/// A logger writes the messages of its current level and above.
	/// </summary>
	public enum Level
	{
		/// <summary>
		/// Order matters: IsLoggable compares the values, so Finest is lowest and Severe highest.
		/// </summary>
		Finest,
		Finer,
		Fine,
		Info,
		Warning,
		Severe
	}
}
