using UnityEngine;

/// <summary>
/// A cool-down that runs from start to finish in Time.time seconds.
/// </summary>
public class ARPGCoolDownItem
{
    public float start;
    public float finish;

    public static ARPGCoolDownItem Create(float timeStart, float duration)
    {
        ARPGCoolDownItem item = new ARPGCoolDownItem();
        item.start = timeStart;
        item.finish = timeStart + duration;
        return item;
    }

    // 0 when the cool-down starts, 1 when it is over
    public float ratio
    {
        get
        {
            // A zero or negative duration counts as already over, which also avoids dividing by
            // zero below.
            if (finish <= start)
            {
                return 1.0f;
            }
            return Mathf.Clamp01((Time.time - start) / (finish - start));
        }
    }
}
