using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace Garletor.MultiTerm.Tools
{
	class Program
	{

		// Private fields
		private static string _TargetLocation = null;
		private static string _PreviousDefaultMdbLocation = null;
		private static string _BackupMdbLocation = null;
		private static string _LogFile = null;

		/// <summary>
		/// Where we have copied termbases/backup failures
		/// </summary>
		private static string TargetLocation
		{
			get
			{
				if (!String.IsNullOrEmpty(_TargetLocation))
				{
					return _TargetLocation;
				}
				_TargetLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Properties.Settings.Default.TermbasesPath);
				if (!Directory.Exists(_TargetLocation))
				{
					Directory.CreateDirectory(_TargetLocation);
				}
				return _TargetLocation;
			}
		}

		
		/// <summary>
		/// The default location for MTMaster.
		/// </summary>
		private static string PreviousDefaultMdbLocation
		{
			get
			{
				if (!String.IsNullOrEmpty(_PreviousDefaultMdbLocation))
				{
					return _PreviousDefaultMdbLocation;
				}
				_PreviousDefaultMdbLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.OldMTMasterPath);
				return _PreviousDefaultMdbLocation;
			}
		}

		/// <summary>
		/// The default location for a backup 
		/// </summary>
		private static string BackupMdbLocation
		{
			get
			{
				if (!String.IsNullOrEmpty(_BackupMdbLocation))
				{
					return _BackupMdbLocation;
				}
				_BackupMdbLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.MTMasterBackupPath);
				return _BackupMdbLocation;
			}
		}

		/// <summary>
		/// Logging of the termbases copied/failed and where MTMaster was found to work with.
		/// </summary>
		private static string LogFile
		{
			get
			{
				// The cached name must be reused. Once the file below is created it exists, so
				// recomputing would pick a new unique name and split one run's messages across
				// several logs.
				if (!String.IsNullOrEmpty(_LogFile))
				{
					return _LogFile;
				}
				// Reading TargetLocation first creates the folder the log file is created in.
				_LogFile = Path.Combine(TargetLocation, Properties.Settings.Default.LogFile + ".log");
				// Each run gets its own log: if LocalTermbaseUpdate.log exists this becomes
				// LocalTermbaseUpdate_1.log, then _2, and so on.
				_LogFile = GetUniqueFileName(_LogFile);
				if (! File.Exists(_LogFile))
				{
					var file = File.Create(_LogFile);
					file.Close();
				}

				return _LogFile;
			}
		}

		/// <summary>
		/// Finds MTMaster and copies every listed termbase .mdb into TargetLocation under its
		/// friendly name, logging each step. It then notes the backup location and shows where the
		/// copies and log are.
		/// </summary>
		static void Main(string[] args)
		{
			try
			{
				// Open a connection to MTMaster
				String mtMaster = GetMtMaster(args);
				if (String.IsNullOrEmpty(mtMaster))
				{
					WriteMessage(strings.CannotLocateMTMaster);
					return;
				}

				String connectionString = "Provider=Microsoft.JET.OLEDB.4.0;data source=" + mtMaster;
				OleDbCommand cmd = new OleDbCommand();
				using OleDbConnection conn = new OleDbConnection(connectionString);

				WriteMessage(strings.OpenWithConnectionString + connectionString);
				conn.Open();
				cmd.Connection = conn;

				// Get all the termbases, path and friendly names
				cmd.CommandText = "SELECT PhysicalName, Path, FriendlyName FROM Termbases"; //MXW_1 is Termbase Management
				WriteMessage(strings.Executing + "SELECT PhysicalName, Path, FriendlyName FROM Termbases");

				using OleDbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					WriteMessage("--------------------------------------------------------------------------------");
					String physicalName = reader.IsDBNull(0) ? null : reader.GetString(0);
					String path = reader.IsDBNull(1) ? null : reader.GetString(1);
					String friendlyName = reader.IsDBNull(2) ? null : reader.GetString(2);

					//	Skip Termbase Management
					if ((String.IsNullOrEmpty(path)) && ("MXW_1".Equals(physicalName, StringComparison.CurrentCultureIgnoreCase))) continue;


					WriteMessage(strings.PhysicalName + physicalName + strings.Path + path + strings.FriendlyName + friendlyName);

					if (String.IsNullOrEmpty(physicalName) || String.IsNullOrEmpty(path) || String.IsNullOrEmpty(friendlyName))
					{
						WriteMessage(strings.CannotRenameTermbase);
						continue;
					}

					// Do the physical name and path combine to a termbase mdb
					String sourcePath = Path.Combine(path, physicalName + ".mdb");

					// Make sure filename is okay to write
					friendlyName = GetSafeFileName(friendlyName);

					// Setup the destination path
					String destPath = Path.Combine(TargetLocation, friendlyName + ".mdb");
					// File.Copy does not overwrite, so an earlier copy is left alone and the new
					// one gets a numbered name. For example, if Glossary.mdb exists,
					// Glossary_1.mdb is used.
					destPath = GetUniqueFileName(destPath);

					if (File.Exists(sourcePath))
					{
						try
						{
							WriteMessage(strings.AttemptingToCopy + sourcePath + strings.To + destPath);
							File.Copy(sourcePath, destPath);
							WriteMessage(strings.CopySuccess);
						}
						catch (Exception ex)
						{
							WriteMessage(ex.Message);
						}
					}
					else
						WriteMessage(sourcePath + strings.DoesNotExist);
				}
				reader.Close();
				conn.Close();
			}
			catch (Exception ex)
			{
				WriteMessage(ex.Message);
			}

			// This runs after the outer catch, so the backup location is logged and the message
			// box shown even when MTMaster could not be opened or read.
			WriteBackupMessage();

			String message = String.Format(strings.LocalTermbasesUpdated, TargetLocation, LogFile);
			MessageBox.Show(message, strings.LocalTermbaseUpdate, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Publish where Multiterm is backing up to
		/// </summary>
		private static void WriteBackupMessage()
		{
			// Is there a backup configured in the UI.
			try
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Drarovex\\MultiTerm");
				if (key != null)
				{
					Object backupPath = key.GetValue("Backup");
					key.Close();
					if (backupPath != null)
					{
						WriteMessage("--------------------------------------------------------------------------------");
						WriteMessage(strings.TermbaseBackups + backupPath);
					}
				}
			}
			catch (Exception ex)
			{
				WriteMessage(ex.Message);
			}
		}


		/// <summary>
		/// Tries the sources in order and keeps the first one whose file exists: the argument, the
		/// server database registry entry, the user's backup registry entry, then the two default
		/// paths. Returns null when none exist.
		/// </summary>
		private static String GetMtMaster(String[] args)
		{
			String mtMaster = null;
			// Check the first argument is the MTMaster file
			try
			{
				if ((args.Length > 0) && File.Exists(args[0]))
				{
					mtMaster = args[0];
				}
			}
			catch (Exception ex)
			{
				WriteMessage(ex.Message);
			}

			// Check is MultiTerm Server Database Mode
			if (mtMaster == null)
			{
				// Each source catches its own errors, so a failed registry read falls through to
				// the next source.
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Drarovex\\MultiTerm\\ServerDatabaseInfo");
					if (key != null)
					{
						Object mmLocation = key.GetValue("Location");
						Object mmDB = key.GetValue("MasterDB");
						if (mmLocation != null && mmDB != null)
						{
							// MasterDB holds the database name without its extension.
							mtMaster = Path.Combine(mmLocation.ToString(), mmDB + ".mdb");
							if (!File.Exists(mtMaster))
								mtMaster = null;
						}
						key.Close();
					}
				}
				catch (Exception ex)
				{
					WriteMessage(ex.Message);
				}
			}

			// Check the user backup location
			if (mtMaster == null)
			{
				try
				{
					RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Drarovex\\MultiTerm\\Backup");
					if (key != null)
					{
						Object mmLocation = key.GetValue("TermbaseBackup");
						if (mmLocation != null)
						{
							mtMaster = Path.Combine(mmLocation.ToString(), "MTMaster.mdb");
							if (!File.Exists(mtMaster))
								mtMaster = null;
						}
						key.Close();
					}
				}
				catch (Exception ex)
				{
					WriteMessage(ex.Message);
				}
			}

			// Check the previous default location
			if ((mtMaster == null) && File.Exists(PreviousDefaultMdbLocation))
			{
				mtMaster = PreviousDefaultMdbLocation;
			}

			// Check the backup default location
			if ((mtMaster == null) && File.Exists(BackupMdbLocation))
			{
				mtMaster = BackupMdbLocation;
			}

			return mtMaster;
		}

		/// <summary>
		/// Make sure that the file name doesn't have characters that could cause a problem.
		/// </summary>
		private static String GetSafeFileName(String fileName)
		{
			String safeFileName = fileName;
			// Each invalid character becomes an underscore, then runs of underscores collapse.
			// "A<>B" gives "A__B", then "A_B". Underscores already in the name collapse as well.
			foreach (char invalidChar in Path.GetInvalidFileNameChars())
			{
				safeFileName = safeFileName.Replace(invalidChar.ToString(), "_");
			}
			while (safeFileName.Contains("__"))
				safeFileName = safeFileName.Replace("__", "_");
			// Caps the name at 260 characters before ".mdb" and the target folder are added.
			if (safeFileName.Length > 260)
				safeFileName = safeFileName.Remove(260);

			return safeFileName;
		}

		/// <summary>
		/// Work out a unique file name for the path.  If the path file doesn't exist then it is returned
		/// </summary>
		private static String GetUniqueFileName(String path)
		{
			if (!File.Exists(path))
			{
				return path;
			}
			String filename = Path.GetFileNameWithoutExtension(path);
			String extension = Path.GetExtension(path);
			String dir = Path.GetDirectoryName(path);

			// Numbering starts at 1 and the first free name wins, so a gap left by a deleted file
			// is filled first.
			int count = 1;
			while (true)
			{
				String test = filename + "_" + count + extension;
				test = Path.Combine(dir, test);
				if (!File.Exists(test))
					return test;
				count++;
			}
		}

		/// <summary>
		/// Write the message to a log file
		/// </summary>
		static void WriteMessage(String message)
		{
			// The writer is opened and closed for each message, so every line reaches the file
			// before the next step runs.
			StreamWriter w = File.AppendText(LogFile);
			w.WriteLine(message);
			w.Close();
		}
	}
}
