using System;
using System.ComponentModel;
using System.Windows.Forms;
using Garletor.Tools.Chainer.Customisation;
using Garletor.Tools.Common;

namespace Garletor.Tools.Chainer.DataCollection
{
  /// <summary>
  /// Base/reference implementation of the visual data collector control for this chainer type plugin.
  /// When the user interface level of the chainer is such that the UI is <em>not</em> suppressed, this is just a plain skeleton on which to build.
  /// </summary>
  /// <remarks><para>If the UI mode of the chainer is <em>not</em> <see cref="UserInterfaceLevel.Normal"/>, the control does nothing and
  /// immediately raises its <see cref="Finished"/> event to the same direction as which it was called up.</para></remarks>
  public class CollectorControl : UserControl, System.ComponentModel.ISupportInitialize
  {
    #region Class constructor etc.
    /// <summary>
    /// Constructor
    /// </summary>
    public CollectorControl()
    {
      // This call is required by the designer.
      this.InitializeComponent();
    }
    #endregion
    /// <summary>
    /// Event for reporting the eventual completion of the data collector control.
    /// </summary>
    public event EventHandler<FinishedEventArgs> Finished;

    #region Overrides of the UserControl and non-IDataCollectorControl members of this class
    /// <summary>
    /// Called when the chainer has determined that it is appropriate to show this control to the user.
    /// The step number indicates which step in the sequence this host control is being called upon to perform.
    /// </summary>
    /// <param name="stepNumber">The step number in the chainer's sequence of steps to perform.</param>
    /// <param name="direction">Indicates whether the chainer is "walking the steps sequence" forwards or backwards.</param>
    public virtual void Run(int stepNumber, WorkflowDirection direction)
    {
      // If the user interface level is not full interactive (i.e. not "normal")
      if (ChainerServices.UILevel != UserInterfaceLevel.Normal)
      {
        // Skip the user interface stage.
        this.OnFinished(new FinishedEventArgs(direction));
        // The return only leaves this method. An override that calls base.Run still runs its own
        // code afterwards, so it must check the UI level itself before showing anything, or
        // Finished may be followed by further work.
        return;
      }
    }

    /// <summary>
    /// This method needs to be called when the plugin has completed its work and is reporting back to the chainer with the eventual outcome.
    /// </summary>
    /// <param name="e">A FinishedEventArgs instance containing event data.</param>
    public virtual void OnFinished(FinishedEventArgs e)
    {
      // Check the value of the Finished event delegate, which will be null if there are currently no event handlers. If not null, raise the event.
      this.Finished?.Invoke(this, e);
    }
    #endregion

    #region Implementation of System.ComponentModel.ISupportInitialize
    /// <summary>
    /// Signals the start of initialisation. Outside of design mode the control is docked to fill its container.
    /// </summary>
    public void BeginInit()
    {
      // Site is null when the control is created in code rather than hosted by the designer.
      // Docking to Fill only outside design mode keeps the designer surface at its fixed size.
      if ((this.Site == null) || (this.DesignMode == false))
      {
        this.Dock = DockStyle.Fill;
      }
    }

    /// <summary>
    /// Signals the end of initialisation.
    /// </summary>
    public void EndInit()
    {
    }
    #endregion

    #region Overridden Methods
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">
    /// true if managed resources should be disposed; otherwise, false.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      // components is never assigned in InitializeComponent, so it can stay null; the check keeps
      // Dispose from throwing.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      // The base call runs whether or not disposing is true, so the UserControl always gets to
      // release its own resources.
      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Designer-generated. Layout is suspended while properties are set, and scaling follows the
    /// font with 6x13 as the design-time basis.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // CollectorControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "CollectorControl";
      this.Size = new System.Drawing.Size(500, 375);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
