// Stand-in for DCOMConfig.dll, the tool's COM helper that edits a DCOM application's settings.
// Identity does what DCOM's run-as setting does: the AppID's RunAs value, and the password as
// the LSA secret "SCM:" + AppID (through advapi32). Security keeps the accounts granted, in place
// of Windows' security descriptors, as lists of names: in the AppID's AccessPermission and
// LaunchPermission values, and for the defaults in HKLM\SOFTWARE\Microsoft\Ole.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DCOMCONFIGLib
{
	[Guid("9A4F3B62-2D1C-4B8E-8F06-1E5D7C3A9B20")]
	public class Identity
	{
		private struct LSA_UNICODE_STRING
		{
			public UInt16 Length;
			public UInt16 MaximumLength;
			public IntPtr Buffer;
		}

		private const int POLICY_CREATE_SECRET = 0x20;

		[DllImport("advapi32.dll")]
		static extern uint LsaOpenPolicy(IntPtr SystemName, IntPtr ObjectAttributes, int DesiredAccess, out IntPtr PolicyHandle);

		[DllImport("advapi32.dll")]
		static extern uint LsaStorePrivateData(IntPtr PolicyHandle, ref LSA_UNICODE_STRING KeyName, ref LSA_UNICODE_STRING PrivateData);

		[DllImport("advapi32.dll")]
		static extern long LsaClose(IntPtr ObjectHandle);

		public void SetRunAsIdentity(string appId, string username, string password)
		{
			RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"AppID\" + appId);
			key.SetValue("RunAs", username);
			key.Close();

			IntPtr policy;
			uint status = LsaOpenPolicy(IntPtr.Zero, IntPtr.Zero, POLICY_CREATE_SECRET, out policy);
			if (status == 0)
			{
				LSA_UNICODE_STRING name = UnicodeString("SCM:" + appId);
				LSA_UNICODE_STRING secret = UnicodeString(password);
				status = LsaStorePrivateData(policy, ref name, ref secret);
				Marshal.FreeHGlobal(name.Buffer);
				Marshal.FreeHGlobal(secret.Buffer);
				LsaClose(policy);
			}
			if (status != 0)
				throw new COMException("The run-as password could not be stored.", (int)status);
		}

		private static LSA_UNICODE_STRING UnicodeString(string text)
		{
			LSA_UNICODE_STRING s = new LSA_UNICODE_STRING();
			s.Length = s.MaximumLength = (UInt16)(text.Length * 2);
			s.Buffer = Marshal.StringToHGlobalUni(text);
			return s;
		}
	}

	public interface Security
	{
		void AddAccessPermission(string appId, string account);
		void AddLaunchPermission(string appId, string account);
		void RemoveAccessPermission(string appId, string account);
		void RemoveLaunchPermission(string appId, string account);
		void AddDefaultAccessPermission(string account);
		void AddDefaultLaunchPermission(string account);
		void RemoveDefaultAccessPermission(string account);
		void RemoveDefaultLaunchPermission(string account);
	}

	[Guid("2E7B9C14-6F3A-4D25-B0C8-5A1F8E4D7C36")]
	public class SecurityClass : Security
	{
		private const string OLE = @"SOFTWARE\Microsoft\Ole";

		public void AddAccessPermission(string appId, string account) { Change(Registry.ClassesRoot, @"AppID\" + appId, "AccessPermission", account, true); }
		public void AddLaunchPermission(string appId, string account) { Change(Registry.ClassesRoot, @"AppID\" + appId, "LaunchPermission", account, true); }
		public void RemoveAccessPermission(string appId, string account) { Change(Registry.ClassesRoot, @"AppID\" + appId, "AccessPermission", account, false); }
		public void RemoveLaunchPermission(string appId, string account) { Change(Registry.ClassesRoot, @"AppID\" + appId, "LaunchPermission", account, false); }
		public void AddDefaultAccessPermission(string account) { Change(Registry.LocalMachine, OLE, "DefaultAccessPermission", account, true); }
		public void AddDefaultLaunchPermission(string account) { Change(Registry.LocalMachine, OLE, "DefaultLaunchPermission", account, true); }
		public void RemoveDefaultAccessPermission(string account) { Change(Registry.LocalMachine, OLE, "DefaultAccessPermission", account, false); }
		public void RemoveDefaultLaunchPermission(string account) { Change(Registry.LocalMachine, OLE, "DefaultLaunchPermission", account, false); }

		/// <summary>
		/// Removes every entry that names the account, then grants it when asked to.
		/// </summary>
		private static void Change(RegistryKey root, string path, string name, string account, bool grant)
		{
			RegistryKey key = root.CreateSubKey(path);
			List<string> accounts = new List<string>((string[])key.GetValue(name, new string[0]));
			accounts.RemoveAll(delegate(string granted) { return SameAccount(granted, account); });
			if (grant)
				accounts.Add(account);
			key.SetValue(name, accounts.ToArray());
			key.Close();
		}

		/// <summary>
		/// Names match as Windows matches them: case-insensitively, and a name without its
		/// "DOMAIN\" prefix matches the account in any domain.
		/// </summary>
		private static bool SameAccount(string a, string b)
		{
			if (a.IndexOf('\\') < 0 || b.IndexOf('\\') < 0)
			{
				a = a.Substring(a.LastIndexOf('\\') + 1);
				b = b.Substring(b.LastIndexOf('\\') + 1);
			}
			return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
