/*
 * Wraps a COM DCOM-configuration library so that callers can grant or revoke access and launch
 * permissions for an account, either as machine-wide defaults or for one class identifier. Each
 * method creates a new SecurityClass COM object and passes its arguments straight to it. No state
 * is kept between calls, so the methods can be called in any order.
 */
using DCOMCONFIGLib;

namespace Com.Ixrivik.Exchange.DCOMConfig
{
	public class Security
	{
		public void AddDefaultAccessPermission(string domainAndUsername) {
			// A fresh COM object is made on every call and is never cached or released here; any
			// error the COM call raises reaches the caller unchanged.
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.AddDefaultAccessPermission(domainAndUsername);
		}
		
		public void AddDefaultLaunchPermission(string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.AddDefaultLaunchPermission(domainAndUsername);
		}
		
		/// <summary>
		/// Unlike the Default methods, these take a class identifier, so the change applies to that
		/// one COM class and not to the machine-wide defaults.
		/// </summary>
		public void AddAccessPermission(string classId, string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.AddAccessPermission(classId, domainAndUsername);
		}
		
		public void AddLaunchPermission(string classId, string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.AddLaunchPermission(classId, domainAndUsername);
		}
		
		public void RemoveAccessPermission(string classId, string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.RemoveAccessPermission(classId, domainAndUsername);
		}
		
		public void RemoveLaunchPermission(string classId, string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.RemoveLaunchPermission(classId, domainAndUsername);
		}
		
		public void RemoveDefaultAccessPermission(string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.RemoveDefaultAccessPermission(domainAndUsername);
		}
		
		public void RemoveDefaultLaunchPermission(string domainAndUsername) {
			DCOMCONFIGLib.Security security = new DCOMCONFIGLib.SecurityClass();
			security.RemoveDefaultLaunchPermission(domainAndUsername);
		}
		
	}
}
