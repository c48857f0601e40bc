// Stand-in for the screen text-capture COM library WCaptureXLib, which reads the text under a point
// of another program's window. This machine has no such library and no Windows screen to read: the
// stand-in knows where the mouse is and captures no text.
using System.Windows.Forms;

namespace WCaptureXLib
{
    /// <summary>
    /// What to capture: a window, the start and end points of the capture and its options.
    /// </summary>
    public interface IWInput
    {
        int Hwnd { get; set; }
        int StartX { get; set; }
        int StartY { get; set; }
        int EndX { get; set; }
        int EndY { get; set; }
        int Options { get; set; }
        string OCRLanguage { get; set; }
    }

    public interface WInput : IWInput
    {
    }

    public class WInputClass : WInput
    {
        public int Hwnd { get; set; }
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int EndX { get; set; }
        public int EndY { get; set; }
        public int Options { get; set; }
        public string OCRLanguage { get; set; }
    }

    /// <summary>
    /// The text captured and the position of the character under the point.
    /// </summary>
    public interface IWResult
    {
        string Text { get; }
        int CharIndex { get; set; }
    }

    public interface IWCaptureX
    {
        IWResult Capture(IWInput input);
        void GetCursorInfo(out int x, out int y, out int hwnd);
    }

    public class WCaptureXClass : IWCaptureX
    {
        /// <summary>
        /// No screen text can be read here: the result holds no text.
        /// </summary>
        public IWResult Capture(IWInput input)
        {
            return new WResult();
        }

        /// <summary>
        /// The mouse position; no window of another program is under it here.
        /// </summary>
        public void GetCursorInfo(out int x, out int y, out int hwnd)
        {
            x = Cursor.Position.X;
            y = Cursor.Position.Y;
            hwnd = 0;
        }

        private class WResult : IWResult
        {
            public string Text => null;
            public int CharIndex { get; set; }
        }
    }

    /// <summary>
    /// The accessible control at a screen point: its value and name.
    /// </summary>
    public interface IUIControl
    {
        void CreateFromScreenPoint(int x, int y);
        string Value { get; }
        string Name { get; }
    }

    public class UIControlClass : IUIControl
    {
        /// <summary>
        /// No other program's controls can be reached here: the control has no value or name.
        /// </summary>
        public void CreateFromScreenPoint(int x, int y)
        {
        }

        public string Value => string.Empty;
        public string Name => string.Empty;
    }
}
