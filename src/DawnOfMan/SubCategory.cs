namespace DawnOfMan
{
	/// <summary>
	/// Names give the icon paths in GlobalResources (Main/Icons/icon_sub_category_...). Count is
	/// the number of subcategories and also means "none".
	/// </summary>
	public enum SubCategory
	{
		Meat,
		Fish,
		Vegetables,
		Raw,
		Spear,
		Knife,
		Axe,
		Fishing,
		Sickle,
		Pick,
		Bow,
		Sword,
		Metal,
		Other,
		Count
	}
}
