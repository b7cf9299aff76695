/*
 * Deserializer.deserialize turns this into a SerializationException carrying the path.
 */
namespace MeldeMex {
	using System;
	using UnityEngine;

	using Object = UnityEngine.Object;

	public class ValidationException : System.Exception	{
		public ValidationException(string s) : base(s) {}
	}
}
