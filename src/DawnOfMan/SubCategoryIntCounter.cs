/*
 * Returns EntityManager's current count for a stored subcategory whenever getCount is called;
 * nothing is cached between calls.
 */
namespace DawnOfMan {

    public class SubCategoryIntCounter : IntCounter {
        private SubCategory mSubCategory;
        
        public SubCategoryIntCounter(SubCategory subCategory) {
            mSubCategory = subCategory;
        }

        public int getCount() {
            return EntityManager.CurrentInstance.getSubCategoryCount(mSubCategory);
        }
    }
}
