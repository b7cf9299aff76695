/*
 * Shows the integer returned by a caller-supplied callback through a StringCounter; single-digit
 * spacing defaults to on.
 */
using MeldeMex;

namespace DawnOfMan {

    public class CallbackCounter : StringCounter {
        public CallbackCounter(IntCallback intCallback,bool addSpaceInSingleDigits = true) : base(new CallbackIntCounter(intCallback),addSpaceInSingleDigits) {}
    }
}
