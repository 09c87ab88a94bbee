/*
 * Keeps the setup for running CDO through a DCOM surrogate and drives it from a Windows Forms main
 * form. The AppID found under the CDO class ID is the key for everything. The Exchange server and
 * the RunAs account live in the registry under that AppID, and the password comes from LSA through
 * Identity. Only the mailbox and the form are held in fields. The form reports button actions
 * through Notify, and after each change RefreshForm rereads every value so the form shows stored
 * state. SetMainForm must be called before ShowForm or any Notify path that refreshes.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using CDOTest;
using MAPI;

namespace Com.Ixrivik.Exchange
{
	public class CDOConfig
	{
		/// <summary>
		/// Class ID of the CDO COM class; its CLSID key supplies the AppID and shows whether CDO is
		/// registered.
		/// </summary>
		public const String CDO_CLASSID = "{3FA7DEB3-6438-101B-ACC1-00AA00423326}";
		
		private const String SURROGATE_NAME = "CDO Surrogate";
		

		/// <summary>
		/// Set only through SetMainForm; RefreshForm and ShowForm dereference it, so it must be set
		/// before either runs.
		/// </summary>
		private GUI.MainForm mForm;

		private DCOMConfig.General	   general	   = new DCOMConfig.General();
		private DCOMConfig.Identity    identity    = new DCOMConfig.Identity();
		private DCOMConfig.Security	   security	   = new DCOMConfig.Security();
	
		private String SurrogateName;
		private String CDOMachine;
		private String CDOAppId;
		/// <summary>
		/// Mailbox override; while it is null, GetMailbox falls back to the RunAs username.
		/// </summary>
		private String mailbox;

		public CDOConfig() 
		{
			// Reads the AppId value of the CDO CLSID key; when that value or key is absent, the
			// class ID itself serves as the AppID, so later AppID\ paths still have a name.
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"CLSID\" + CDO_CLASSID;
			String field = "AppId";
			Object value = Utilities.RegistryUtility.GetValue(rootKey, regPath, field);
			if (value == null)
				SetCDOAppId(CDO_CLASSID);
			else
				SetCDOAppId(value.ToString());
		}

		/// <summary>
		/// True only when an AppID key for CDOAppId exists; the key is closed at once because only
		/// its presence matters.
		/// </summary>
		public bool Exists() 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			RegistryKey appId = rootKey.OpenSubKey(@"AppID\" + CDOAppId);
			if (appId != null)
				appId.Close();
			return (appId == null ? false : true);
		}

		public void Create()
		{
			SetSurrogateName(SURROGATE_NAME);
			SetCDOMachine(System.Environment.MachineName);
				
			// Surrogate setup runs first; then the authentication level and, through the prompt,
			// the Exchange server are written under the AppID key, and the user prompt sets RunAs
			// and rights on the same AppID.
			Surrogate server = new Surrogate();
			server.CreateUsingSetDllHost(SURROGATE_NAME);
			general.SetEnableDCOM(true);
			general.SetAuthenticationLevel(GetCDOAppId(), 2);

			PromptForExchangeServer();
			PromptForUsername();
		}

		/// <summary>
		/// Resets the in-memory values, so a later GetMailbox follows the username again, and hands
		/// removal of the AppID to Surrogate.
		/// </summary>
		private void Delete() 
		{
			SetSurrogateName(null);
			SetCDOMachine(null);
			SetMailbox(null);
			Surrogate server = new Surrogate();
			server.Delete(CDOAppId);
		}

		/// <summary>
		/// Each check rereads its source: the server from the registry, the username from RunAs and
		/// the password from LSA; any null or empty value makes the configuration incomplete.
		/// </summary>
		public bool IsComplete() 
		{
			if (GetExchangeServer() == null || GetExchangeServer() == "")
				return false;
			else if (GetUsername() == null || GetUsername() == "")
				return false;
			else if (GetPassword() == null || GetPassword() == "")
				return false;
			else
				return true;
		}

		/// <summary>
		/// Application.Run blocks until the form closes; the form is filled first so it opens with
		/// current values.
		/// </summary>
		public void ShowForm() 
		{
			RefreshForm();
			System.Windows.Forms.Application.Run(mForm);
		}

		public void RefreshForm() 
		{
			// Every value is reread from the registry, LSA or fields, so the boxes show stored
			// state rather than what was last typed.
			mForm.txtSurrogateName.Text = GetSurrogateName();
			mForm.txtCDOMachine.Text    = GetCDOMachine();
			mForm.txtExchangeServer.Text = GetExchangeServer();
			mForm.txtDomain.Text = GetDomain();
			mForm.txtUsername.Text = GetUsername();
			mForm.txtPassword.Text = GetPassword();
			mForm.txtMailbox.Text = GetMailbox();
			mForm.Refresh();
		}
		
		public void PromptForExchangeServer() 
		{
			GUI.ExchangeServerInputBox inputBox = new GUI.ExchangeServerInputBox();
			inputBox.ShowDialog();
			// Cancel passes an empty string, which SetExchangeServer ignores, so a stored server
			// is kept; closing the box any other way leaves Canceled false and the server null,
			// which is ignored the same way.
			if (inputBox.Canceled())
				SetExchangeServer("");
			else
				SetExchangeServer(inputBox.GetExchangeServer());
		}

		public void PromptForUsername() 
		{
			GUI.UsernameInputBox inputBox = new GUI.UsernameInputBox(this);
			inputBox.ShowDialog();
			// On cancel, RunAs, the rights and the mailbox stay as they were.
			if (inputBox.Canceled())
				return;
		
			SetUser(inputBox.GetUsername(), inputBox.GetPassword());
			SetMailbox(GetUsername());
		}


		public bool IsCDOInstalled() 
		{
			RegistryKey rootKey = Registry.ClassesRoot;
			// Two checks: the CDO class must be registered under CLSID, and a MAPI Session must be
			// creatable; any exception from creating it counts as not installed.
			RegistryKey key = rootKey.OpenSubKey(@"CLSID\" + CDO_CLASSID);
			if (key == null)
				return false;
			else
			{
				try
				{
					Session obj = new Session();
					return (obj == null ? false : true);
				}
				catch (Exception err) 
				{
					err.ToString();
					return false;
				}
			}
		}

		private void Test() 
		{
			if (!IsComplete()) 
			{
				MessageBox.Show("There are missing information in your CDO configuration. Make sure you have entered the Exchange Server and the Java-Exchange user account", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

				
			// Values are copied into locals because SendMail takes every argument by reference.
			CDOTest.Test obj = new CDOTest.TestClass();
			String exchangeServer = GetExchangeServer();
			String domain = GetDomain();
			String mailbox = GetMailbox();
			String cdoMachine = GetCDOMachine();
			String username = GetUsername();
			// A 256-character buffer handed by reference to SendMail as its error argument.
			String error = new String(' ', 256);
			
			try
			{
				// A directory failure, such as a user without e-mail address, fails the test too.
				String emailAddress = Utilities.ActiveDirectory.GetEmailAddress(username);
				bool res = obj.SendMail(ref exchangeServer, ref domain, ref mailbox, ref cdoMachine, ref username, ref emailAddress, ref error);
				if (res)
					MessageBox.Show("Test for CDO Configuration succeeded. Check the test e-mail sent to your Outlook account.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
				else
					MessageBox.Show("Test for CDO Configuration failed.", "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception err)
			{
				MessageBox.Show("Test for CDO Configuration failed.\n" + err.Message, "CDO Configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void Notify(String message) 
		{
			// Commands arrive as text, and an unknown one does nothing. Change User and Delete
			// Configuration do nothing without an AppID key, while New Configuration asks for
			// confirmation only when one exists.
			switch (message) 
			{
				case "Change User":
					if (Exists()) 
					{
						PromptForUsername();
						RefreshForm();
					}
					break;
					
				case "New Configuration":
					if (Exists()) 
					{
						DialogResult result = MessageBox.Show("This will delete existing CDO configuration. Proceed?", "CDO Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
						if (result == DialogResult.Yes) 
						{
							// Delete runs before Create so the old surrogate and values are
							// cleared before the new setup is built.
							Delete();
							Create();
							RefreshForm();
						}
					}
					else 
					{
						Create();
						RefreshForm();
					}
					break;

				case "Delete Configuration":
					if (Exists()) 
					{
						DialogResult result = MessageBox.Show("Are you sure you want to delete existing CDO configuration?", "Delete CDO Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
						if (result == DialogResult.Yes) 
						{
							Delete();
							RefreshForm();
						}
					}
					break;

				case "Test Configuration":
					Test();
					break;
			}
		}

		/**
		 * Setting functions
		 **/
		public void SetMainForm(GUI.MainForm view) { mForm       = view; }
		public void SetCDOAppId(String appId)           { CDOAppId        = appId; }
		public void SetSurrogateName(String surrogateName)   { SurrogateName   = surrogateName; }
		public void SetCDOMachine(String machine)       { CDOMachine      = machine; }
		
		public void SetExchangeServer(String server) 
		{
			// A null or empty server writes nothing, leaving any stored value in place.
			if (server != null && server != "") 
			{
				RegistryKey rootKey = Registry.ClassesRoot;
				String regPath = @"AppID\" + CDOAppId;
				String field = "ExchangeServer";
				Utilities.RegistryUtility.SetValue(rootKey, regPath, field, server);
			}
		}

		public void SetUser(String username, String password) 
		{
			// When the account changes, the old account's access and launch rights are removed
			// before the new one is granted. Both are named with their domain, as RunAs holds them.
			String oldUsername = identity.GetRunAsUsername(CDOAppId);
			if (oldUsername != username && GetUsername() != null)	{
				security.RemoveAccessPermission(CDOAppId, oldUsername);
				security.RemoveLaunchPermission(CDOAppId, oldUsername);
			}

			// Rights are granted and RunAs is written even when the account is unchanged.
			security.AddAccessPermission(CDOAppId, username);
			security.AddLaunchPermission(CDOAppId, username);
			identity.SetRunAsIdentity(CDOAppId, username, password);
		}

		public void SetMailbox(String mailbox) { this.mailbox = mailbox; }

		/**
		 * Getting Functions
		 **/
		public String GetCDOAppId() 
		{
			return CDOAppId; 
		}
		/// <summary>
		/// Depends only on whether the AppID key exists: the constant name, or this machine's name
		/// below, when it does, and null otherwise.
		/// </summary>
		public String GetSurrogateName() 
		{
			if (Exists()) 
				return SURROGATE_NAME; 
			else 
				return null;
		}
		public String GetCDOMachine() 
		{ 
			if (Exists()) 
				return System.Environment.MachineName;
			else
				return null;
		}

		public String GetExchangeServer() 
		{ 
			RegistryKey rootKey = Registry.ClassesRoot;
			String regPath = @"AppID\" + CDOAppId;
			String field = "ExchangeServer";
			// A missing AppID key gives null, as a missing value does.
			return (String) Utilities.RegistryUtility.GetValue(rootKey, regPath, field);
		}
		
		public String GetDomain() 
		{
			 String username = identity.GetRunAsUsername(CDOAppId);
			if (username != null && username.LastIndexOf('\\') > 0) 
				return username.Split('\\')[0].ToUpper();
			else 
				return null;
		}
		
		public String GetUsername() 
		{
			String username = identity.GetRunAsUsername(CDOAppId);
			if (username != null && username.LastIndexOf('\\') > 0) 
				return username.Split('\\')[1];
			else 
				return null;
		}
		
		/// <summary>
		/// The LSA password is read only when RunAs holds a domain-qualified username.
		/// </summary>
		public String GetPassword() 
		{ 
			if (GetUsername() != null)
				return identity.GetRunAsPassword(CDOAppId);
			else 
				return null;
		}
		
		public String GetMailbox() 
		{
			if (mailbox == null)
				return GetUsername();
			else
				return mailbox;
		}
	}
}
