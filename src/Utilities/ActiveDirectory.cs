/*
 * Directory helpers that bind over LDAP to the current Windows user's domain: listing user names,
 * checking that a machine name exists and finding a user's mail address. Credentials are checked
 * separately with the Win32 LogonUser call. Names placed in search filters pass through
 * EscapeFilterValue first. An IPv4 address given as a machine is turned into a short host name by
 * reverse DNS before the search.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Net;
using System.Text.RegularExpressions;

namespace Com.Ixrivik.Exchange.Utilities
{
	public class ActiveDirectory
	{
		[DllImport("advapi32.dll")]
        private static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Returns "first last" names. A user whose GivenName or sn is missing throws inside the
		/// loop, is skipped and written to the console, so the array keeps its full size with a
		/// null at the end for each skipped user.
		/// </summary>
		public static String [] GetUsers() 
		{
			DirectoryEntry userEntry;
			String displayname, firstname, lastname;

			String domainName = System.Environment.UserDomainName;

			DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainName);
			DirectorySearcher searcher = new DirectorySearcher(entry);
			searcher.Filter = "(objectClass=user)";

			// execute the search and get a collection of all the users found
			SearchResultCollection users = searcher.FindAll();
			int count = users.Count;
			int i = 0;
			String[] userNames = new String[count];

			foreach (SearchResult match in users)
			{
				try
				{
					userEntry = match.GetDirectoryEntry();

					firstname = userEntry.Properties["GivenName"].Value.ToString();//has to be given name
					lastname = userEntry.Properties["sn"].Value.ToString();	// last name; required

					displayname = firstname + " " + lastname;//display name with first name & last name
                    
					userNames[i] = displayname;
					i++;
				}
				catch (Exception err) 
				{
					Console.WriteLine(err.StackTrace);
				}
			}
			
			return userNames;
		}

		public static bool ValidateUser(String domain, String username, String password) 
		{
			// Empty strings fail without a logon attempt.
			if (domain == "" || username == "" || password == "") 
				return false;

			IntPtr token = IntPtr.Zero;
			bool valid = LogonUser(username, domain, password, 2, 0, ref token);
			// The token is closed on success; it is only needed to prove the logon.
			if (valid)
				CloseHandle(token);
			return valid;
		}

		public static bool ValidateMachine(String machine) 
		{
			try 
			{
				String regex = @"^(25[0-5]|2[0-4]\d|[0-1]?\d?\d)(\.(25[0-5]|2[0-4]\d|[0-1]?\d?\d)){3}$";
				if (Regex.IsMatch(machine, regex))
					machine = GetHostName(machine);

				String domainName = System.Environment.UserDomainName;

				DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainName);
				DirectorySearcher searcher = new DirectorySearcher(entry);
				searcher.Filter = "(&(objectClass=user)(name=" + EscapeFilterValue(machine) + "))";

				// execute the search and get a collection of all the users found
				SearchResultCollection searcherResults = searcher.FindAll();
				// Found means at least one directory entry with that name.
				if (searcherResults.Count > 0) 
					return true;
				else 
					return false;
			}
			catch (Exception err) 
			{
				// Any exception, including a failed reverse lookup or LDAP search, makes the
				// machine invalid.
				err.ToString();
				return false;
			}
		}

		private static String GetHostName(String ip) 
		{
			try 
			{
				IPAddress addr = IPAddress.Parse(ip);
				IPHostEntry entry = Dns.GetHostByAddress(addr);
				String hostNameFull = entry.HostName;
				// Keeps the text before the first dot, e.g. "mail.corp.local" gives "mail". A name
				// without a dot is kept whole.
				int i = hostNameFull.IndexOf('.');
				return (i < 0 ? hostNameFull : hostNameFull.Substring(0, i));
			}
			catch(Exception err) 
			{
				throw err;
			}
		}

		public static String GetEmailAddress(String username) 
		{
			String domainName = System.Environment.UserDomainName;

			DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainName);
			DirectorySearcher searcher = new DirectorySearcher(entry);
			searcher.Filter = "(&(objectClass=user)(sAMAccountName=" + EscapeFilterValue(username) + "))";

			// execute the search and get a collection of all the users found
			SearchResultCollection users = searcher.FindAll();
			foreach (SearchResult match in users)
			{
				try
				{
					DirectoryEntry userEntry = match.GetDirectoryEntry();
					// The first match's Mail value is returned; with no match the method returns
					// null.
					return userEntry.Properties["Mail"].Value.ToString();
				}
				catch (Exception err)
				{
					throw err;
				}
			}
			return null;
		}

		private static String EscapeFilterValue(String value) 
		{
			if (value == null)
				return null;

			// Backslash is replaced first so the backslashes added by later replacements are not
			// escaped again; e.g. "a*b" becomes "a\2ab", and "(x)" becomes "\28x\29".
			return value.Replace("\\", "\\5c")
				.Replace("*", "\\2a")
				.Replace("(", "\\28")
				.Replace(")", "\\29")
				.Replace("\0", "\\00");
		}
	}
}
