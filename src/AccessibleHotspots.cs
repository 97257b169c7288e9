/*
 * Holds the accessible hotspot buttons for the current artefact and fades that panel in and out.
 * Its triggers are app state changes, torch events and artefact loads, all received through static
 * events subscribed in Awake. Each artefact load clears the container. It fills it again only when
 * the accessibility manager is enabled and the artefact is not the globe. isOpened and
 * isHiddenTemporarly together decide whether the panel comes back when exploration resumes.
 */
using UnityEngine;

#pragma warning disable 0414 // disable warning for unused field

public class AccessibleHotspots : MonoBehaviour 
{
	public GameObject content;
	public GameObject hotspotContainer;

	private Artefact 		artefact;
	private CanvasGroup 	canvasGroup;
	private bool 			isOpened;
	/// <summary>
	/// Set only by the states that pause the panel, so returning to ArtefactExploration re-shows it
	/// only after one of those states.
	/// </summary>
	private bool            isHiddenTemporarly;
	
	private LeanTweenType 	ease = LeanTweenType.easeInOutQuad;
	private float 			speed = 0.2f;

	// Init

	private void Awake()
	{
		canvasGroup = content.GetComponent<CanvasGroup>();

		ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
		StateMachine.OnStateChange 		+= OnStateChange;

		Torch.OnTorchOn 				+= OnTorchOn;
		Torch.OnTorchOff 				+= OnTorchOff;

		// Starts hidden at alpha 0 with an empty container, so the first Show fades in from
		// invisible.
		Reset();
	}

	private void OnDestroy()
	{
		ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
		StateMachine.OnStateChange 		-= OnStateChange;

		Torch.OnTorchOn 				-= OnTorchOn;
		Torch.OnTorchOff 				-= OnTorchOff;
	}

	private void OnTorchOff() 
	{
		Hide ();
	}

	private void OnTorchOn() 
	{
		Show ();
	}

	private void OnStateChange()
	{
		StateMachine.State currentState = StateMachine.Instance.currentState;
		switch(currentState)
		{
			case StateMachine.State.ArtefactExploration:
				if (isHiddenTemporarly)
                {
					isHiddenTemporarly = false;
					Show ();
                }
                break;

			case StateMachine.State.ArtefactSynopsis:
			case StateMachine.State.Camera:
			case StateMachine.State.Settings:
			case StateMachine.State.Video:
			case StateMachine.State.XRay:
			case StateMachine.State.Restoration:
				isHiddenTemporarly = true;
				Hide ();
				break;
				
			default:
				// Any other state hides the panel and clears the flag, so a later return to
				// exploration does not bring it back.
				Hide ();
				isHiddenTemporarly = false;
				break;
		}
	}

	private void OnArtefactLoaded(Artefact a)
	{
		// Old items are cleared even when accessibility is off or the artefact is the globe, so
		// stale buttons never stay behind.
		RemoveHotspots ();

		if ( ! UAP_AccessibilityManager.IsEnabled())
		{
			return;
		}

		if (!a.isGlobe)
		{
			artefact = a;
			AddHotspots();
		}
	}

	private void AddHotspots()
	{
		ArtefactData artefactData = artefact.artefactData;

		int i = 0;
		foreach (HotspotData data in artefactData.hotspots) 
		{
			AddHotspot( data, i++ );
		}
	}

	private void AddHotspot( HotspotData hotspotData, int index )
	{
		// Each hotspot gets a fresh instance of the prefab loaded from Resources at this path.
		GameObject 				hotspotItem = (GameObject)Instantiate (Resources.Load ("Hotspots/AccessibleHotspotItem"));
		AccessibleHotspotItem 	item 		= hotspotItem.GetComponent<AccessibleHotspotItem>();

		hotspotItem.transform.SetParent (hotspotContainer.transform);
		// The scale is reset after reparenting so the item keeps unit scale inside the container.
		hotspotItem.transform.localScale = Vector3.one;
		item.InitWithType (hotspotData);

		AccessibleButton button 					= item.icon.GetComponent<AccessibleButton>();
		// Points the accessible button at this panel as its manual position parent.
		button.m_ManualPositionParent 				= this.gameObject;
	}

	private void RemoveHotspots()
	{
		foreach (Transform child in hotspotContainer.transform) 
		{
			Destroy (child.gameObject);
		}
	}
	
	// Show

	public void Show()
	{
		// isOpened turns true as the fade-in starts, so a Hide during it fades out again.
		if (isOpened)
        {
			return;
        }

		if ( ! UAP_AccessibilityManager.IsEnabled())
		{
			return;
		}

		isOpened = true;
		// Cancelling first stops a running fade-out, whose OnHide would otherwise deactivate the
		// content after this fade-in starts.
		LeanTween.cancel(content);
		content.SetActive(true);
		LeanTween.alphaCanvas (canvasGroup, 1f, speed).setEase (ease).setOnComplete (OnShow);
	}

	private void OnShow()
	{
		isOpened = true;
	}

	// Hide

	public void Hide()
	{
		if (!isOpened)
        {
			return;
        }

        isOpened = false;
        // Cancelling stops a fade-in that is still running, so the two tweens never fight over
        // alpha.
        LeanTween.cancel(content);
		LeanTween.alphaCanvas (canvasGroup, 0f, speed).setEase (ease).setOnComplete (OnHide);
	}

    private void OnHide()
    {
        // The content is deactivated only after the fade-out completes, so the panel stays active
        // while it fades.
        content.SetActive (false);
        isOpened = false;
    }

	// Reset

	private void Reset()
	{
		LeanTween.cancel (content);

		canvasGroup.alpha	= 0;
		content.SetActive (false);
		isOpened 			= false;

		RemoveHotspots ();
	}
}
