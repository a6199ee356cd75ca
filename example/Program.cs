using System;

// The host's part: builds the scene named by the first argument, as Unity would load it, and feeds it stdin.
public static class Program {
	public static int Main(string[] args) {
		string scene = args.Length > 0 ? args[0] : string.Empty;
		switch (scene) {
			case "terrain":
				TerrainExample.run(Console.In, Console.Out);
				return 0;
			case "race":
				RaceExample.run(Console.In, Console.Out);
				return 0;
			case "garage":
				GarageExample.run(Console.In, Console.Out);
				return 0;
		}
		Console.Error.WriteLine("usage: example terrain|race|garage < input.txt");
		return 1;
	}
}
