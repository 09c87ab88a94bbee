/*
 * Checks the rules the jobs depend on: when a configuration counts as complete, how the RunAs
 * value splits into domain and user, what the server and user prompts refuse, and that directory
 * lookups treat wildcard and filter characters literally. Each test starts from the clean state
 * that the base constructor makes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Com.Ixrivik.Exchange;
using Com.Ixrivik.Exchange.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Com.Ixrivik.Exchange.Tests
{
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class RuleTests : Ui
	{
		[Fact]
		public void IsCompleteNeedsServerUserAndPassword()
		{
			// No AppID key exists yet, so nothing is complete.
			Assert.False(new CDOConfig().IsComplete());
			Configure("svcmail", "Secret1");
			Assert.True(new CDOConfig().IsComplete());
			Configure("svcmail", "");
			Assert.False(new CDOConfig().IsComplete());
			Configure("svcmail", "Secret1");
			// A RunAs without a domain part makes the configuration incomplete even with a stored
			// password.
			Registry.ClassesRoot.OpenSubKey(AppIdKey, true).SetValue("RunAs", "svcmail");
			Assert.False(new CDOConfig().IsComplete());
			Configure("svcmail", "Secret1");
			Registry.ClassesRoot.OpenSubKey(AppIdKey, true).SetValue("ExchangeServer", "");
			Assert.False(new CDOConfig().IsComplete());
			// A password that was never stored, or is lost, counts as missing.
			Configure("svcmail", "Secret1");
			Directory.Delete(Environment.GetEnvironmentVariable("LSA_SECRETS_DIR"), true);
			Assert.False(new CDOConfig().IsComplete());
		}

		/// <summary>
		/// The domain comes back upper-cased, and a value with no domain, or an empty one, yields
		/// null for both parts, not just the domain.
		/// </summary>
		[Theory]
		[InlineData(@"corp\svcmail", "CORP", "svcmail")]
		[InlineData(@"svcmail", null, null)]
		[InlineData(@"\svcmail", null, null)]
		public void RunAsIsReadAsDomainAndUser(string runAs, string domain, string user)
		{
			Configure("svcmail", "Secret1");
			Registry.ClassesRoot.OpenSubKey(AppIdKey, true).SetValue("RunAs", runAs);
			CDOConfig config = new CDOConfig();
			Assert.Equal(domain, config.GetDomain());
			Assert.Equal(user, config.GetUsername());
		}

		[Fact]
		public void ServerPromptRefusesBlankAndUnknownMachines()
		{
			Configure("svcmail", "Secret1");
			// Each refused entry shows a message that OK dismisses before the prompt is answered
			// again; the final Cancel leaves the stored server untouched.
			Run((config, form) => config.PromptForExchangeServer(),
				Server("  "), Press(DialogResult.OK), Server("nosuch"), Press(DialogResult.OK), Click("btnCancel"));
			Assert.Equal(new[] {
				"CDO Configuration: The name of the Exchange Server can't be blank.",
				"CDO Configuration: Unable to find machine nosuch in the " + Environment.UserDomainName + " domain. Please make sure that you have entered the correct machine name or the correct IP address of the Exchange Server." }, Messages);
			Assert.Equal("EXCH01", AppIdValue("ExchangeServer"));
		}

		[Fact]
		public void UserPromptRefusesBlankFieldsAndWrongPasswords()
		{
			Configure("svcmail", "Secret1");
			// Secret1 is the password configured for svcmail, so using it for jdoe fails the logon
			// check.
			Run((config, form) => config.PromptForUsername(),
				User("jdoe", ""), Press(DialogResult.OK), User("jdoe", "Secret1"), Press(DialogResult.OK), Click("btnCancel"));
			Assert.Equal(2, Messages.Count);
			Assert.Equal("CDO Configuration: The domain, the user name and the password can't be blank.", Messages[0]);
			// The message shows the domain upper-cased because the prompt was prefilled from the
			// configuration's domain.
			Assert.StartsWith(@"CDO Configuration: Unable to log on as " + Environment.UserDomainName.ToUpper() + @"\jdoe.", Messages[1]);
			Assert.Equal(Environment.UserDomainName + @"\svcmail", AppIdValue("RunAs"));
		}

		[Fact]
		public void DirectorySearchesEscapeTheirValues()
		{
			Assert.Equal("jdoe@corp.test", ActiveDirectory.GetEmailAddress("jdoe"));
			// An asterisk taken as a wildcard would match any account, so a lookup for it must
			// find none.
			Assert.Null(ActiveDirectory.GetEmailAddress("*"));
			Assert.True(ActiveDirectory.ValidateMachine("exch01"));
			Assert.False(ActiveDirectory.ValidateMachine("exch*"));
			// A name carrying filter syntax must not widen the search to other machines.
			Assert.False(ActiveDirectory.ValidateMachine("exch01)(name=*"));
			Assert.True(ActiveDirectory.ValidateMachine("198.51.100.25"));
			Assert.False(ActiveDirectory.ValidateMachine("198.51.100.26"));
		}
	}
}
