namespace Garletor.Tools.Common
{
	/// <summary>
	/// The direction in which the chainer walks its sequence of steps.
	/// </summary>
	public enum WorkflowDirection
	{
		/// <summary>
		/// Back to the previous step.
		/// </summary>
		Backwards,

		/// <summary>
		/// On to the next step.
		/// </summary>
		Forwards,

		/// <summary>
		/// On to the next step: the same value as <see cref="Forwards"/>.
		/// </summary>
		NextStep = Forwards
	}
}
