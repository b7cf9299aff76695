/*
 * Three modes, valued 0 to 2, for how line points are joined.
 */
namespace MeldeMex
{
	public enum LineRenderMode
	{
		Strip,
		Lines,
		Loop
	}
}
