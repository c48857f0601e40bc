/*
 * Runs LocalTermbaseUpdate.exe through Hosted, pressing Return in its window, against an SQLite
 * termbase list built by MakeMtMaster. The tests check which listed termbases are copied into the
 * user's GARLETOR MultiTerm Termbases folder and under what names, and which lines reach the
 * update log. They also check how the list is found through registry values when no path is given,
 * and the single log line written when no list can be found.
 */
using System.IO;
using Xunit;

namespace Garletor.Tests
{
	/// <summary>
	/// LocalTermbaseUpdate.exe run as its users start it, against an MTMaster made here.
	/// </summary>
	public class LocalTermbaseUpdateTests
	{
		/// <summary>
		/// Window title that Hosted.Run waits for before typing the keys.
		/// </summary>
		private const string Title = "Update local termbases";

		/// <summary>
		/// Writes two .mdb files into host.Root and a Termbases table that points at them. The
		/// MXW_1 row has a null path, and the 'gone' row points at a file that is never created, so
		/// each row exercises a different branch.
		/// </summary>
		private static string MakeMtMaster(Hosted host, string folder, string fileName)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(host.Root, "legal.mdb"), "legal");
			File.WriteAllText(Path.Combine(host.Root, "glossary.mdb"), "glossary");
			string mtMaster = Path.Combine(folder, fileName);
			using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + mtMaster))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "CREATE TABLE Termbases (PhysicalName TEXT, Path TEXT, FriendlyName TEXT);" +
					"INSERT INTO Termbases VALUES ('MXW_1', NULL, 'Termbase Management'), ('legal', @path, 'Legal EN/DE'), ('glossary', @path, 'Glossary'), ('gone', @path, 'Gone');";
				// One parameter fills the Path column of all three rows that have a path.
				command.Parameters.AddWithValue("@path", host.Root);
				command.ExecuteNonQuery();
			}
			return mtMaster;
		}

		/// <summary>
		/// Destination folder under the hosted HOME.
		/// </summary>
		private static string Termbases(Hosted host) => Path.Combine(host.Home, "GARLETOR", "GARLETOR MultiTerm", "Termbases");

		/// <summary>
		/// Each test runs the program once, so the first matching file is that run's log.
		/// </summary>
		private static string Log(Hosted host) => File.ReadAllText(Directory.GetFiles(Termbases(host), "LocalTermbaseUpdate*.log")[0]);

		[Fact]
		public void CopiesListedTermbasesUnderSafeUniqueNamesAndLogsEachStep()
		{
			using (var host = new Hosted())
			{
				string mtMaster = MakeMtMaster(host, host.Root, "MTMaster.mdb");
				Directory.CreateDirectory(Termbases(host));
				// An existing Glossary.mdb forces the copy of glossary onto the next free name,
				// Glossary_1.mdb, and leaves the existing file untouched.
				File.WriteAllText(Path.Combine(Termbases(host), "Glossary.mdb"), "earlier");
				// Per-user registry value whose text the log is expected to repeat as the backup
				// location.
				host.SetRegistryValue(false, @"Software\Drarovex\MultiTerm", "Backup", "/srv/backups");

				Assert.Equal(0, host.Run("LocalTermbaseUpdate.exe", Title, "Return", mtMaster));

				// The slash in 'Legal EN/DE' is replaced by an underscore to form a file name.
				Assert.Equal("legal", File.ReadAllText(Path.Combine(Termbases(host), "Legal EN_DE.mdb")));
				Assert.Equal("earlier", File.ReadAllText(Path.Combine(Termbases(host), "Glossary.mdb")));
				Assert.Equal("glossary", File.ReadAllText(Path.Combine(Termbases(host), "Glossary_1.mdb")));
				string log = Log(host);
				Assert.Contains("data source=" + mtMaster, log);
				Assert.Contains("Executing SELECT PhysicalName, Path, FriendlyName FROM Termbases", log);
				// The MXW_1 row is left out of the log entirely.
				Assert.DoesNotContain("MXW_1", log);
				Assert.Contains("PhysicalName legal Path " + host.Root + " FriendlyName Legal EN/DE", log);
				Assert.Contains("Attempting to copy " + Path.Combine(host.Root, "glossary.mdb") + " To ", log);
				// A listed termbase whose file is missing is logged, and the run still exits with
				// 0.
				Assert.Contains(Path.Combine(host.Root, "gone.mdb") + " Does not exist", log);
				Assert.Contains("Termbase backups are also being stored in /srv/backups", log);
			}
		}

		[Theory]
		[InlineData(true, @"SOFTWARE\Drarovex\MultiTerm\ServerDatabaseInfo", "Location")]
		[InlineData(false, @"SOFTWARE\Drarovex\MultiTerm\Backup", "TermbaseBackup")]
		public void FindsMtMasterThroughTheRegistryWithoutAnArgument(bool machine, string key, string value)
		{
			using (var host = new Hosted())
			{
				string folder = Path.Combine(host.Root, "master");
				string mtMaster = MakeMtMaster(host, folder, machine ? "Central.mdb" : "MTMaster.mdb");
				// In the machine case the folder comes from Location and the file name from
				// MasterDB plus .mdb, giving Central.mdb. In the user case TermbaseBackup gives
				// the folder and the file is MTMaster.mdb.
				host.SetRegistryValue(machine, key, value, folder);
				if (machine)
					host.SetRegistryValue(true, key, "MasterDB", "Central");

				Assert.Equal(0, host.Run("LocalTermbaseUpdate.exe", Title, "Return"));

				Assert.Contains("data source=" + mtMaster, Log(host));
				Assert.True(File.Exists(Path.Combine(Termbases(host), "Glossary.mdb")));
			}
		}

		[Fact]
		public void LogsThatMtMasterCannotBeLocatedWhenNoSourceHoldsIt()
		{
			using (var host = new Hosted())
			{
				// Both the argument and the registry point to files that do not exist, so the log
				// holds only the failure line while the exit code is still 0.
				host.SetRegistryValue(true, @"SOFTWARE\Drarovex\MultiTerm\ServerDatabaseInfo", "Location", host.Root);
				host.SetRegistryValue(true, @"SOFTWARE\Drarovex\MultiTerm\ServerDatabaseInfo", "MasterDB", "Missing");

				Assert.Equal(0, host.Run("LocalTermbaseUpdate.exe", Title, "Return", Path.Combine(host.Root, "none.mdb")));

				Assert.Equal("Cannot locate MTMaster", Log(host).Trim());
			}
		}
	}
}
