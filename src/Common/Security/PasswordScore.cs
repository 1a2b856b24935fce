namespace IxnoTo.EltaNix.Common.Security
{
	/// <summary>
	/// The strength rating of a password.
	/// </summary>
	public enum PasswordScore : int
	{
		/// <summary>
		/// TooLong is -1, so any numeric comparison treats it as below even Blank.
		/// </summary>
		TooLong = -1,
		Blank = 0,
		VeryWeak = 1,
		Weak = 2,
		Medium = 3,
		Strong = 4,
		VeryStrong = 5
	}
}
