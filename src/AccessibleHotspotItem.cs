/*
 * Shows one hotspot of the loaded artefact as an accessible button, with an icon and label chosen
 * by the hotspot's type. It is tinted by whether the user has visited that hotspot. InitWithType
 * must run first: it caches the icon's Image and Button, stores the data and subscribes to
 * UserProgress. Only then can UpdateViews and the visit checks read them. A click raises the
 * static OnHotspotTriggered event with this item's data, so one listener serves every item.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0414 // disable warning for unused field

public class AccessibleHotspotItem : MonoBehaviour 
{
	public GameObject 	icon;
	public Text 		iconLabel;
	public Sprite 		translateIcon;
	public Sprite 		audioIcon;
	public Sprite 		imageIcon;
	public Sprite 		XRayIcon;
	public Sprite 		restoreIcon;
	public Sprite 		zoomIcon;
	public Sprite 		videoIcon;

	private HotspotData		hotspotData;
	private Button			iconButton;
	private Image			iconImage;

	/// <summary>
	/// The event is static and shared by every item, and each raise carries the HotspotData of the
	/// item that was clicked.
	/// </summary>
	public delegate void HotspotTriggered(HotspotData data);
    public static event HotspotTriggered OnHotspotTriggered;

	// Init

    public void InitWithType( HotspotData data )
    {
		iconImage 						=  icon.GetComponent<Image>();
        iconButton 	  					=  icon.GetComponent<Button>();
        if (iconButton != null)
        {
            iconButton.onClick.AddListener(TriggerHotspot);
        }

        hotspotData = data;
		UpdateViews ();

		// Visits and progress resets redraw the item, and OnDestroy removes both handlers from the
		// same UserProgress instance.
		UserProgress.instance.OnVisitedHotspot 		+= OnVisitedHotspot;
		UserProgress.instance.OnClearedUserProgress 	+= UpdateViews;
    }

	private void OnDestroy()
	{
		UserProgress.instance.OnVisitedHotspot 		-= OnVisitedHotspot;
		UserProgress.instance.OnClearedUserProgress	-= UpdateViews;
	}

	public void UpdateViews () 
    {
		// A type with no case keeps sprite null and the label empty, so the label is cleared while
		// the icon keeps whatever sprite and active state it already had.
		Sprite 	sprite 		=  null;
		string 	labelName	=  string.Empty;

        switch (hotspotData.type)
        {
            case HotspotType.Translation:
				sprite 		=  translateIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_TRANSLATE_CTA" ];
                break;

            case HotspotType.Audio:
				sprite		=  audioIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_AUDIO_CTA" ];
                break;

			case HotspotType.XRay:
				sprite		=  XRayIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_XRAY_CTA" ];
				break;

			case HotspotType.Restore:
				sprite		=  restoreIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_RESTORE_CTA" ];
				break;

			case HotspotType.Image:
				sprite		=  imageIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_IMAGE_CTA" ];
				break;

			case HotspotType.Zoom:
				sprite		=  zoomIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_ZOOM_CTA" ];
				break;

			case HotspotType.Video:
				sprite		=  videoIcon;
				labelName	=  GlobalStrings.AppCopy[ "HOTSPOTS_VIDEO_CTA" ];
				break;
        }

		SetIcon(sprite);
		SetLabel(labelName);
		// This runs last so each redraw also reapplies the visited tint.
		CheckIfVisited ();
	}

	private void SetLabel(string text)
	{
		iconLabel.text = text;
	}

	private void SetIcon(Sprite sprite)
	{
		// A null sprite leaves the icon untouched rather than blanking the Image.
		if (sprite == null)
        {
			return;
        }
    

        iconImage.sprite 	= sprite;
		icon.SetActive(true);
	}

	// Completed Visits

	private void CheckIfVisited()								
	{
		// The colour is the key colour until the hotspot id is recorded as visited, and white
		// after that.
		Color iconColor = AppColors.GetKeyColor();
		if (UserProgress.instance.HasVisitedHotspot ( hotspotData.id ))
		{
			iconColor = Color.white;
		}

		iconImage.color = iconColor;
	}

	// Events
	private void TriggerHotspot()
	{
		DispatchOnHotspotTriggered ();
	}

	private void DispatchOnHotspotTriggered()
	{
		if (OnHotspotTriggered != null)
        {
			OnHotspotTriggered( hotspotData );
        }
	}

	private void OnVisitedHotspot( string id )
	{
		// Every item hears every visit, so the id check makes only the matching item redraw.
		if (hotspotData.id == id)
        {
			UpdateViews ();
        }
	}
}
