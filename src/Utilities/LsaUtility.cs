using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.Ixrivik.Exchange.Utilities
{
	/// <summary>
	/// Wraps the advapi32 LSA and account lookup calls used to store DCOM run-as secrets and grant
	/// account rights. Status and error codes are written to the console.
	/// </summary>
	public class LsaUtility
	{
		/// <summary>
		/// Access mask values passed as DesiredAccess to LsaOpenPolicy. Callers combine them with
		/// bitwise OR.
		/// </summary>
		internal sealed class LSA_AccessPolicy 
		{
			public const Int32 POLICY_VIEW_LOCAL_INFORMATION  = 1;
			public const Int32 POLICY_VIEW_AUDIT_INFORMATION  = 2;
			public const Int32 POLICY_GET_PRIVATE_INFORMATION = 4;
			public const Int32 POLICY_TRUST_ADMIN             = 8;
			public const Int32 POLICY_CREATE_ACCOUNT          = 0x10;
			public const Int32 POLICY_CREATE_SECRET           = 0x20;
			public const Int32 POLICY_CREATE_PRIVILEGE        = 0x40;
			public const Int32 POLICY_SET_DEFAULT_QUOTA_LIMITS= 0x80;
			public const Int32 POLICY_SET_AUDIT_REQUIREMENTS  = 0x100;
			public const Int32 POLICY_AUDIT_LOG_ADMIN         = 0x200;
			public const Int32 POLICY_SERVER_ADMIN            = 0x400;
			public const Int32 POLICY_LOOKUP_NAMES            = 0x800;
			public const Int32 POLICY_NOTIFICATION            = 0x1000;
			public const Int32 POLICY_ALL_ACCESS              = (
				POLICY_VIEW_LOCAL_INFORMATION |
				POLICY_VIEW_AUDIT_INFORMATION |
				POLICY_GET_PRIVATE_INFORMATION |
				POLICY_TRUST_ADMIN |
				POLICY_CREATE_ACCOUNT |
				POLICY_CREATE_SECRET |
				POLICY_CREATE_PRIVILEGE |
				POLICY_SET_DEFAULT_QUOTA_LIMITS |
				POLICY_SET_AUDIT_REQUIREMENTS |
				POLICY_AUDIT_LOG_ADMIN |
				POLICY_SERVER_ADMIN |
				POLICY_LOOKUP_NAMES |
				POLICY_NOTIFICATION);
		}
            
		/// <summary>
		/// Length and MaximumLength are byte counts, not character counts. Buffer points to UTF-16
		/// text in unmanaged memory.
		/// </summary>
		private struct LSA_UNICODE_STRING
		{
			public UInt16    Length;
			public UInt16    MaximumLength;
			public IntPtr Buffer; // wchar_t*
		}

    
		/// <summary>
		/// LsaOpenPolicy receives this zero-initialised, with every field left at its default.
		/// </summary>
		private struct LSA_OBJECT_ATTRIBUTES
		{
			public int          Length;
			public IntPtr   RootDirectory;
			public LSA_UNICODE_STRING   ObjectName;
			public uint         Attributes;
			public IntPtr   SecurityDescriptor;        // SECURITY_DESCRIPTOR
			public IntPtr   SecurityQualityOfService;  // SECURITY_QUALITY_OF_SERVICE
		}
    
		/// <summary>
		/// Returns an NTSTATUS, where 0 means success. Callers convert nonzero values with
		/// LsaNtStatusToWinError before printing them.
		/// </summary>
		[DllImport("advapi32.dll", PreserveSig=true)]
		static extern uint LsaOpenPolicy(
			ref LSA_UNICODE_STRING SystemName,
			ref LSA_OBJECT_ATTRIBUTES ObjectAttributes,
			int DesiredAccess, out IntPtr PolicyHandle );

		[DllImport("advapi32.dll", SetLastError=true, PreserveSig=true)]
		static extern uint LsaAddAccountRights(
			IntPtr PolicyHandle,             // open policy handle from OpenPolicy function
			IntPtr pSID,                     // SID to grant privilege
			LSA_UNICODE_STRING [] UserRights,  // privileges
			uint CountOfRights);             // number of privileges
    
		[DllImport("advapi32")]
		public static extern void FreeSid(IntPtr pSid);

		/// <summary>
		/// Called twice by SetRight. The first call only reports the SID and domain buffer sizes,
		/// and the second call fills the buffers.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true, PreserveSig=true)]
		static extern bool LookupAccountName(
			string lpSystemName,             // name of local or remote computer
			string lpAccountName,            // account name to look up
			IntPtr psid,      // SID corresponding to the account name
			ref Int32 cbsid,  // size of SID
			System.Text.StringBuilder domainName,        // domain the account name was found on
			ref Int32 cbdomainLength,        // size of domain name
			ref Int32 use );                 // SID type
            
		[DllImport("advapi32.dll")]
		static extern bool IsValidSid(IntPtr pSid);
        
		[DllImport("advapi32.dll", PreserveSig=true)]
		static extern long LsaClose(IntPtr ObjectHandle);
    
		[DllImport("kernel32.dll")]
		static extern int GetLastError();

		[DllImport("advapi32.dll", PreserveSig=true)]
		static extern uint LsaNtStatusToWinError(uint status);

		[DllImport("advapi32.dll", PreserveSig=true)]
		static extern uint LsaRetrievePrivateData(
			IntPtr PolicyHandle,
			ref LSA_UNICODE_STRING KeyName,
			out IntPtr PrivateData);

		[DllImport("advapi32.dll", PreserveSig=true)]
		static extern uint LsaStorePrivateData(
			IntPtr PolicyHandle,
			ref LSA_UNICODE_STRING KeyName,
			ref LSA_UNICODE_STRING PrivateData);

		[DllImport("advapi32.dll", PreserveSig=true)]
		public static extern uint LsaFreeMemory(IntPtr Buffer);

		[DllImport("advapi32.dll", PreserveSig=true)]
		public static extern int AddAccessAllowedAce(
			int dwAceRevision, 
			int AccessMask, 
			ref object pSid);


		/// <summary>
		/// Get the stored run-as password for DCOM APPID.
		/// <p>
		/// Caller must have LSA permissions.
		/// The secret must have been pre-loaded into the LSA database.
		/// </p>
		/// </summary>
		/// <param name="AppId">the appid GUID.</param>
		/// <returns>The run-as password.</returns>
		public static string GetRunAsPassword(
			string AppId)
		{

			LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
			LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
			uint rc;

			// open policy with Get Private Information privilege
			int access = LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION;
			IntPtr policyHandle;
          
			rc = LsaOpenPolicy(
				ref systemName,
				ref objectAttributes,
				access, 
				out policyHandle);
			// A failure is only printed, and execution continues with whatever handle was
			// returned.
			if (0 != rc)
				Console.WriteLine((int)LsaNtStatusToWinError(rc));
			else
				Console.WriteLine("Opening Policy: " + rc);

			// retrieve private data
			string keyName = "SCM:" + AppId;
			// The key name must be built exactly as in SetRunAsPassword, "SCM:" followed by the
			// AppId, or the lookup finds a different secret.
			LSA_UNICODE_STRING key = new LSA_UNICODE_STRING();
			// The byte length leaves out the terminating null. For example, a 10-character key name
			// gives 10*2 = 20 bytes.
			key.Length = (UInt16)(keyName.Length*2);
			key.MaximumLength = (UInt16)((keyName.Length+1)*2);
			key.Buffer = Marshal.StringToHGlobalUni(keyName);
			IntPtr PrivateData;
          
			rc = LsaRetrievePrivateData(policyHandle,
				ref key,
				out PrivateData);
			if (0 != rc)
			{
				int ret = (int)LsaNtStatusToWinError(rc);
				Console.WriteLine(ret);
				LsaClose(policyHandle);
				return null;
			}
			else
				Console.WriteLine("Fetching Key: " + rc);

			// The secret comes back as an LSA_UNICODE_STRING in memory allocated by LSA.
			LSA_UNICODE_STRING lusSecretData =
				(LSA_UNICODE_STRING)Marshal.PtrToStructure(PrivateData, 
														   typeof(LSA_UNICODE_STRING));
			
			// The text is read up to the first null character, so it relies on the terminator that
			// SetRunAsPassword stores with the password.
			string password = Marshal.PtrToStringUni(lusSecretData.Buffer);
			LsaFreeMemory(PrivateData);
			LsaClose(policyHandle);
            
			return password;
		}
        
		/// <summary>
		/// Store the run-as password for DCOM APPID.  Note that this routine requires special
		/// LSA permissions.  Typically this routine is called as a one-time thing by an
		/// administrative tool for storing DCOM PASSWORD server configuration information
		/// in the LSA database.
		/// 
		/// During run-time, the DCOM SCM fetches the password from the database, impersonates
		/// the user account and launches the server.
		/// </summary>
		/// <param name="AppId">The AppId GUID representing a server.</param>
		/// <param name="password">Password of account name configured for RunAs in 
		/// the AppId of the server.</param>
        
		public static void SetRunAsPassword(
			string AppId,
			string password)
		{
			// These default structures are passed straight to LsaOpenPolicy, as in
			// GetRunAsPassword.
			LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
			LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
			uint rc;

			// open policy with Create Secret privilege
			int access = LSA_AccessPolicy.POLICY_CREATE_SECRET;
			IntPtr policyHandle;
          
			rc = LsaOpenPolicy(
				ref systemName,
				ref objectAttributes,
				access, 
				out policyHandle);
			// A failure is only printed, and the store below is still attempted.
			if (0 != rc)
				Console.WriteLine((int)LsaNtStatusToWinError(rc));
			else
				Console.WriteLine("Opening Policy: " + rc);

			// Create data structure from password string
			LSA_UNICODE_STRING PrivateData = new LSA_UNICODE_STRING();
			// The length includes the null terminator, so it is stored as part of the secret. For
			// example, an 8-character password gives (8+1)*2 = 18 bytes. The UInt16 cast limits
			// the value to 65535 bytes.
			PrivateData.Length = (UInt16)((password.Length+1)*2);
			PrivateData.MaximumLength = (UInt16)((password.Length+1)*2);
			PrivateData.Buffer = Marshal.StringToHGlobalUni(password);
          
			// Create data structure to hold the key name
			string keyName = "SCM:" + AppId;
			LSA_UNICODE_STRING key = new LSA_UNICODE_STRING();
			key.Length = (UInt16)(keyName.Length*2);
			key.MaximumLength = (UInt16)((keyName.Length+1)*2);
			key.Buffer = Marshal.StringToHGlobalUni(keyName);

			rc = LsaStorePrivateData(policyHandle,
				ref key,
				ref PrivateData);
			if (0 != rc)
			{
				int ret = (int)LsaNtStatusToWinError(rc);
				Console.WriteLine(ret);
			}
			else
				Console.WriteLine("Fetching Key: " + rc);

			LsaClose(policyHandle);
		}

		
		/// <summary>
		/// Grants the named right or privilege to an account on the local machine. Returns a Win32
		/// error code, with 0 meaning success.
		/// </summary>
		public static long SetRight(String accountName, String privilegeName)
		{

			long winErrorCode = 0;		// contains the last error
			System.IntPtr pSid = System.IntPtr.Zero;
			int cbSid = 0;
			System.Text.StringBuilder referencedDomainName = new System.Text.StringBuilder();
			int cbReferencedDomainName = 0;
			int use = 0;

			// Do a dummy lookup to get the proper cb values for the SID and Domain name
			LookupAccountName(string.Empty, accountName, pSid, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref use);

			// reset the string buffer with the proper size.
			referencedDomainName = new System.Text.StringBuilder(cbReferencedDomainName);

			// Allocate appropriate memory for the SID.
			pSid = Marshal.AllocHGlobal(cbSid);

			// This second call uses the sizes reported by the first call to fill the SID and
			// domain buffers.
			bool success = LookupAccountName(string.Empty, accountName, pSid, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref use);
			Console.WriteLine("LookupAccountName result = " + success);
			Console.WriteLine("IsValidSid: " + IsValidSid(pSid));
			Console.WriteLine("LookupAccountName domainName: " + referencedDomainName);
			// On failure the returned code is the thread's last Win32 error.
			if(!success)
			{
				winErrorCode = GetLastError();
				Console.WriteLine("LookupAccountName failed: " + winErrorCode);
			}
			else
			{
               
				LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
				// Every access flag defined in LSA_AccessPolicy is requested here.
				int access = (
					LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
					LSA_AccessPolicy.POLICY_CREATE_ACCOUNT |
					LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE |
					LSA_AccessPolicy.POLICY_CREATE_SECRET |
					LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION |
					LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
					LSA_AccessPolicy.POLICY_NOTIFICATION|
					LSA_AccessPolicy.POLICY_SERVER_ADMIN |
					LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS |
					LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
					LSA_AccessPolicy.POLICY_TRUST_ADMIN |
					LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
					LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION 
					);

				System.IntPtr policyHandle = System.IntPtr.Zero;
				LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
				objectAttributes.Length = 0;
				objectAttributes.RootDirectory = System.IntPtr.Zero;
				objectAttributes.Attributes = 0;
				objectAttributes.SecurityDescriptor = System.IntPtr.Zero;
				objectAttributes.SecurityQualityOfService = System.IntPtr.Zero;

				uint ret =  LsaOpenPolicy(ref systemName, ref objectAttributes, access, out policyHandle);
				// The status is converted to a Win32 code before the test, and NTSTATUS 0 still
				// maps to 0.
				winErrorCode = LsaNtStatusToWinError(ret);
				if(winErrorCode != 0)
				{
					Console.WriteLine("OpenPolicy failed: " + winErrorCode);
				}
				else
				{
					//  Add the right to the account.
					LSA_UNICODE_STRING [] userRights = new LSA_UNICODE_STRING[1];
					userRights[0] = new LSA_UNICODE_STRING();
					userRights[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
					// Length excludes the terminator while MaximumLength includes it. For example,
					// a 19-character name gives 38 and 40 bytes.
					userRights[0].Length = (UInt16) (privilegeName.Length * UnicodeEncoding.CharSize);
					userRights[0].MaximumLength = (UInt16)((privilegeName.Length+1) * UnicodeEncoding.CharSize);

					// Exactly one right is passed, so the count must match the array length.
					uint res = LsaAddAccountRights(policyHandle, pSid, userRights, 1);
					winErrorCode = LsaNtStatusToWinError(res);
					if(winErrorCode != 0)
						Console.WriteLine("LsaAddAccountRights failed: " + winErrorCode);

					// The policy handle is closed only on the path where the open succeeded.
					LsaClose(policyHandle);
				}

				// This runs whether or not the policy opened, for every SID that was looked up
				// successfully.
				Marshal.FreeHGlobal(pSid);
			}
			// The value returned comes from the last step that ran: the lookup, the open or the
			// grant.
			return winErrorCode;
		}
	}
}
