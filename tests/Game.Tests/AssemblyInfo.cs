using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its managers in process-wide singletons, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	internal static class TestSetup
	{
		// As the host does: the invariant culture, and a home of the tests' own, with its Documents
		// folder, where the game keeps its files.
		[ModuleInitializer]
		internal static void init()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string home = Directory.CreateTempSubdirectory("game-tests-").FullName;
			Environment.SetEnvironmentVariable("HOME", home);
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
		}
	}
}
