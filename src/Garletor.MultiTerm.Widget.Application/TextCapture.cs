using System;
using System.Runtime.InteropServices;
using System.Text;
using WCaptureXLib;
using WMonitorXLib;
using System.Diagnostics;
using Garletor.MultiTerm.Core.Logging;
using log4net;
using System.Reflection;

namespace Garletor.MultiTerm.Widget.Application
{
/// <summary>
/// Captures text at a screen point in another application, trying native capture, then
/// accessibility text, then OCR, and reports through CaptureTextHandler.
/// </summary>
internal class TextCapture
{
	private bool _IsCapturing;

	[DllImport("user32.dll", CharSet=CharSet.Auto)]
	public static extern int GetWindowTextLength(HandleRef hWnd);
	[DllImport("user32.dll", CharSet=CharSet.Auto)]
	public static extern int GetWindowText(HandleRef hWnd, StringBuilder lpString, int nMaxCount);
	[DllImport("user32")]
	private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);
	private WMonitorXClass _MouseMonitor = new WMonitorXClass();
	private IWCaptureX _TextCapture = new WCaptureXClass();
	private static readonly ILog _Logger = GenericLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	public TextCapture()
	{
	}

	/// <summary>
	/// Starts (or restarts) the mouse monitor, reporting the mouse button pressed with the modifier key.
	/// </summary>
	internal void StartMouseMonitor(int mouseButton, int modifierKey)
	{
		_MouseMonitor.OnMouseMonitor -= MouseMonitorEvent;
		_MouseMonitor.OnMouseMonitor += MouseMonitorEvent;
		_MouseMonitor.Start(mouseButton, modifierKey);
	}

	public event CaptureTextHandler CaptureTextHandler;
	public event PreCaptureTextHandler PreCaptureTextHandler;

	internal void CaptureFromHotKey()
	{
		int x = 0;
		int y = 0;
		int hwnd = 0;
		IWCaptureX textCapture = new WCaptureXClass();
		textCapture.GetCursorInfo(out x, out y, out hwnd);
		CaptureWordFromXY(hwnd, x, y);
	}

	private void MouseMonitorEvent(int hwnd, int x1, int y1, int x2, int y2)
	{
		int options = 0;
		options |= 4; //draw outline
		PerformCapture(options, hwnd, x1, y1, x2, y2);
	}

	/// <summary>
	/// This method captures the full line of text at the given position
	/// </summary>
	private void CaptureWordFromXY(int Hwnd, int X, int Y)
	{
		int options = 0;
		options |= 128; //capture full line
		PerformCapture(options, Hwnd, X, Y, X, Y);
	}

	/// <summary>
	/// This method performs a capture
	/// </summary>
	/// <param name="nOptions">The current set of options used when performing the capture</param>
	/// <param name="hwnd">The window handle of the window</param>
	/// <param name="x1">The x position of the capture</param>
	/// <param name="y1">The y position of the capture</param>
	/// <param name="x2">The drag position to capture</param>
	/// <param name="y2">the drag position of the capture</param>
	private void PerformCapture(int nOptions, int hwnd, int x1, int y1, int x2, int y2)
	{
		// Windows of this process are never captured, and no events are raised for them.
		if (IsCurrentProcess(hwnd))
		{
			return;
		}

		// While a capture is running, further calls return without raising either event.
		if (_IsCapturing)
			return;

		_IsCapturing = true;
		bool bFromAA = false;

		if (PreCaptureTextHandler != null)
			PreCaptureTextHandler();

		WInput input = new WInputClass();
		input.Hwnd = hwnd;
		input.StartX = x1;
		input.StartY = y1;
		input.EndX = x2;
		input.EndY = y2;
		input.Options = nOptions;
		string capturedText = string.Empty;

		CaptureType currentCaptureType = GetCaptureTypeForWindowHandle(hwnd);
		
		try
		{
			if (CheckCaptureType(currentCaptureType, CaptureType.Native))
			{
				IWResult res = _TextCapture.Capture(input);
				if (res != null)
				{
					if ((res != null) && (res.Text != null)) 
					{
						// A point capture clamps CharIndex into the text, e.g. Text "abc" with
						// CharIndex 5 becomes 2 and -3 becomes 0; an empty Text ends at -1.
						if (x1 == x2) 
						{
							if ((res.CharIndex < 0) && (res.Text != null))
								res.CharIndex = 0;

							if ((res.CharIndex >= 0) && (res.Text != null) && (res.CharIndex >=  res.Text.Length))
								res.CharIndex = res.Text.Length - 1;
						} 
						capturedText = res.Text;
					}
				}
			}

			// Each fallback runs only when every earlier stage left the text null or empty and the
			// window's capture type allows that stage.
			if (String.IsNullOrEmpty (capturedText) && CheckCaptureType(currentCaptureType, CaptureType.FullText))
			{
				//Fallback 1
				capturedText = CaptureFullText(x1, y1);
			}

			if (String.IsNullOrEmpty(capturedText) && CheckCaptureType(currentCaptureType, CaptureType.OCR))
			{
				//Fallback 2
				//last resort, use OCR to get some text content
				nOptions |= 256;
				input.OCRLanguage = "generic";
				input.Options = nOptions;

				IWResult res = _TextCapture.Capture(input);
				if (res != null)
				{
					capturedText = res.Text;
				}
			}

			if (capturedText != null)
			{
				// Trim does not remove '\0', so NULs become spaces first; any trailing ones are
				// then trimmed away.
				capturedText = capturedText.Replace('\0', ' ');
				//clean up captures string
				capturedText = capturedText.Trim();
				// Set for any non-null result from any stage, even one that trims to empty.
				bFromAA = true;
			}
			else
			{
				capturedText = string.Empty;
			}
		}
		catch (Exception ex)
		{
			// Failures are only logged, and the handler below still runs with bFromAA false and
			// whatever text was set before the throw.
			_Logger.Info (ex.Message);
		}
		finally
		{
			_IsCapturing = false;
		}
		_IsCapturing = false;

		// Raised after the flag is cleared, so a handler may start another capture.
		if (CaptureTextHandler != null)
			CaptureTextHandler(capturedText, bFromAA);
	}

