using System;

namespace MainScene
{
	/// <summary>
	/// Starts the main scene and reads one command a line from standard input until quit.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			MainSceneHost host = MainSceneHost.Load();
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				Console.Write(host.Run(line));
			}
		}
	}
}
