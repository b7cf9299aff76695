/*
 * Two-valued file operation outcome: Ok is 0 and Error is 1.
 */
namespace MeldeMex
{
	public enum FileOpResult
	{
		Ok,
		Error
	}
}
