using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// The engine stand-in and the scripts keep static state, so the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>The example's scene, played on typed lines, with what it printed.</summary>
	class Play
	{
		public readonly Host host = new Host ();

		public string Run (params string[] lines)
		{
			return Output (() => {
				foreach (string line in lines)
					host.Play (line);
			});
		}

		/// <summary>What the engine printed while the action ran: debug lines and sounds.</summary>
		public static string Output (Action action)
		{
			StringWriter output = new StringWriter ();
			TextWriter console = Console.Out;
			Console.SetOut (output);
			try {
				action ();
			} finally {
				Console.SetOut (console);
			}
			return output.ToString ();
		}

		public T Get<T> (string name) where T : class { return host.Find (name).GetComponent<T> (); }

		/// <summary>A field as the inspector sees it, private ones too.</summary>
		public static object Field (object target, string name) { return Host.Field (target.GetType (), name).GetValue (target); }

		public static void Near (Vector3 expected, Vector3 actual, float tolerance = 0.01f)
		{
			Assert.True ((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
		}

		public static string Drawn { get { return string.Join ("\n", PlayerLoop.Drawn); } }

		/// <summary>One shot at the plate 200 m down range at 900 m/s.</summary>
		public string ShootPlate ()
		{
			return Run ("", "slider BulletSpeed 30", "Fire1", "*30");
		}
	}
}
