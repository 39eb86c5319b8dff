// Starts the game: starts the intro scene, which loads the main scene, and takes the user's commands from standard input.
using System;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Host host = new Host(Console.Out);
			host.Start();
			string line;
			while (!host.Quit && (line = Console.ReadLine()) != null)
			{
				host.Run(line);
			}
			return 0;
		}
	}
}
