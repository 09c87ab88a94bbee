/*
 * Static helpers that read or write one named value under a subkey of a registry root. GetValue
 * returns null for a missing subkey; SetValue never creates one and prints errors instead of
 * throwing.
 */
using System;
using Microsoft.Win32;

namespace Com.Ixrivik.Exchange.Utilities
{
	public class RegistryUtility
	{
		public static object GetValue(RegistryKey root, string parentKey,
			string valueName) 
		{
			RegistryKey theKey = root.OpenSubKey(parentKey);
			if (theKey != null) 
			{
				object value = theKey.GetValue(valueName);
				theKey.Close();
				return value;
			}
			else
				return null; 
		}
	
		public static void SetValue(RegistryKey root, 
			string parentKey, string valueName, object value) 
		{
			try 
			{
				// Opened writable; a missing subkey yields null, and the resulting exception is
				// caught below.
				RegistryKey theKey = root.OpenSubKey(parentKey,true);
				theKey.SetValue(valueName,value);
				theKey.Close();
			} 
			catch (Exception e) 
			{
				Console.WriteLine(e.Message);
				Console.WriteLine(e.StackTrace);
			}
		}	
	}
}
