/*
 * Yes-or-no test on an entity of type T, given a caller-supplied parameter.
 */
namespace DawnOfMan
{
	public delegate bool EntityPredicate<T>(T entity, object parameter);
}
