/*
 * Supplies the resident count for one combination of gender and age, asking EntityManager each
 * time getCount runs.
 */
namespace DawnOfMan {

    public class ResidentIntCounter : IntCounter {
        private Gender mGender;
        private Age mAge;
        private const float Period = 1.3320f;

        public ResidentIntCounter(Gender gender,Age age) {
            mGender = gender;
            mAge = age;
        }

        public int getCount() {
            return EntityManager.CurrentInstance.getResidentCount(mGender,mAge);
        }
    }
}
