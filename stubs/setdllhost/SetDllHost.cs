// Stand-in for setdllhost.exe, run by Mono: setdllhost "<InprocServer32 path>" "<surrogate name>".
// It finds the class whose InprocServer32 is that path, gives it an AppID (its AppId value, else
// its own CLSID) and creates HKCR\AppID\{appid} with the surrogate name as default value and an
// empty DllSurrogate, which selects the system's surrogate host.
using System;
using Microsoft.Win32;

class SetDllHost
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: setdllhost <InprocServer32 path> <surrogate name>");
			return 2;
		}
		RegistryKey classes = Registry.ClassesRoot.OpenSubKey("CLSID");
		foreach (string name in classes == null ? new string[0] : classes.GetSubKeyNames())
		{
			RegistryKey server = classes.OpenSubKey(name + @"\InprocServer32");
			if (server == null || !String.Equals(server.GetValue("") as string, args[0], StringComparison.OrdinalIgnoreCase))
				continue;
			RegistryKey clsid = classes.OpenSubKey(name, true);
			string appId = clsid.GetValue("AppId") as string ?? new Guid(name).ToString("B").ToUpper();
			clsid.SetValue("AppId", appId);
			RegistryKey app = Registry.ClassesRoot.CreateSubKey(@"AppID\" + appId);
			app.SetValue("", args[1]);
			app.SetValue("DllSurrogate", "");
			app.Close();
			clsid.Close();
			return 0;
		}
		Console.Error.WriteLine("setdllhost: no class is registered with " + args[0]);
		return 1;
	}
}
