/*
 * Reads and writes two DCOM registry settings through RegistryUtility: the machine-wide EnableDCOM
 * flag under HKLM\SOFTWARE\Microsoft\Ole, stored as "Y" or "N", and the AuthenticationLevel value
 * under a given AppID in HKEY_CLASSES_ROOT.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using Com.Ixrivik.Exchange.Utilities;

namespace Com.Ixrivik.Exchange.DCOMConfig
{
	public class General
	{

		#region Default COM Properties - EnableDCOM
		public void SetEnableDCOM(bool flag) 
		{
			RegistryKey lcKey = Registry.LocalMachine;
			String regPath = @"SOFTWARE\Microsoft\Ole";
			String field = "EnableDCOM";
			Object value = (flag ? "Y" : "N");
			RegistryUtility.SetValue(lcKey, regPath, field, value);
		}

		public bool GetEnableDCOM() 
		{
			RegistryKey lcKey = Registry.LocalMachine;
			String regPath = @"SOFTWARE\Microsoft\Ole";
			String field = "EnableDCOM";
			Object value = RegistryUtility.GetValue(lcKey, regPath, field);
			// Only "Y" reads as true; any other string, such as "N", reads as false.
			return (value.ToString() == "Y" ? true : false);
		}

		public int GetAuthenticationLevel(String classId) 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"AppID\" + classId;
			String field = "AuthenticationLevel";
			Object value = RegistryUtility.GetValue(rootKey, regPath, field);
			// The stored object is unboxed straight to int.
			return (int) value;
		}

		public void SetAuthenticationLevel(String classId, int level) 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"AppID\" + classId;
			String field = "AuthenticationLevel";
			RegistryUtility.SetValue(rootKey, regPath, field, level);
			
		}
		#endregion

	}
}
