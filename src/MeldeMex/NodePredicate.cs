/*
 * Test on a navigation node, given an extra untyped parameter object.
 */
namespace MeldeMex
{
	public delegate bool NodePredicate(NavigationNode node, object parameter);
}
