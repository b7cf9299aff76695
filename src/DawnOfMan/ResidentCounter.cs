/*
 * Wraps a ResidentIntCounter for one gender and age in a spaced StringCounter.
 */
namespace DawnOfMan {

    public class ResidentCounter : StringCounter {
        public ResidentCounter(Gender gender,Age age) : base(new ResidentIntCounter(gender,age),true) {}
    }
}
