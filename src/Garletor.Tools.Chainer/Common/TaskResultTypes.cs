namespace Garletor.Tools.Common
{
	/// <summary>
	/// The kinds of outcome a chain's task can have.
	/// </summary>
	public enum TaskResultTypes
	{
		/// <summary>
		/// The task did its work.
		/// </summary>
		Success,

		/// <summary>
		/// The task was not needed and did nothing.
		/// </summary>
		Skipped,

		/// <summary>
		/// The task could not do its work.
		/// </summary>
		Failure
	}
}
