/*
 * Exception that carries only a message; it can be passed to ErrorManager.setError.
 */
using System;

namespace MeldeMex
{
	public class GameException : Exception
	{
		public GameException(string message) : base(message)
		{
		}
	}
}
