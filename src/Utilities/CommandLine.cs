using System;
using System.Diagnostics;

namespace Com.Ixrivik.Exchange.Utilities
{
	public class CommandLine
	{
		public CommandLine()
		{
		}

		/// <summary>
		/// Starts the command and waits for it to end, so that what it writes is in place for the
		/// caller's next step. The exit code is not read.
		/// </summary>
		public static void Run(String command, String arguments) 
		{
			Process proc = new Process();
			proc.StartInfo.FileName = command;
			proc.StartInfo.Arguments = arguments;
			proc.StartInfo.CreateNoWindow = false;
			proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			// Shell execution requires output redirection to stay off.
			proc.StartInfo.UseShellExecute = true;
			proc.StartInfo.RedirectStandardOutput = false;
			proc.StartInfo.ErrorDialog = false;
			proc.EnableRaisingEvents = false;
			proc.Start();
			proc.WaitForExit();
			proc.Close();
		}
	}
}
