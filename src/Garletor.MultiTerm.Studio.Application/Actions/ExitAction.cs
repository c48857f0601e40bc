/*
 * Defines the Exit menu action, which closes the running Studio instance when executed.
 */
using Garletor.MultiTerm.Desktop.Platform;
using Garletor.MultiTerm.Desktop.Platform.CommandBars;

namespace Garletor.MultiTerm.Studio.Application.Actions
{
    class ExitAction : AbstractDynamicAction
    {
        public ExitAction()
            : base("Exit", "Exit")
        {
        }

        public override void Execute()
        {
            StudioPlatform.Studio.Close();
        }
    }
}
