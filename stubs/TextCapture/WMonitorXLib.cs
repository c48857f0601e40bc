// Stand-in for the mouse-monitor COM library WMonitorXLib, which reports a mouse gesture (a button
// pressed with a modifier key held) over another program's window. This machine has no such hook:
// the stand-in is started and stopped but raises no event.
namespace WMonitorXLib
{
    /// <summary>
    /// Reports the window and the start and end points of a gesture.
    /// </summary>
    public delegate void MouseMonitorHandler(int hwnd, int x1, int y1, int x2, int y2);

    public class WMonitorXClass
    {
#pragma warning disable CS0067 // no gesture is ever seen here
        public event MouseMonitorHandler OnMouseMonitor;
#pragma warning restore CS0067

        /// <summary>
        /// Starts watching for the mouse button (1 left, 2 right) pressed with the modifier key.
        /// </summary>
        public void Start(int mouseButton, int modifierKey)
        {
        }

        /// <summary>
        /// Stops watching.
        /// </summary>
        public void Stop()
        {
        }
    }
}
