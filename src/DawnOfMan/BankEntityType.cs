namespace DawnOfMan
{
	/// <summary>
	/// Description for a bank deposit.
	/// </summary>
	public class BankEntityType : PhysicalEntityType
	{
		/// <summary>
		/// Every bank shares this fixed id; only the display name differs.
		/// </summary>
		public BankEntityType(string name)
		{
			mId = "TemporaryBank";
			mName = name;
		}
	}
}
