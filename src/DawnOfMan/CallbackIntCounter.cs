/*
 * Adapts an IntCallback to IntCounter by invoking it on every getCount call, so the count is
 * whatever the callback returns at that moment.
 */
using MeldeMex;

namespace DawnOfMan {

    public class CallbackIntCounter : IntCounter {
        private IntCallback mIntCallback;
        
        public CallbackIntCounter(IntCallback intCallback) {
            mIntCallback = intCallback;
        }

        public int getCount() {
            return mIntCallback();
        }
    }
}
