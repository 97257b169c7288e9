using System;

// Defines an attribute that's visible in the inspector.
public class HotspotDataAttribute : Attribute
{
    /// <summary>
    /// Stays null when the parameterless constructor is used.
    /// </summary>
    public string displayName { get; private set; }

    public HotspotDataAttribute() { }

    public HotspotDataAttribute(string displayName)
    {
        this.displayName = displayName;
    }
}
