using System;

namespace Garletor.Tools.Common
{
	/// <summary>
	/// The outcome of a chain's task.
	/// </summary>
	public class TaskResult
	{
		/// <summary>
		/// A successful outcome that needs no reboot.
		/// </summary>
		public static TaskResult Success {get;} = new TaskResult(TaskResultTypes.Success, false);

		private readonly TaskResultTypes resultType;
		private readonly bool rebootRequired;

		/// <summary>
		/// Creates an outcome.
		/// </summary>
		/// <param name="resultType">What kind of outcome it is.</param>
		/// <param name="rebootRequired">Whether the machine must be restarted to complete the task.</param>
		public TaskResult(TaskResultTypes resultType, bool rebootRequired)
		{
			this.resultType=resultType;
			this.rebootRequired=rebootRequired;
		}

		/// <summary>
		/// True when the task did its work.
		/// </summary>
		public bool Succeeded => resultType==TaskResultTypes.Success;

		/// <summary>
		/// True when the task was skipped.
		/// </summary>
		public bool Skipped => resultType==TaskResultTypes.Skipped;

		/// <summary>
		/// Describes the outcome, one fact a line.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Outcome: {0}\r\nReboot required: {1}\r\n", resultType, rebootRequired);
		}
	}
}
