using System;

namespace Host
{
	/// <summary>
	/// Starts the game and plays it on the commands read from standard input, one a line, until the
	/// game quits or the input ends.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			Player player = new Player(Console.Out);
			player.runFrame();
			string line;
			while (!player.Ended && (line = Console.ReadLine()) != null)
			{
				player.execute(line);
			}
			player.execute("quit");
		}
	}
}
