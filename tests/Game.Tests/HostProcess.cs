using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The program as a player starts it: the host in a process of its own, fed typed commands on
	/// standard input, with a home folder of its own (where the game keeps its settings, profile,
	/// saves and screenshots, under Documents/Game).
	/// </summary>
	public sealed class HostProcess : IDisposable
	{
		public readonly string Home = Directory.CreateTempSubdirectory("game-home-").FullName;

		public string FilesFolder => Path.Combine(Home, "Documents", "Game");

		/// <summary>
		/// Starts the program, types the commands, and returns what it printed once it has ended.
		/// </summary>
		public string run(params string[] commands)
		{
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Host"))
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = AppContext.BaseDirectory,
			};
			start.Environment["HOME"] = Home;
			using (Process process = Process.Start(start))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var errors = process.StandardError.ReadToEndAsync();
				foreach (string command in commands)
					process.StandardInput.WriteLine(command);
				process.StandardInput.Close();
				Assert.True(process.WaitForExit(120000), "the program did not end");
				Assert.True(process.ExitCode == 0, errors.Result);
				// No script threw: the host logs an exception by its type's name first.
				Assert.False(Regex.IsMatch(errors.Result, @"^\w+Exception: ", RegexOptions.Multiline), errors.Result);
				return output.Result;
			}
		}

		/// <summary>
		/// Whether `show` printed a control of that kind with that text (or tooltip), enabled or not.
		/// </summary>
		public static bool shows(string output, string kind, string text, bool enabled = true)
		{
			string quoted = @"""" + Regex.Escape(text) + @"""";
			string pattern = "^" + kind + @" \[[^]]*\] (" + quoted + @"( tooltip ""[^""]*"")?|""[^""]*"" tooltip " + quoted + ")" + (enabled ? "$" : " disabled$");
			return Regex.IsMatch(output, pattern, RegexOptions.Multiline);
		}

		public void Dispose()
		{
			Directory.Delete(Home, true);
		}
	}
}
