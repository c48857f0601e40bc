namespace Garletor.Tools.Common
{
	/// <summary>
	/// How much user interface the chainer shows.
	/// </summary>
	public enum UserInterfaceLevel
	{
		/// <summary>
		/// Full interaction: every page is shown.
		/// </summary>
		Normal,

		/// <summary>
		/// Progress only: no input is asked for.
		/// </summary>
		Passive,

		/// <summary>
		/// No user interface at all.
		/// </summary>
		Silent
	}
}
