using System;
using System.Windows.Forms;
using Com.Ixrivik.Exchange.GUI;
using Com.Ixrivik.Exchange.Utilities;

namespace Com.Ixrivik.Exchange
{
	/// <summary>
	/// Entry point. It registers the helper DLLs, checks CDO, then creates or completes the
	/// configuration before showing it.
	/// </summary>
	public class MainClass
	{
		static void Main(string[] args)
		{
			// Registration runs before the configuration object is created.
			RegisterCOMDlls();

			// Create the configuration
			CDOConfig config = new CDOConfig();

			MainForm mainForm = new MainForm();
			// The form and the configuration reference each other, so both links are set before
			// the form is shown.
			config.SetMainForm(mainForm);

			mainForm.SetCDOConfig(config);
			mainForm.Show();

			// Check that CDO is installed
			if (!config.IsCDOInstalled())
			{
				MessageBox.Show("Failed to initialize CDO. Please make sure that CDO is installed before running this program.",
					"CDO Configuration", 
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			else 
			{
				// Perform initialization, if the configuration file doesn't exist 
				// or if it's incomplete
				if (!config.Exists())
				{
					DialogResult res = MessageBox.Show("No CDO Configuration is found in this machine. Create new?",
						"CDO Configuration", 
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Information);
					// Declining here returns without ever calling ShowForm.
					if (res == DialogResult.No)
						return;
					config.Create();
				}
				else if (!config.IsComplete())
				{
					DialogResult res = MessageBox.Show("There are missing information in your CDO Configuration. Would you like to enter them now?",
						"CDO Configuration", 
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Information);
					if (res == DialogResult.Yes)
					{
						// Only the missing fields are prompted for. Null and empty values are
						// treated alike.
						string exchangeServer = config.GetExchangeServer();
						if (exchangeServer == null || exchangeServer == "")
							config.PromptForExchangeServer();
						string username = config.GetUsername();
						if (username == null || username == "")
							config.PromptForUsername();
					}
				}

				// Show the window
				config.ShowForm();
			}
		}

		public static void RegisterCOMDlls()
		{
			//Reg it
			string file = Environment.SystemDirectory + "\\regsvr32.exe";
			// The DLLs are resolved against the folder holding the executable, whatever the
			// working directory.
			string currentDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			string cdoTestDll = currentDir + "\\CDOTest.dll";
			string dcomConfigDll = currentDir + "\\DCOMConfig.dll";
			// /s suppresses regsvr32 dialogs, and each path is quoted so names containing spaces
			// stay single arguments.
			string arg = " /s \"" + cdoTestDll + "\" \"" + dcomConfigDll + "\"";
			CommandLine.Run(file, arg);
		}
	}
}
