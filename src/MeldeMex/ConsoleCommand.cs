/*
 * Base for console commands: a name, help text, and a run method that writes into output and
 * returns a bool.
 */
namespace MeldeMex
{
	public abstract class ConsoleCommand
	{
		public abstract string getName ();
		public abstract string getHelp ();

		public abstract bool run (string[] parameters, ref string output);
	}
}
