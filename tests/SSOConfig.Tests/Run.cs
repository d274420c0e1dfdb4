/*
 * Starts the console tool or other dotnet commands as child processes with their own SSO_STORE and
 * collects their output and exit code. It also finds the repository root and makes fresh temporary
 * folders for tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace SSOConfig.Tests
{
	// Runs the programs as their users do, each with its own SSO store
	internal static class Run
	{
		public static string Root
		{
			get
			{
				DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
				// Climbs from the test binaries until it finds the folder that holds
				// SSOConfigTool.slnx.
				while (!File.Exists(Path.Combine(dir.FullName, "SSOConfigTool.slnx")))
				{
					dir = dir.Parent;
				}
				return dir.FullName;
			}
		}

		public static string NewFolder()
		{
			// The N format gives 32 hex digits without dashes, so each call makes a new, empty
			// folder.
			string folder = Path.Combine(Path.GetTempPath(), "SSOConfig.Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static int Console(string store, out string output, params string[] args)
		{
			string[] all = new string[args.Length + 1];
			all[0] = Path.Combine(AppContext.BaseDirectory, "SSOConfigTool.Console.dll");
			args.CopyTo(all, 1);
			return Dotnet(store, out output, all);
		}

		public static int Dotnet(string store, out string output, params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("dotnet");
			psi.WorkingDirectory = Root;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			// Set only for the child, so the test process's own variable is unchanged.
			psi.Environment["SSO_STORE"] = store;
			foreach (string arg in args)
			{
				psi.ArgumentList.Add(arg);
			}

			using (Process p = Process.Start(psi))
			{
				// Reading stderr asynchronously while stdout is read keeps a child that fills one
				// pipe from blocking. The output is stdout followed by stderr, not interleaved.
				Task<string> error = p.StandardError.ReadToEndAsync();
				output = p.StandardOutput.ReadToEnd() + error.Result;
				p.WaitForExit();
				return p.ExitCode;
			}
		}
	}
}
