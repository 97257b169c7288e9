/*
 * Shows one hotspot row in the discovered-hotspots list: once the user's progress marks the
 * hotspot visited, the row shows an icon and copy chosen by its type, otherwise icon, glow and
 * label are hidden. InitWithType stores the data and draws it; UpdateViews can be called again
 * later to redraw from the stored data, so InitWithType must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscoveredHotspotItem : MonoBehaviour
{
    public Text label;
    public GameObject iconGlow;
    public GameObject icon;
    public Sprite translateIcon;
    public Sprite audioIcon;
    public Sprite imageIcon;
    public Sprite XRayIcon;
    public Sprite restoreIcon;
    public Sprite zoomIcon;
    public Sprite videoIcon;

    private HotspotData hotspotData;

    public void InitWithType(HotspotData data)
    {
        hotspotData = data;

        UpdateViews();
    }

    /// <summary>
    /// Visited points get their type's icon and label; unvisited ones hide them.
    /// </summary>
    public void UpdateViews()
    {
        bool visited = UserProgress.instance.HasVisitedHotspot(hotspotData.id);

        if (visited)
        {
            // A type not listed in the switch leaves the sprite null and the text empty, so the
            // row keeps whatever icon and label it already showed.
            Sprite hotspotSprite = null;
            string text = string.Empty;

            switch (hotspotData.type)
            {
                case HotspotType.Translation:
                    hotspotSprite = translateIcon;
                    text = GlobalStrings.AppCopy["HOTSPOTS_TRANSLATE_DONE"];
                    break;

				case HotspotType.Audio:
					hotspotSprite = audioIcon;
					text = GlobalStrings.AppCopy["HOTSPOTS_AUDIO_DONE"];
					break;

                case HotspotType.XRay:
                    hotspotSprite = XRayIcon;
					text = GlobalStrings.AppCopy["HOTSPOTS_XRAY_DONE"];
					break;

                case HotspotType.Restore:
                    hotspotSprite = restoreIcon;
                    // Restore, like image, zoom and video below, uses its call-to-action copy, not
                    // a "done" string like the other types.
                    text = GlobalStrings.AppCopy["HOTSPOTS_RESTORE_CTA"];
                    break;

                case HotspotType.Image:
                    hotspotSprite = imageIcon;
                    text = GlobalStrings.AppCopy["HOTSPOTS_IMAGE_CTA"];
                    break;

                case HotspotType.Zoom:
                    hotspotSprite = zoomIcon;
                    text = GlobalStrings.AppCopy["HOTSPOTS_ZOOM_CTA"];
                    break;

                case HotspotType.Video:
                    hotspotSprite = videoIcon;
                    text = GlobalStrings.AppCopy["HOTSPOTS_VIDEO_CTA"];
                    break;
            }

            // Icon and label are set separately; a sprite field left empty in the inspector skips
            // only the icon.
            if (hotspotSprite != null)
            {
                SetIcon(hotspotSprite);
            }

            if (!string.IsNullOrEmpty(text))
            {
                SetLabel(text);
            }
        }
        else
        {
            SetUnexplored();
        }
    }

    /// <summary>
    /// Hides glow, icon and label; SetIcon and SetLabel turn them back on, so a row can move from
    /// unvisited to visited on a later redraw.
    /// </summary>
    void SetUnexplored()
    {
        iconGlow.SetActive(false);
        icon.SetActive(false);
        label.gameObject.SetActive(false);
    }

    /// <summary>
    /// Expects the icon object to carry an Image component.
    /// </summary>
    void SetIcon(Sprite sprite)
    {
        var image = icon.GetComponent<Image>();
        image.sprite = sprite;

        iconGlow.SetActive(true);
        icon.SetActive(true);
    }

    void SetLabel(string text)
    {
        label.text = text;
        label.gameObject.SetActive(true);
    }
}
