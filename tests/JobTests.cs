/*
 * Drives the program end to end through the menus and buttons a user clicks. The base class's Run
 * supplies one answer per dialog, in the order the dialogs open. Each test then checks the
 * recorded message-box texts and the values left under the configuration's AppID key. As used
 * here, menu 1 holds new, delete and test in that order, and item 0 of menu 0 closes the window
 * without saving. Because Run fails when answers remain unused, each answer list also fixes which
 * dialogs a job must open.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Com.Ixrivik.Exchange;
using Com.Ixrivik.Exchange.GUI;
using Microsoft.Win32;
using Xunit;

namespace Com.Ixrivik.Exchange.Tests
{
	/// <summary>
	/// One test a job, from the menu or button that a user clicks.
	/// </summary>
	public class JobTests : Ui
	{
		// The user prompt offers this machine's domain for a new configuration, and the
		// configuration's domain, upper-cased, once there is one.
		static readonly string Domain = Environment.UserDomainName;

		/// <summary>
		/// Indexes are positions in the main menu and its submenu; Menu(form, 1, 2), for example,
		/// runs the configuration test.
		/// </summary>
		static void Menu(MainForm form, int menu, int item)
		{
			form.Menu.MenuItems[menu].MenuItems[item].PerformClick();
		}

		static void Button(MainForm form, string name)
		{
			((Button)form.Controls.Find(name, true)[0]).PerformClick();
		}

		void Start(params Action<Form>[] answers)
		{
			// Main is not public, so reflection is needed; calling it with no arguments runs the
			// startup checks as a launch would.
			MethodInfo main = typeof(MainClass).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			Run(() => main.Invoke(null, new object[] { new string[0] }), answers);
		}

		[Fact]
		public void StartWithoutCdoGivesTheError()
		{
			string clsid = @"CLSID\" + CDOConfig.CDO_CLASSID;
			// The registered server path is kept so the finally block can restore it, since later
			// tests need CDO installed.
			object server = Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32").GetValue("");
			Registry.ClassesRoot.DeleteSubKeyTree(clsid);
			try
			{
				Start(Press(DialogResult.OK));
			}
			finally
			{
				RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32");
				key.SetValue("", server);
				key.Flush();
			}
			Assert.Equal(new[] { "CDO Configuration: Failed to initialize CDO. Please make sure that CDO is installed before running this program." }, Messages);
		}

		[Fact]
		public void StartWithoutConfigurationCreatesOne()
		{
			string helper = @"CLSID\" + typeof(CDOTest.TestClass).GUID.ToString("B");
			Registry.ClassesRoot.DeleteSubKeyTree(helper, false);
			string workingDirectory = Directory.GetCurrentDirectory();
			// Started from another folder than the program's.
			Directory.SetCurrentDirectory(Path.GetTempPath());
			try
			{
				// Yes accepts creating a configuration, then the server and user prompts are
				// answered in that order.
				Start(Press(DialogResult.Yes), Server("exch01"), User("svcmail", "Secret1"));
			}
			finally
			{
				Directory.SetCurrentDirectory(workingDirectory);
			}
			Assert.StartsWith("CDO Configuration: No CDO Configuration is found", Messages[0]);
			Assert.True(new CDOConfig().IsComplete());
			// The helper DLLs are registered at start.
			Assert.NotNull(Registry.ClassesRoot.OpenSubKey(helper));
		}

		[Fact]
		public void StartWithIncompleteConfigurationPromptsForWhatIsMissing()
		{
			Configure("svcmail", "Secret1");
			// Removing only the server leaves the account intact, so just the server prompt may
			// appear; a user answer added here would stay queued and fail Run.
			Registry.ClassesRoot.OpenSubKey(AppIdKey, true).DeleteValue("ExchangeServer");
			Start(Press(DialogResult.Yes), Server("exch01"));
			Assert.StartsWith("CDO Configuration: There are missing information", Messages[0]);
			Assert.Equal("exch01", AppIdValue("ExchangeServer"));
		}

		[Fact]
		public void NewConfigurationSetsUpTheSurrogate()
		{
			string[] fields = null;
			Run((config, form) => {
				Menu(form, 1, 0);
				// Fields are read inside the job because the forms are disposed when the UI thread
				// ends.
				fields = new[] { form.txtSurrogateName.Text, form.txtExchangeServer.Text, form.txtDomain.Text + "\\" + form.txtUsername.Text, form.txtPassword.Text, form.txtMailbox.Text };
			}, Server("exch01"), User("svcmail", "Secret1"));
			// The form shows the configuration's domain upper-cased and the mailbox defaults to
			// the user name, while RunAs below keeps the domain as the prompt offered it.
			Assert.Equal(new[] { "CDO Surrogate", "exch01", Domain.ToUpper() + "\\svcmail", "Secret1", "svcmail" }, fields);
			string account = Domain + "\\svcmail";
			Assert.Equal("", AppIdValue("DllSurrogate"));
			Assert.Equal(2, AppIdValue("AuthenticationLevel"));
			Assert.Equal(account, AppIdValue("RunAs"));
			Assert.Equal(new[] { account }, AppIdValue("AccessPermission"));
			Assert.Equal(new[] { account }, AppIdValue("LaunchPermission"));
			Assert.Equal("Y", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Ole").GetValue("EnableDCOM"));
		}

		[Fact]
		public void NewConfigurationReplacesTheExistingOne()
		{
			Configure("svcmail", "Secret1");
			// Yes confirms dropping the old configuration; the permission list afterwards holds
			// only the new account.
			Run((config, form) => Menu(form, 1, 0), Press(DialogResult.Yes), Server("exch01"), User("jdoe", "Secret2"));
			Assert.StartsWith("CDO Configuration: This will delete existing CDO configuration.", Messages[0]);
			Assert.Equal("exch01", AppIdValue("ExchangeServer"));
			Assert.Equal(new[] { Domain + "\\jdoe" }, AppIdValue("AccessPermission"));
		}

		[Fact]
		public void ChangeUserMovesTheAccountsRights()
		{
			Configure("svcmail", "Secret1");
			// An account of the same name in another domain keeps its rights.
			new DCOMCONFIGLib.SecurityClass().AddAccessPermission(CDOConfig.CDO_CLASSID, @"OTHER\svcmail");
			string password = null;
			Run((config, form) => { Button(form, "btnChangeUser"); password = config.GetPassword(); }, User("jdoe", "Secret2"));
			string jdoe = Domain.ToUpper() + "\\jdoe";
			Assert.Equal(jdoe, AppIdValue("RunAs"));
			Assert.Equal("Secret2", password);
			// The other account comes first because a granted account is appended after the old
			// entries are removed.
			Assert.Equal(new[] { @"OTHER\svcmail", jdoe }, AppIdValue("AccessPermission"));
			Assert.Equal(new[] { jdoe }, AppIdValue("LaunchPermission"));
		}

		[Fact]
		public void TestConfigurationSendsTheTestMessage()
		{
			Configure("svcmail", "Secret1");
			Run((config, form) => Button(form, "btnTestCDO"), Press(DialogResult.OK));
			Assert.StartsWith("CDO Configuration: Test for CDO Configuration succeeded.", Messages[0]);
			// Configure stored the server as EXCH01, which names the drop subfolder; Assert.Single
			// requires exactly one message file.
			string[] sent = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("CDO_MAIL_DROP"), "EXCH01"));
			Assert.Contains("To: svcmail@corp.test\r\n", File.ReadAllText(Assert.Single(sent)));
		}

		[Fact]
		public void TestConfigurationRefusesAnIncompleteOne()
		{
			Run((config, form) => Menu(form, 1, 2), Press(DialogResult.OK));
			Assert.StartsWith("CDO Configuration: There are missing information in your CDO configuration.", Messages[0]);
		}

		[Fact]
		public void TestConfigurationFailsForAUserWithoutMail()
		{
			Configure("nomail", "Secret3");
			Run((config, form) => Menu(form, 1, 2), Press(DialogResult.OK));
			Assert.StartsWith("CDO Configuration: Test for CDO Configuration failed.\n", Messages[0]);
			// The base constructor deletes the drop folder, so its absence shows that nothing was
			// written for an account without an e-mail address.
			Assert.False(Directory.Exists(Environment.GetEnvironmentVariable("CDO_MAIL_DROP")));
		}

		[Fact]
		public void DeleteConfigurationRemovesTheAppId()
		{
			Configure("svcmail", "Secret1");
			string[] fields = null;
			Run((config, form) => {
				// A mailbox is set first so the check also shows that deleting clears it from the
				// form.
				config.SetMailbox("shared");
				Menu(form, 1, 1);
				fields = new[] { form.txtSurrogateName.Text, form.txtCDOMachine.Text, form.txtExchangeServer.Text, form.txtUsername.Text, form.txtPassword.Text, form.txtMailbox.Text };
			}, Press(DialogResult.Yes));
			Assert.Equal("Delete CDO Configuration: Are you sure you want to delete existing CDO configuration?", Messages[0]);
			Assert.Null(Registry.ClassesRoot.OpenSubKey(AppIdKey));
			Assert.Equal(new[] { "", "", "", "", "", "" }, fields);
		}

		[Fact]
		public void OkSavesTheFieldsAndCloseDoesNot()
		{
			Configure("svcmail", "Secret1");
			string mailbox = null;
			Run((config, form) => {
				form.txtExchangeServer.Text = "EXCH02";
				Menu(form, 0, 0);
			});
			// Menu 0 item 0 closed the form without saving, so the edited server was discarded.
			Assert.Equal("EXCH01", AppIdValue("ExchangeServer"));
			Run((config, form) => {
				form.txtExchangeServer.Text = "EXCH02";
				form.txtMailbox.Text = "shared";
				Button(form, "btnOK");
				mailbox = config.GetMailbox();
			});
			Assert.Equal("EXCH02", AppIdValue("ExchangeServer"));
			Assert.Equal("shared", mailbox);
		}
	}
}
