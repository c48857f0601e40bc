using System;
using System.Text;

using Garletor.Tools.Common;

namespace Garletor.Tools.Chainer
{
	public class StepEndingEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a successful result.
		/// </summary>
		public StepEndingEventArgs(WorkflowDirection direction) : this(direction, TaskResult.Success) {}

		/// <summary>
		/// Sets direction to forwards by default. Obviously, this 
		/// only makes sense for the finalized or aborted events.
		/// </summary>
		public StepEndingEventArgs(TaskResult outcome) : this(WorkflowDirection.Forwards, outcome) {}

		public WorkflowDirection Direction {get;} = WorkflowDirection.Forwards;

		public StepEndingEventArgs(WorkflowDirection direction, TaskResult outcome)
		{
			// A result is required, so Result is never null once constructed.
			if (outcome == null)
				throw new ArgumentNullException(nameof(outcome));

			// Direction is taken from the caller only when the outcome succeeded or was skipped.
			// Any other outcome keeps the Forwards default, whatever direction was passed.
			if (outcome.Succeeded || outcome.Skipped)
				Direction = direction;

			Result = outcome;
		}

		public TaskResult Result {get;}

		/// <summary>
		/// 'ToString' overriden to provide meaningful information.
		/// </summary>
		/// <returns>String which describes this object.</returns>
		public override string ToString()
		{
			// The output is the type name and direction line, then the result text, with the final
			// line break trimmed.
			var sb = new StringBuilder();

			//Add in our standard info.
			sb.AppendFormat("{0}: direction = {1}\r\n", GetType().FullName, Direction);

			//Add the task result info.
			sb.AppendLine("Result: " + Result);

			//Make sure that the string has no leading or trailing whitespace.
			return sb.ToString().Trim();
		}
	}
}
