using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Com.Ixrivik.Exchange;
using Com.Ixrivik.Exchange.GUI;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.Ixrivik.Exchange.Tests
{
	/// <summary>
	/// Runs a job on a UI thread of its own and answers the dialogs that it opens as a user
	/// would, in turn: a message box by its button, a prompt by its fields and a button. Each
	/// test starts from a machine where CDO is installed and no configuration exists.
	/// </summary>
	public abstract class Ui
	{
		public const string AppIdKey = @"AppID\" + CDOConfig.CDO_CLASSID;
		protected readonly List<string> Messages = new List<string>();

		protected Ui()
		{
			Registry.ClassesRoot.DeleteSubKeyTree(AppIdKey, false);
			foreach (string setting in new[] { "LSA_SECRETS_DIR", "CDO_MAIL_DROP" })
				if (Directory.Exists(Environment.GetEnvironmentVariable(setting)))
					Directory.Delete(Environment.GetEnvironmentVariable(setting), true);
		}

		protected static object AppIdValue(string name)
		{
			return Registry.ClassesRoot.OpenSubKey(AppIdKey).GetValue(name);
		}

		/// <summary>
		/// A configuration made by the program's own parts: the surrogate, the server and the account.
		/// </summary>
		protected static void Configure(string user, string password)
		{
			new Surrogate().CreateUsingSetDllHost("CDO Surrogate");
			CDOConfig config = new CDOConfig();
			config.SetExchangeServer("EXCH01");
			config.SetUser(Environment.UserDomainName + "\\" + user, password);
		}

		protected static Action<Form> Press(DialogResult button)
		{
			return form => form.DialogResult = button;
		}

		protected static Action<Form> Click(string button, params string[] fields)
		{
			return form => {
				for (int i = 0; i < fields.Length; i += 2)
					form.Controls[fields[i]].Text = fields[i + 1];
				((Button)form.Controls[button]).PerformClick();
			};
		}

		protected static Action<Form> Server(string name)
		{
			return Click("btnNext", "txtExchangeServer", name);
		}

		protected static Action<Form> User(string user, string password)
		{
			return Click("btnNext", "txtUsername", user, "txtPassword", password);
		}

		/// <summary>
		/// Runs the job with the configuration and the main form joined as the program joins them.
		/// </summary>
		protected void Run(Action<CDOConfig, MainForm> job, params Action<Form>[] answers)
		{
			Run(() => {
				CDOConfig config = new CDOConfig();
				MainForm form = new MainForm();
				config.SetMainForm(form);
				form.SetCDOConfig(config);
				form.Show();
				config.RefreshForm();
				job(config, form);
			}, answers);
		}

		protected void Run(Action job, params Action<Form>[] answers)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			Exception error = null;
			Thread thread = new Thread(delegate() {
				Form answered = null;
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 50;
				timer.Tick += delegate {
					Form top = null;
					foreach (Form form in Application.OpenForms)
						if (form.Visible && !form.InvokeRequired)
							top = form;
					if (top == null || top == answered)
						return;
					// The main window is closed, as a user closes it, once every dialog is answered.
					if (top is MainForm)
					{
						if (queue.Count == 0)
							top.Menu.MenuItems[0].MenuItems[0].PerformClick();
						return;
					}
					answered = top;
					object text = top.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(top);
					if (text != null)
						Messages.Add(top.Text + ": " + text);
					// Posted, so that a dialog that the answer opens is answered in its turn.
					if (queue.Count > 0)
						top.BeginInvoke(queue.Dequeue(), top);
					else
					{
						Messages.Add("unanswered: " + top.Name);
						top.Close();
					}
				};
				timer.Start();
				try { job(); }
				catch (Exception e) { error = e; }
				timer.Dispose();
				foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
					if (!form.InvokeRequired)
						form.Dispose();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(60000), "The job did not end.");
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			Assert.Empty(queue);
		}
	}
}
