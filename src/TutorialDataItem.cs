/*
 * Holds one tutorial step's tip text, whether it waits for an event, and its auto-advance delay in
 * seconds.
 */
using UnityEngine;

public class TutorialDataItem
{
    public string tip;
    public bool hasTrigger;
    public float duration;

    public TutorialDataItem(string tip, bool hasTrigger = true, float duration = 0)
    {
        this.tip = tip;
        this.hasTrigger = hasTrigger;
        this.duration = duration;
    }
}
