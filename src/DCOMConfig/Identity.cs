/*
 * Handles the RunAs account of an AppID: the username goes to and comes from the AppID's RunAs
 * registry value, while the password is set through DCOMCONFIGLib and read back from LSA through
 * LsaUtility.
 */
using System;
using Microsoft.Win32;
using DCOMCONFIGLib;
using Com.Ixrivik.Exchange.Utilities;

namespace Com.Ixrivik.Exchange.DCOMConfig
{
	public class Identity
	{
		public void SetRunAsIdentity(String classId, String username, String password) 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"AppID\" + classId;
			String field = "RunAs";
			// The registry value is written first, then DCOMCONFIGLib receives the same name
			// together with the password.
			RegistryUtility.SetValue(rootKey, regPath, field, username);

			DCOMCONFIGLib.Identity dcomConfig	= new DCOMCONFIGLib.Identity();
			dcomConfig.SetRunAsIdentity(classId, username, password);
		}

		public String GetRunAsUsername(String classId) 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"AppID\" + classId;
			String field = "RunAs";
			Object value = RegistryUtility.GetValue(rootKey, regPath, field);
			return (String) value;
		}

		public String GetRunAsPassword(String classId) 
		{
			return LsaUtility.GetRunAsPassword(classId);
		}

	}
}
