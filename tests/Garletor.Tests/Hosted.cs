using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Garletor.Tests
{
	/// <summary>
	/// Runs a built program of the suite under Mono, as its users start it, with its own HOME and
	/// registry in a temporary folder.
	/// </summary>
	public sealed class Hosted : IDisposable
	{
		public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garletor-" + Guid.NewGuid().ToString("N"))).FullName;
		public string Home => Directory.CreateDirectory(Path.Combine(Root, "home")).FullName;
		public string Registry => Path.Combine(Root, "registry");

		/// <summary>
		/// Writes a registry value where Mono keeps it: a values.xml in the key's folder.
		/// </summary>
		public void SetRegistryValue(bool machine, string key, string name, string value)
		{
			string folder = Path.Combine(machine ? Path.Combine(Registry, "LocalMachine") : Path.Combine(Home, ".mono", "registry", "CurrentUser"),
				key.ToLowerInvariant().Replace('\\', '/'));
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "values.xml");
			string values = File.Exists(file) ? File.ReadAllText(file).Replace("</values>", "") : "<values>\n";
			File.WriteAllText(file, values + "<value name=\"" + name + "\" type=\"string\">" + System.Security.SecurityElement.Escape(value) + "</value>\n</values>");
		}

		/// <summary>
		/// Starts the program beside the tests, types the keys (xdotool's names) into the window titled
		/// closeTitle once it shows, and returns the exit code.
		/// </summary>
		public int Run(string program, string closeTitle, string keys, params string[] args)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
			{ UseShellExecute = false };
			start.EnvironmentVariables["HOME"] = Home;
			start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(start))
			{
				for (int tries = 0; tries < 60 && !process.HasExited; tries++)
				{
					if (closeTitle != null && Xdotool("search --name \"^" + closeTitle + "$\" key --window %1 --delay 300 " + keys) == 0)
						closeTitle = null;
					process.WaitForExit(1000);
				}
				if (!process.HasExited)
				{
					process.Kill();
					throw new TimeoutException(program + " did not end");
				}
				return process.ExitCode;
			}
		}

		private static int Xdotool(string args)
		{
			using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
			{
				xdotool.WaitForExit();
				return xdotool.ExitCode;
			}
		}

		public void Dispose()
		{
			Directory.Delete(Root, true);
		}
	}
}
