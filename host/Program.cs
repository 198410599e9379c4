/*
 * The start: plays the engine's part. It registers the scenes, loads the GUI, runs frames in real
 * time (about 30 a second) and reads a player's typed commands from standard input, one a line.
 * `Host lobby` runs the lobby server stand-in instead.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "lobby")
			{
				return TNet.TcpLobbyServer.Run(5129);
			}
			HostConsole game = new HostConsole(Console.Out, true);
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					lines.Add(line);
				}
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();
			while (!EngineHost.QuitRequested)
			{
				string line;
				if (lines.TryTake(out line, 0))
				{
					if (!game.Execute(line))
					{
						break;
					}
				}
				else if (lines.IsCompleted)
				{
					break;
				}
				else
				{
					game.Frames(1);
				}
			}
			Console.Out.Flush();
			return 0;
		}
	}
}
