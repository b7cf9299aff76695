/*
 * Tests an entity at a position and may change its score through ref.
 */
using UnityEngine;

namespace DawnOfMan
{
	public delegate bool EntityScorePredicate<T>(T entity, Vector3 position, object parameter, ref float score);
}
