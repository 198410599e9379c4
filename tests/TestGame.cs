/*
 * Starts the game in this process as the host program does — its scenes, the real classes — with
 * preferences in a temporary folder, and carries out a player's typed commands on a virtual clock.
 */
using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public sealed class TestGame : IDisposable
	{
		public readonly StringWriter Output = new StringWriter();
		public readonly HostConsole Console;
		public readonly string Folder;

		// Every game's folder lies in one, removed when the test run ends.
		static readonly string Root = Directory.CreateTempSubdirectory("battlemass").FullName;

		static TestGame()
		{
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(Root, true);
		}

		public TestGame(int seed = 1, string folder = null)
		{
			EngineHost.Reset();
			Folder = folder ?? Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
			EngineHost.PrefsPath = Path.Combine(Folder, "prefs.txt");
			UnityEngine.Random.InitState(seed);
			Console = new HostConsole(Output, false);
		}

		/// <summary>
		/// Carries out the lines, failing on any error the console reports, then returns what
		/// `show` prints.
		/// </summary>
		public string Run(params string[] lines)
		{
			foreach (string line in lines)
			{
				Console.Execute(line);
			}
			Assert.DoesNotContain("error:", Output.ToString());
			Output.GetStringBuilder().Clear();
			Console.Show();
			return Output.ToString();
		}

		public void Dispose()
		{
			EngineHost.Reset();
		}
	}
}
