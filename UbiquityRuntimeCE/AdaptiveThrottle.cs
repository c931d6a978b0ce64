/// <summary>
/// Keeps an integer between 30 and 800 that Update raises by one when the source's sampled value is
/// above the threshold and lowers by one otherwise, sampling at most once every 1000 ticks.
/// </summary>
internal sealed class AdaptiveThrottle
{
    private static int minValue = 30;

    private static int maxValue = 800;

    private SampleSource source;

    private double threshold;

    private int current = minValue;

    private int lastUpdate;

    public AdaptiveThrottle(SampleSource source, double threshold)
    {
        this.source = source;
        this.threshold = threshold;
        lastUpdate = NetUtil.GetTickCount();
    }

    public int Update()
    {
        // A call within 1000 ticks of the last sample returns the cached value without sampling.
        if (NetUtil.GetTickCount() - lastUpdate < 1000)
        {
            return current;
        }
        lastUpdate = NetUtil.GetTickCount();
        double value = source.GetCurrentValue();
        if (value > threshold)
        {
            if (current < maxValue)
            {
                current++;
            }
        }
        else if (current > minValue)
        {
            current--;
        }
        return current;
    }
}
