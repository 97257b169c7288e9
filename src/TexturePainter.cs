using UnityEngine;

/// <summary>
/// On an artefact with a Restore hotspot: triggering that hotspot offers the "restore all"
/// preview, and the preview toggle switches the model's materials to their restored look.
/// </summary>
public class TexturePainter : MonoBehaviour
{
    public delegate void ShouldShowPreviewToggle();
    public static event ShouldShowPreviewToggle OnShouldShowPreviewToggle;

    void Awake()
    {
        Hotspot.OnHotspotTriggered += OnHotspotTriggered;
        CompleteRestorationToggle.OnRestoreCompleteToggle += OnRestoreCompleteToggle;
    }

    void OnDestroy()
    {
        Hotspot.OnHotspotTriggered -= OnHotspotTriggered;
        CompleteRestorationToggle.OnRestoreCompleteToggle -= OnRestoreCompleteToggle;
    }

    void OnHotspotTriggered(HotspotType type)
    {
        if (type == HotspotType.Restore && OnShouldShowPreviewToggle != null)
        {
            OnShouldShowPreviewToggle();
        }
    }

    void OnRestoreCompleteToggle(bool restored)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.material.SetFloat("_Restore", restored ? 1f : 0f);
        }
    }
}
