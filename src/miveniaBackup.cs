using System;

namespace mivenia
{
	public class miveniaBackup
	{
		public static int Main(string[] args)
		{
			// Exit codes: 2 for a usage error, 1 for a load, login or export failure, 0 for
			// success.
			if(args.Length < 2)
			{
				Console.WriteLine("Aufruf: miveniaBackup <Benutzer> <Passwort> [Tmp-Datei]");
				return 2;
			}
			try
			{
				mivenia32.Init();
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
			return Backup(args);
		}

		// Apart from Main: Mono binds picdb.dll's imports when it compiles the caller, and only Init loads picdb.dll.
		private static int Backup(string[] args)
		{
			if(args.Length > 2)
			{
				new mivenia32().SetTmpFileName(args[2]);
			}
			if(mivenia32.ConnectToDB(args[0], args[1]) == 0)
			{
				Console.WriteLine("Anmeldung an der Datenbank fehlgeschlagen.");
				return 1;
			}
			bool ok = mivenia32.DBExport(1);
			// Runs whether or not the export succeeded, but not after a failed login.
			mivenia32.DeleteTmpFile();
			Console.WriteLine(ok ? "Export erfolgreich." : "Export fehlgeschlagen.");
			return ok ? 0 : 1;
		}
	}
}
