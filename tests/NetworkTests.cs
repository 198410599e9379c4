/*
 * Network jobs. Two copies of the host program, started as processes, play each other over
 * loopback (the lobby server stand-in as a third); each keeps its preferences in a temporary
 * folder and is killed at the end. What one program alone shows is checked in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Battlemass;
using Xunit;

namespace Tests
{
	public class NetworkTests
	{
		/// <summary>
		/// Command that clicks the server row the lobby list clones for a found match; the tests
		/// send it only after Expect has seen that row's name, so the click has a row to hit.
		/// </summary>
		const string Row = "click Lobby/ServerList/Panel/ScrollView/Content/ServerRow(Clone)";

		/// <summary>
		/// Wraps one running host program: commands go in on standard input, and standard output
		/// and error are gathered into one shared buffer that Expect and Printed poll.
		/// </summary>
		sealed class Program : IDisposable
		{
			readonly Process process;
			readonly StringBuilder output = new StringBuilder();
			/// <summary>
			/// Each instance gets its own temporary folder, used both as the working directory and
			/// as XDG_CONFIG_HOME, so two copies started side by side never share preferences.
			/// </summary>
			readonly string folder = Directory.CreateTempSubdirectory("battlemass").FullName;

			public Program(string args = "")
			{
				// The path is quoted so a base directory containing spaces stays one argument; any
				// extra arguments, such as "lobby", follow it.
				ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + args);
				info.WorkingDirectory = folder;
				info.Environment["XDG_CONFIG_HOME"] = folder;
				info.RedirectStandardInput = true;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				process = Process.Start(info);
				// The handlers are attached before the asynchronous reads begin, so no early line
				// is missed.
				process.OutputDataReceived += Read;
				process.ErrorDataReceived += Read;
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// With AutoFlush on, each command reaches the process as soon as Send writes it
				// rather than waiting in a buffer.
				process.StandardInput.AutoFlush = true;
			}

			/// <summary>
			/// Runs on pool threads for both streams at once, so the lock keeps appends from
			/// interleaving inside the builder; a null Data at end of stream only adds an empty
			/// line.
			/// </summary>
			void Read(object sender, DataReceivedEventArgs e)
			{
				lock (output)
				{
					output.AppendLine(e.Data);
				}
			}

			public string Output
			{
				get { lock (output) { return output.ToString(); } }
			}

			public void Send(params string[] lines)
			{
				foreach (string line in lines)
				{
					process.StandardInput.WriteLine(line);
				}
			}

			/// <summary>
			/// Shows the screen until it holds the text.
			/// </summary>
			public string Expect(string text, int seconds = 10)
			{
				// Kept outside the loop so the failure message can show the last, possibly
				// partial, screen.
				string screen = string.Empty;
				for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; )
				{
					// Each screen is read to its end before the next is asked for, so none runs into the next.
					int mark = Output.Length;
					Send("show");
					do
					{
						Thread.Sleep(100);
						screen = Output.Substring(mark);
					}
					while (!screen.Contains("display:") && DateTime.UtcNow < end);
					// The inner loop can also stop on the deadline, so "display:" is checked
					// again; a screen is accepted only once it is complete and holds the text.
					if (screen.Contains(text) && screen.Contains("display:"))
					{
						return screen;
					}
					Thread.Sleep(200);
				}
				// Assert.Fail throws, so the return below only satisfies the compiler.
				Assert.Fail("\"" + text + "\" not shown; last screen:\n" + screen);
				return null;
			}

			/// <summary>
			/// Waits until the program has printed the text (the lobby shows no screen).
			/// </summary>
			public void Printed(string text)
			{
				// Polls at most 50 times, 100 ms apart, so about five seconds; Assert.Contains
				// then fails with the whole output if the text never came.
				for (int i = 0; i < 50 && !Output.Contains(text); i++)
				{
					Thread.Sleep(100);
				}
				Assert.Contains(text, Output);
			}

			public void Dispose()
			{
				try
				{
					// Kills the whole process tree; the wait lets the process let go of its folder
					// before the folder is deleted.
					process.Kill(true);
					process.WaitForExit(5000);
				}
				catch (InvalidOperationException)
				{
				}
				process.Dispose();
				// The catch above still lets this disposal and deletion run when killing or
				// waiting throws InvalidOperationException.
				Directory.Delete(folder, true);
			}
		}

		static string[] Create(string type, string name, string password)
		{
			// The name and password go into the two input fields; an empty name is refused with
			// "The match name is invalid.", as the first test checks.
			return new[] { "click Lobby/MainMenu/Play", "click Lobby/PlayMenu/" + type, "click Message/Button_1",
				"type Input/Bar/Edit1 " + name, "type Input/Bar/Edit2 " + password, "click Input/OK", "click Lobby/SessionSettings/Play" };
		}

		static string[] Join(string type)
		{
			return new[] { "click Lobby/MainMenu/Play", "click Lobby/PlayMenu/" + type, "click Message/Button_2" };
		}

		static string Bases(string screen)
		{
			// Joins every base line into one string, so the host's and guest's boards can be
			// compared directly; with no bases it returns an empty string.
			return string.Join(",", Regex.Matches(screen, @"Base Player \d tile \d+"));
		}

		static int Edon(string screen)
		{
			// If the value is missing, the group is empty and int.Parse throws, so a screen
			// without the value fails the test.
			return int.Parse(Regex.Match(screen, "EdonNfo/Value \"(\\d+)\"").Groups[1].Value);
		}

		// In this process the network runs in real time, the frames on a virtual clock.
		static string Until(TestGame game, string text)
		{
			string screen = string.Empty;
			// Up to 100 rounds, each 50 ms of real time for the network plus 0.1 s of virtual time
			// for frames: about five real and ten virtual seconds.
			for (int i = 0; i < 100 && !screen.Contains(text); i++)
			{
				Thread.Sleep(50);
				screen = game.Run("wait 0.1");
			}
			Assert.Contains(text, screen);
			return screen;
		}

		[Fact]
		public void LanMatchIsCreatedListedJoinedAndPlayedInStepUntilOneQuits()
		{
			using Program host = new Program();
			using Program guest = new Program();
			// An empty name is tried first, so the refusal message is checked before the real
			// match is made.
			host.Send(Create("LAN", string.Empty, "secret"));
			host.Expect("The match name is invalid.");
			host.Send("click Message/Button_1");
			host.Send(Create("LAN", "Test Match", "secret"));
			host.Expect("Waiting for opponent to join ...");
			guest.Send(Join("LAN"));
			guest.Expect("ServerRow(Clone)/Name \"Test Match\"", 25);
			// The LAN list can take a while to find the match, hence the 25-second waits around
			// this step.
			guest.Send(Row, "click Lobby/ServerList/Panel/JoinButton", "type Input/Bar/Edit1 wrong", "click Input/OK");
			guest.Expect("Error while trying to connect: Wrong password");
			// After the wrong-password message the list has to be reopened before the row can be
			// clicked again.
			guest.Send("click Message/Button_1", "click Lobby/PlayMenu/LAN", "click Message/Button_2");
			guest.Expect("ServerRow(Clone)/Name \"Test Match\"", 25);
			guest.Send(Row, "click Lobby/ServerList/Panel/JoinButton", "type Input/Bar/Edit1 secret", "click Input/OK");
			// The same turn is seen from both sides: the guest plays red and sees blue's move as
			// Remote.
			string guestScreen = guest.Expect("turn: 1 phase Harvest active red Remote");
			string hostScreen = host.Expect("turn: 1 phase Harvest active blue Local");
			Assert.NotEmpty(Bases(hostScreen));
			// Both programs must show the same base placement, which proves the board reached the
			// guest intact.
			Assert.Equal(Bases(hostScreen), Bases(guestScreen));

			// The host harvests with its base; the phase moves on on both.
			host.Send("tile " + Regex.Match(hostScreen, @"markers: (\d+)").Groups[1].Value);
			// Harvesting must raise the host's count, compared with the value read before the
			// click.
			Assert.True(Edon(host.Expect("turn: 1 phase Build")) > Edon(hostScreen));
			guest.Expect("turn: 1 phase Build active red Remote");
			host.Send("click HUD/TurnNfo/Build/Button");
			guest.Expect("turn: 2 phase Harvest active blue Local");

			guest.Send("click HUD/Menu", "click HUD/InGameMenu/Quit", "click Message/Button_1");
			guest.Expect("You've lost this match.");
			host.Expect("Congratulations, you've won this match. Your opponent has quit.");
		}

		[Fact]
		public void InternetMatchIsListedByTheLobbyAndJoined()
		{
			using Program lobby = new Program("lobby");
			using Program host = new Program();
			using Program guest = new Program();
			// The host registers its match with the lobby, so the lobby must be listening first.
			lobby.Printed("listening");
			host.Send(Create("Internet", "Net Match", string.Empty));
			host.Expect("Waiting for opponent to join ...");
			guest.Send(Join("Internet"));
			guest.Expect("ServerRow(Clone)/Name \"Net Match\"");
			guest.Send(Row, "click Lobby/ServerList/Panel/JoinButton");
			guest.Expect("turn: 1 phase Harvest active red Remote");
			host.Expect("turn: 1 phase Harvest active blue Local");
			// A full match leaves the lobby's list.
			lobby.Printed("unregistered \"Net Match");
		}

		[Fact]
		public void UnreachableLobbyIsReportedAndListsNoMatch()
		{
			using TestGame game = new TestGame();
			game.Run(Create("Internet", "Net Match", string.Empty));
			Until(game, "Contacting Lobby Server ...");
			// Advances the virtual clock past the point at which the contact error appears, in a
			// single step.
			Assert.Contains("Error while trying to contact Lobby Server\"", game.Run("wait 10.5"));
			game.Run("click Message/Button_1", "click Lobby/PlayMenu/Internet", "click Message/Button_2");
			Assert.Contains("No matches found.", game.Run("wait 10.5"));
		}

		[Fact]
		public void NetworkTimeoutStretchesWhilePaused()
		{
			using Program host = new Program();
			using TestGame guest = new TestGame();
			host.Send(Create("LAN", "Test Match", string.Empty));
			host.Expect("Waiting for opponent to join ...");
			// The guest runs in this process, so its frames advance only when the test calls Run.
			guest.Run(Join("LAN"));
			Until(guest, "ServerRow(Clone)/Name \"Test Match\"");
			guest.Run(Row, "click Lobby/ServerList/Panel/JoinButton");
			Until(guest, "turn: 1 phase Harvest active red Remote");
			string hostScreen = host.Expect("turn: 1 phase Harvest active blue Local");

			// Paused past the usual 10 s: no frame runs, both stay in the match, the host's harvest arrives after.
			guest.Run("focus off");
			host.Send("tile " + Regex.Match(hostScreen, @"markers: (\d+)").Groups[1].Value);
			// Real time, so the host's network keeps running while no guest frame runs.
			Thread.Sleep(11000);
			// One virtual second while paused still leaves the guest in the harvest phase.
			Assert.Contains("turn: 1 phase Harvest", guest.Run("wait 1"));
			Assert.DoesNotContain("opponent has quit", host.Expect("turn: 1 phase Build active blue Local"));
			guest.Run("focus on");
			Assert.DoesNotContain("opponent has quit", Until(guest, "turn: 1 phase Build active red Remote"));

			// Frames stop while not paused: the server drops the guest, whose match ends once it runs again.
			host.Expect("Congratulations, you've won this match. Your opponent has quit.", 15);
			// From here the test runs no guest frames, so the host's server drops the guest within
			// the longer 15-second wait; the guest sees the quit message once Until runs it again.
			Until(guest, "Your opponent has quit.");
		}

		[Fact]
		public void IntListsSurviveEncoding()
		{
			List<int> path = new List<int> { 186, 0, 7, 243 };
			string data = BattlemassNet.EncodeIntList(path);
			// The encoded text ends with the separator character.
			Assert.EndsWith("\x1E", data);
			Assert.Equal(path, BattlemassNet.DecodeIntList(data));
			// A decoder given text without the final separator still reads both values.
			Assert.Equal(new List<int> { 3, 4 }, BattlemassNet.DecodeIntList("3\x1E" + "4"));
			// An empty list survives the round trip as an empty list.
			Assert.Empty(BattlemassNet.DecodeIntList(BattlemassNet.EncodeIntList(new List<int>())));
		}
	}
}
