// Stand-in for the Unity player executable: loads the game's scene, runs the frame loop and takes
// typed commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	const string Usage = "usage: Player.exe [--url URL] [--prefs FILE] [--settings FILE]";

	public static int Main(string[] args)
	{
		string url = null;
		string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.json");
		for (int i = 0; i < args.Length; i++)
		{
			if (i + 1 >= args.Length)
			{
				Console.Error.WriteLine(Usage);
				return 2;
			}
			switch (args[i])
			{
				case "--url": url = args[++i]; break;
				case "--prefs": PlayerLoop.PrefsFile = args[++i]; break;
				case "--settings": settings = args[++i]; break;
				default:
					Console.Error.WriteLine(Usage);
					return 2;
			}
		}

		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;

		Scene.Load(settings, url);
		reader.Start();
		while (!Commands.QuitRequested && !PlayerLoop.QuitRequested)
		{
			string line;
			if (lines.TryTake(out line))
			{
				string output = Commands.Execute(line);
				if (output.Length > 0)
					Console.Out.WriteLine(output);
				Console.Out.Flush();
			}
			else if (lines.IsCompleted)
				break;
			Commands.Frame();
		}
		return 0;
	}
}
