/*
 * Exposes a timing interface whose members do no work. The start, stop, sample, log and check
 * calls return at once, and every getter returns zero or null, so callers can invoke it without
 * side effects.
 */
namespace MeldeMex {
public class PerformanceTimer {

    public PerformanceTimer() {}

    public PerformanceTimer(string name, int page = 0) {}

    public void start() {}

    public void stop() {}

    public void startSample() {}

    public void stopSample() {}

    public void log(string context) {}

    public void check(string context, int thresholdMicros) {}

    private string formatTime(long micros) {
        return null;
    }

    public long getLastMicros() { return 0; }
    
    public long getMaxMicros() { return 0; }
    
    public long getLastMillis() { return 0; }
    
    public long getAverageMicros() { return 0; }
    
    public string getName() { return null; }
    
    public int getPage() { return 0; }

    public int getLastFrameRuns() { return 0; }

    public void clear() {}

    public void onFrame() {}

}

}
