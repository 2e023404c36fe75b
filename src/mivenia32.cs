/*
 * Finds a native library file on disk, loads it, and passes calls through to its exported
 * functions. GetMiveniaPath tries the assembly's folder, then a configured path, then the parent
 * folder, then a registry value, and throws if none exists. Init must run first: it loads the
 * library and sets a shared static flag. Each wrapper checks that flag and does nothing, or
 * returns a default, until Init has succeeded.
 */
using System;
using System.Configuration;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace mivenia
{
	public class mivenia32 
	{
		public mivenia32() {}
		private const string MiveniaDLL = "picdb.dll";
		private const string ProgrammName = "miveniaBackup.exe";
		/// <summary>
		/// Set only by Init and never cleared.
		/// </summary>
		private static bool _bMiveniaDLLLoaded;

		[DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern IntPtr LoadLibraryEx(string fileName, IntPtr dummy, int flags) ;

		[DllImport(MiveniaDLL, SetLastError=true)]
		private static extern int WebSetTmpFile(string fileName);

		[DllImport(MiveniaDLL, SetLastError=true)]
		private static extern int WebDeleteTmpFile();

		[DllImport(MiveniaDLL, SetLastError=true)]
		private static extern int WebConnectToDB(string user, string password);

		[DllImport(MiveniaDLL, SetLastError=true)]
		private static extern int export(int showProgress);

		
		/// <summary>
		/// Returns the full path of the library, or throws if the file cannot be found.
		/// </summary>
		public static string GetMiveniaPath()
		{
			string filename = "";
			string filename2 = "";

			try
			{
				// Path out of application's directory or config
				string AssemblyLoc = Assembly.GetExecutingAssembly().Location;
				filename2 = Directory.GetParent(AssemblyLoc).ToString();
				if(System.IO.File.Exists(filename2 + "\\" + MiveniaDLL))
				{
					filename2 += ("\\" + MiveniaDLL);
				}
				else
				{
					// If this setting is empty, the index on the next line throws; the catch below
					// swallows it and the search moves on to the registry.
					filename2 = System.Configuration.ConfigurationSettings.AppSettings["pixafepath"];
					if(filename2 != null)
					{
						if (filename2[filename2.Length-1] != '/' &&  filename2[filename2.Length-1] != '\\')
						{
							filename2 += '/';
						}
						// For example, "C:/apps" becomes "C:/apps/", then every '/' is replaced
						// with two backslashes before the file name is appended.
						filename2 = filename2.Replace("/", "\\\\");
						filename2 += (MiveniaDLL);
					}
					// Also reached when the setting is missing, leaving filename2 null.
					if(!File.Exists(filename2))
					{
						filename2 = Directory.GetParent(AssemblyLoc).ToString();
						filename2 = Directory.GetParent(filename2).ToString();
						filename2 += ("\\" + MiveniaDLL);
					}
				}
			}
			catch(Exception)
			{
			}
			if(System.IO.File.Exists(filename2))
			{
				filename = filename2;
			}
			else
			{
				// Path out of registry
				RegistryKey oRegKey;
				oRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\mivenia",false);
				if(oRegKey != null) 
				{
					// If the value is missing, filename becomes just a separator plus the file
					// name, which the check below then rejects.
					filename = oRegKey.GetValue("Programmverzeichnis") as string;
					filename = filename + ("\\" + MiveniaDLL);
					oRegKey.Close();
				}
			}
			if(!File.Exists(filename))
			{
					throw new Exception("Die erforderliche Programmdatei " + MiveniaDLL + " konnte nicht geladen werden. " + Environment.NewLine + 
						Environment.NewLine + "Diese Datei muss entweder selben Verzeichnis wie " + ProgrammName + " liegen " + Environment.NewLine +
						"a) oder es muss den Eintrag 'pixafepath' in der Konfigurationsdatei "+ ProgrammName + ".config geben, der den Pfad der Datei enthält" + Environment.NewLine +
						"b) oder es muss die Datei ein Verzeichnis höber liegen, " + Environment.NewLine + "c) oder es muss der Eintrag in der Registry HK_LOCAL_MACHINE " + 
						"'SOFTWARE\\mivenia Programmverzeichnisdefiniert sein!"); 		
			}
			return filename;
		
		}

		/**************************************************/
		/**** External Functions                       ****/
		/**************************************************/ 
		public static void Init()
		{
			string filename = GetMiveniaPath();
			// Loading by full path lets the later DllImport calls, which use only the file name,
			// bind to this already loaded module.
			LoadLibraryEx(filename,System.IntPtr.Zero, 8);
			_bMiveniaDLLLoaded = true;
		}
		
		/// <summary>
		/// Configures the path where the tmpfile (containing comm.exe-commands) is stored.
		/// </summary>
		/// <param name="name">filename</param>
		public void SetTmpFileName(String name)
		{
			if(_bMiveniaDLLLoaded)
			{
				WebSetTmpFile(name);
			}
		}
		
		/// <summary>
		/// Deletes the tmpfile that contains comm.exe-commands.
		/// </summary> 
		public static void DeleteTmpFile()
		{
			if(_bMiveniaDLLLoaded)
			{
				WebDeleteTmpFile();
			}
		}

		public static bool DBExport(int showProgress)
		{
			// The native export reports success as 0.
			if(_bMiveniaDLLLoaded)
				return (export(showProgress) == 0);
			else
				return false;
		}

		public static int ConnectToDB(string user, string pass)
		{
			if(_bMiveniaDLLLoaded)
				return WebConnectToDB(user, pass);
			// 0 is also returned before Init, so callers cannot tell this apart from a native
			// result of 0.
			return 0;
		}
	}
}
