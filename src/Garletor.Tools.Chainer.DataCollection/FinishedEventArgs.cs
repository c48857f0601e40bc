using Garletor.Tools.Common;
using System;

namespace Garletor.Tools.Chainer.DataCollection
{
  /// <summary>
  /// This class exposes the eventual completion of the control. This class also carries the eventual outcome of
  /// the plugin and the <see cref="WorkflowDirection"/> value that ought to be reported to the chainer.
  /// </summary>
  public class FinishedEventArgs : EventArgs
  {
    #region Class constructors etc.
    /// <summary>
    /// Constructor
    /// </summary>
    public FinishedEventArgs()
      : base()
    { }

    /// <summary>
    /// Constructor (used when there are no outcomes to report on)
    /// </summary>
    /// <param name="directionToGo">Value indicating whether the chainer should continue "walking the steps" backwards or forwards.</param>
    public FinishedEventArgs(WorkflowDirection directionToGo)
      : this()
    {
      // Result keeps its default success outcome here. The two value constructors are exclusive,
      // so neither sets both properties.
      this.Direction = directionToGo;
    }

    /// <summary>
    /// Constructor (used when there is an outcome to report on)
    /// </summary>
    /// <param name="outcome">A TaskResult instance containing the eventual outcome</param>
    public FinishedEventArgs(TaskResult outcome)
      : this()
    {
      // A null outcome throws instead of silently falling back to the default success result.
      this.Result = outcome ?? throw new ArgumentNullException(nameof(outcome));
    }
    #endregion

    #region Properties and Fields
    /// <summary>
    /// Direction of workflow to follow upon the control notifying the chainer about its eventual completion.
    /// </summary>
    public WorkflowDirection Direction { get; } = WorkflowDirection.NextStep;

    /// <summary>
    /// Eventual outcome of this plugin. Unless an outcome is passed to the constructor, this is a successful result.
    /// </summary>
    public TaskResult Result { get; } = new TaskResult(TaskResultTypes.Success, false);
    #endregion

    #region Overridden Methods
    /// <summary>
    /// Creates a <see cref="string"/> representation of the object.
    /// </summary>
    /// <returns>A <see cref="string"/> instance representing the object.</returns>
    public override string ToString()
    {
      // Trim strips any trailing line breaks that the Result text might end with. Lines are
      // separated by CRLF.
      return string.Format("{0}\r\nNext direction: {1}\r\nResult:\r\n{2}", this.GetType().FullName, this.Direction, this.Result).Trim();
    }
    #endregion
  }
}
