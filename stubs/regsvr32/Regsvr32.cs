// Stand-in for Windows' regsvr32.exe, run by Mono. For each DLL that it is given (a path may
// hold backslashes), it registers each class that carries a Guid attribute under
// HKCR\CLSID\{guid}\InprocServer32, with the DLL's path as default value. /s keeps it silent.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

class Regsvr32
{
	static int Main(string[] args)
	{
		bool silent = Array.Exists(args, delegate(string arg) { return arg.ToLower() == "/s"; });
		int failed = 0;
		foreach (string arg in args)
		{
			if (arg.Length == 2 && arg[0] == '/')
				continue;
			string path = Path.GetFullPath(arg.Replace('\\', '/'));
			try
			{
				foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
				{
					if (!type.IsClass || !type.IsDefined(typeof(GuidAttribute), false))
						continue;
					RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + type.GUID.ToString("B").ToUpper() + @"\InprocServer32");
					key.SetValue("", path);
					key.Close();
				}
				if (!silent)
					Console.WriteLine("DllRegisterServer in " + path + " succeeded.");
			}
			catch (Exception err)
			{
				failed++;
				if (!silent)
					Console.Error.WriteLine("DllRegisterServer in " + path + " failed: " + err.Message);
			}
		}
		return failed == 0 ? 0 : 3;
	}
}
