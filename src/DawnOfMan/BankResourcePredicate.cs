/*
 * A yes-or-no test applied to a single Bank.
 */
namespace DawnOfMan
{
	public delegate bool BankResourcePredicate(Bank bank);
}
