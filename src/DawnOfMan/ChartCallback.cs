/*
 * Holds a tracked-variable index and, on each getValues call, fetches that variable's values from
 * ChartsManager and returns them as an int array.
 */
using MeldeMex;

namespace DawnOfMan {

    public class ChartCallback {
        private int mVariableIndex;

        public ChartCallback(int variableIndex) {
            mVariableIndex = variableIndex;
        }

        public int[] getValues() {
            return ChartsManager.CurrentInstance.getTrackedVariableValues(mVariableIndex).ToArray();
        }
    }
}
