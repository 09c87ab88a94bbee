// Stand-in for CDOTest.dll, the tool's COM helper that sends the test e-mail through CDO.
// In place of an Exchange server it drops the message, as a file, into a folder for that
// server: CDO_MAIL_DROP/<exchange server>/, where the setting CDO_MAIL_DROP names the root.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CDOTest
{
	public interface Test
	{
		bool SendMail(ref string exchangeServer, ref string domain, ref string mailbox, ref string cdoMachine, ref string username, ref string emailAddress, ref string error);
	}

	[Guid("5C3E1D0A-8B0F-4E53-9A31-7C0B4F2D6A11")]
	public class TestClass : Test
	{
		public bool SendMail(ref string exchangeServer, ref string domain, ref string mailbox, ref string cdoMachine, ref string username, ref string emailAddress, ref string error)
		{
			string drop = Environment.GetEnvironmentVariable("CDO_MAIL_DROP");
			if (String.IsNullOrEmpty(emailAddress))
				error = "The account " + domain + "\\" + username + " has no e-mail address.";
			else if (String.IsNullOrWhiteSpace(exchangeServer) || String.IsNullOrWhiteSpace(mailbox))
				error = "The Exchange server and the mailbox can't be blank.";
			else if (String.IsNullOrEmpty(drop))
				error = "No drop folder is set for the Exchange server (CDO_MAIL_DROP).";
			else
			{
				string folder = Path.Combine(drop, exchangeServer.Trim());
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml"),
					"From: " + mailbox + "\r\n" +
					"To: " + emailAddress + "\r\n" +
					"Subject: CDO Configuration test\r\n" +
					"X-Exchange-Server: " + exchangeServer + "\r\n" +
					"X-CDO-Machine: " + cdoMachine + "\r\n" +
					"X-Account: " + domain + "\\" + username + "\r\n\r\n" +
					"This test message was sent through CDO on " + cdoMachine + ".\r\n");
				error = "";
				return true;
			}
			return false;
		}
	}
}