	private static bool IsCurrentProcess(int hwnd)
	{
		try
		{
			int userProcessId;
			GetWindowThreadProcessId((IntPtr)hwnd, out userProcessId);
			Process userProcess;
			userProcess = Process.GetProcessById(userProcessId);
			if (userProcess.Id == Process.GetCurrentProcess().Id) //Skip ourselves
			{
				return true;
			}
		}
		catch (Exception)
		{
		}
		// Any failure, such as the process having exited, counts as another process, so the
		// capture proceeds.
		return false;
	}

	private static string CaptureFullText(int x, int y)
	{
		  IUIControl iControl = new UIControlClass();
		  iControl.CreateFromScreenPoint(x, y);
		  string text = iControl.Value;
		  // Only an empty Value falls back to Name; a null Value is returned as is and the caller
		  // treats it like empty.
		  if (text == string.Empty)
		  {
			  text = iControl.Name;
		  }        
		  return text;
	}

	/// <summary>
	/// This method checks to see if a specific capture type is set
	/// </summary>
	/// <param name="captureType">The current capture type set</param>
	/// <param name="contains">The type to check for</param>
	/// <returns>true if the specific type is enabled, false otherwise</returns>
	private bool CheckCaptureType(CaptureType captureType, CaptureType contains)
	{
		// Every bit of contains must be set, not just one of them.
		if ((captureType & contains) == contains)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// This method returns the capture type(s) to use for a particular window
	/// </summary>
	/// <param name="hwnd">The handle of the window to check</param>
	/// <returns>The type(s) to use</returns>
	private CaptureType GetCaptureTypeForWindowHandle(int hwnd)
	{
		// This window skips native capture but still gets accessibility text and OCR.
		if (IsGarletorAuthorAssistantResults(hwnd))
		{
			return CaptureType.FullText | CaptureType.OCR;
		}

		return CaptureType.Native | CaptureType.FullText | CaptureType.OCR;
	}

	private bool IsGarletorAuthorAssistantResults(int hwnd)
	{
		try
		{
			//check hwnd title
			int len = GetWindowTextLength(new HandleRef(this, (IntPtr)hwnd)) * 2;
			// Capacity is twice the title length, so the buffer has room for the terminator that
			// nMaxCount counts.
			StringBuilder sb = new StringBuilder(len);
			GetWindowText(new HandleRef(this, (IntPtr)hwnd), sb, sb.Capacity);

			//get hwnd's process dlls
			int userProcessId;
			GetWindowThreadProcessId((IntPtr)hwnd, out userProcessId);

			// The title must match exactly and case-sensitively, and the module check runs only
			// for such windows.
			if (sb.ToString().Equals("Tab1"))
			{
				if (ProcessHasLoadedModule (userProcessId, "S42AA.dll"))
				{
					return true;
				}
			}
		}
		catch (Exception)
		{
		}
		// Any failure, including Modules throwing, returns false, so native capture stays enabled.
		return false;
	}

	private bool ProcessHasLoadedModule(int processId, string moduleName)
	{
		//get processes modules
		Process process = Process.GetProcessById (processId);
		ProcessModuleCollection modules = process.Modules;

		foreach (ProcessModule module in modules)
		{
			if (module.ModuleName.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}


}
}
