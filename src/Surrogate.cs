/*
 * Registers and manages a DLL surrogate for the CDO COM class under HKEY_CLASSES_ROOT. Create
 * links the class's CLSID key to an AppID, then writes the AppID key with a display name and an
 * empty DllSurrogate value, which selects the system's default surrogate host.
 * CreateUsingSetDllHost instead passes the class's InprocServer32 path and the app name to
 * setdllhost.exe, found beside the program. Delete, GetName and SetName work on the AppID key's
 * default value. Writes go through RegistryUtility, whose failures are only printed.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using Com.Ixrivik.Exchange.Utilities;
using Com.Ixrivik.Exchange.DCOMConfig;
using DCOMCONFIGLib;

namespace Com.Ixrivik.Exchange
{
	public class Surrogate
	{
		public void Create(string cdoAppId, string appName) {
			RegistryKey key = Registry.ClassesRoot;
			string parentKey = "CLSID\\" + CDOConfig.CDO_CLASSID;
			string valueName = "AppID";
			
			//only set the cdo app registry key if it does not (yet) exists
			object appIdValue = RegistryUtility.GetValue(key, parentKey, valueName);
			// An existing AppID link is left as it is, so a class already bound to another AppID
			// keeps it.
			if(appIdValue == null)
				RegistryUtility.SetValue(key, parentKey, valueName, cdoAppId);
				
			//create the registry entry for the surrogate if it does not (yet) exist	
			RegistryKey root = Registry.ClassesRoot;
			// CreateSubKey opens or creates the key; it must run before the writes below, because
			// RegistryUtility.SetValue opens the key without creating it.
			RegistryKey theKey = root.CreateSubKey("AppID\\" + cdoAppId); 
			theKey.Close();

			//overwrite the name of the surrogate (always) 
			key = Registry.ClassesRoot;
			parentKey = "AppID\\" + cdoAppId;
			// The empty value name addresses the key's default value, which holds the surrogate's
			// display name.
			valueName = "";
			RegistryUtility.SetValue(key, parentKey, valueName, appName);
			
			//set the dll surrogate (always) 
			valueName = "DllSurrogate";
			RegistryUtility.SetValue(key, parentKey, valueName, "");
		}
		
		public void CreateUsingSetDllHost(string appName) {
				
			//obtain inproc server path for default surrogate
			string currentDir = Assembly.GetExecutingAssembly().Location;
			// The executable must be named CDOConfig.exe: for C:\Tools\CDOConfig.exe the tool path
			// becomes C:\Tools\setdllhost.exe, while any other name gives -1 here and Substring
			// throws.
			int index = currentDir.LastIndexOf("CDOConfig.exe");
			currentDir = currentDir.Substring(0, index);
			string setDllHostPath = currentDir + "setdllhost.exe";
			
			RegistryKey key = Registry.ClassesRoot;
			string parentKey = "CLSID\\" + CDOConfig.CDO_CLASSID + "\\InprocServer32";
			string valueName = "";
			object value = RegistryUtility.GetValue(key, parentKey, valueName);
			// Throws if the CLSID has no InprocServer32 default value, because GetValue then
			// returns null.
			string path = value.ToString();
			
			// Quotes are removed so the name cannot break out of its quoted argument, for example
			// My "App" becomes My App; a null name concatenates as empty.
			string safeAppName = (appName == null) ? null : appName.Replace("\"", "");
			string arguments = "\"" + path + "\" \"" + safeAppName + "\"";
			CommandLine.Run(setDllHostPath, arguments);
		}
		
		public void Delete(string cdoAppId) {

			RegistryKey key = Registry.ClassesRoot;
			string keyname = "AppID\\" + cdoAppId;
			// DeleteSubKey throws if the AppID key is missing or still has subkeys.
			key.DeleteSubKey(keyname);	
		}
		
		public string GetName(string classId) {
			
			RegistryKey key = Registry.ClassesRoot;
			string parentKey = "AppID\\" + classId;
			string valueName = "";
			object value = RegistryUtility.GetValue(key, parentKey, valueName);
			// Returns null when the key or its default value is absent.
			return (string)value;
		}

		public void SetName(string classId, string name) {
			
			RegistryKey key = Registry.ClassesRoot;
			string parentKey = "AppID\\" + classId;
			string valueName = "";
			RegistryUtility.SetValue(key, parentKey, valueName, name);
		}		
	}
}
