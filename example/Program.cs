// Plays the example scene on input read from standard input, one line a frame (see README.md).
using System;

namespace Example
{
	static class Program
	{
		static void Main ()
		{
			Host host = new Host ();
			string line;
			while ((line = Console.ReadLine ()) != null)
				host.Play (line);
		}
	}
}
