/*
 * Checks the backup entry point and the mivenia32 helpers against real files in the working
 * directory. The constructor runs before each test and sets the credentials that the login cases
 * compare against. PICDB_DB selects the database file that an export copies.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace mivenia
{
	public class miveniaBackupTest
	{
		public miveniaBackupTest()
		{
			Environment.SetEnvironmentVariable("PICDB_USER", "anna");
			Environment.SetEnvironmentVariable("PICDB_PASSWORD", "geheim");
		}

		[Fact]
		public void BackupExportsAndDeletesTmpFile()
		{
			string db = Path.GetFullPath("bilder.db"), tmp = Path.GetFullPath("comm.tmp");
			File.WriteAllText(db, "Bilder");
			File.WriteAllText(tmp, "export");
			File.Delete(db + ".export");
			Environment.SetEnvironmentVariable("PICDB_DB", db);
			// With no arguments, Main returns 2 before Init or any login is tried.
			Assert.Equal(2, miveniaBackup.Main(new string[0]));
			Assert.Equal(1, miveniaBackup.Main(new[] { "anna", "falsch" }));
			// A failed login returns before DBExport, so no export file may exist.
			Assert.False(File.Exists(db + ".export"));
			// The third argument names the tmp file, which Backup deletes after exporting.
			Assert.Equal(0, miveniaBackup.Main(new[] { "anna", "geheim", tmp }));
			Assert.Equal("Bilder", File.ReadAllText(db + ".export"));
			Assert.False(File.Exists(tmp));
		}

		[Fact]
		public void DBExportFailsWithoutDatabase()
		{
			Environment.SetEnvironmentVariable("PICDB_DB", Path.GetFullPath("fehlt.db"));
			mivenia32.Init();
			Assert.Equal(1, mivenia32.ConnectToDB("anna", "geheim"));
			Assert.False(mivenia32.DBExport(0));
		}

		[Fact]
		public void GetMiveniaPathLooksBesideUpAndInRegistry()
		{
			string dir = Directory.GetCurrentDirectory(), up = Directory.GetParent(dir).FullName, reg = Directory.CreateDirectory("engine").FullName;
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetFullPath("registry"));
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\mivenia");
			key.SetValue("Programmverzeichnis", reg);
			try
			{
				// Expected paths use a backslash even though the file moves use forward slashes.
				Assert.Equal(dir + "\\picdb.dll", mivenia32.GetMiveniaPath());
				File.Move("picdb.dll", up + "/picdb.dll");
				Assert.Equal(up + "\\picdb.dll", mivenia32.GetMiveniaPath());
				File.Move(up + "/picdb.dll", reg + "/picdb.dll");
				Assert.Equal(reg + "\\picdb.dll", mivenia32.GetMiveniaPath());
				key.SetValue("Programmverzeichnis", dir);
				// The registry now names the current directory, which no longer holds picdb.dll,
				// so every location misses.
				Assert.StartsWith("Die erforderliche Programmdatei picdb.dll", Assert.Throws<Exception>(() => mivenia32.GetMiveniaPath()).Message);
			}
			finally
			{
				// Puts picdb.dll back wherever it ended up so that later tests find it.
				foreach(string f in new[] { up + "/picdb.dll", reg + "/picdb.dll" })
				{
					if(File.Exists(f))
						File.Move(f, "picdb.dll");
				}
			}
		}
	}
}
