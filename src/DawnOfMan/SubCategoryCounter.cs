/*
 * Displays the live count of one subcategory through a spaced StringCounter.
 */
namespace DawnOfMan {
    public class SubCategoryCounter : StringCounter {
        public SubCategoryCounter(SubCategory subCategory) : base(new SubCategoryIntCounter(subCategory),true) {}
    }
}
