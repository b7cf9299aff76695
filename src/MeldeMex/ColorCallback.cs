/*
 * Parameterless callback that yields a UnityEngine Color each time it is invoked.
 */
using UnityEngine;

namespace MeldeMex
{
	public delegate Color ColorCallback();
}
