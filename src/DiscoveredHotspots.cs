/*
 * Builds the list of an artefact's hotspots with a found-of-total count, and keeps it current. A
 * loaded artefact is stored and the list rebuilt; entering the ArtefactSynopsis state or clearing
 * progress rebuilds it again, and a newly visited hotspot only recounts and redraws the existing
 * rows. Globe artefacts get an empty list and no header. Orientation changes swap between the
 * portrait and landscape count texts and portrait spacers.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscoveredHotspots : MonoBehaviour
{
    public GameObject labelHeader;
    public Text countLandscape;
    public Text countPortrait;
    public GameObject[] spacersPortrait;
    public GameObject[] objectsToHide;

    public GameObject traversalParent;
    public GameObject hotspotContainer;
    Artefact artefact;


    /// <summary>
    /// Subscribes here and unsubscribes in OnDestroy, so the static and singleton events stop
    /// calling this object once it is destroyed; Reset then clears any rows left in the container.
    /// </summary>
    void Awake()
    {
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
        UserProgress.instance.OnVisitedHotspot += OnVisitedHotspot;
        UserProgress.instance.OnClearedUserProgress += UpdateViews;
        StateMachine.OnStateChange += OnStateChange;
        ApplicationController.instance.EventOrientationChanged += HandleEventOrientationChanged;

        Reset();
        UpdateVisibility();
    }

    void OnDestroy()
    {
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
        UserProgress.instance.OnVisitedHotspot -= OnVisitedHotspot;
        UserProgress.instance.OnClearedUserProgress -= UpdateViews;
        StateMachine.OnStateChange -= OnStateChange;
        ApplicationController.instance.EventOrientationChanged -= HandleEventOrientationChanged;
    }

    void HandleEventOrientationChanged ()
    {
        UpdateVisibility ();
    }

    void UpdateVisibility()
    {
        VisibilityUtils.ToggleVisibility(countPortrait.gameObject, !ScreenUtils.IsLandscape());
        VisibilityUtils.ToggleVisibility(countLandscape.gameObject, ScreenUtils.IsLandscape());
        foreach (GameObject item in spacersPortrait)
        {
            VisibilityUtils.ToggleVisibility(item, !ScreenUtils.IsLandscape(), false);
        }
    }

    void OnStateChange()
    {
        var state = StateMachine.Instance.currentState;

        switch (state)
        {
            case StateMachine.State.ArtefactSynopsis:
                UpdateViews();
                break;
        }
    }

    void UpdateViews()
    {
        Reset();

        if(artefact != null && !artefact.isGlobe)
        {
            SetViews();
        }
    }

    void OnArtefactLoaded(Artefact a)
    {
        artefact = a;
        UpdateViews();
        UpdateVisibility();
    }

    void OnVisitedHotspot(string id)
    {
        // Skips work while the panel is inactive or no artefact is loaded; the next
        // ArtefactSynopsis state change rebuilds everything anyway.
        if (!gameObject.activeInHierarchy || artefact == null)
        {
            return;
        }

        var artefactData = artefact.artefactData;
        SetHotspotCount(artefactData);

        // Only children holding a DiscoveredHotspotItem are redrawn; other children of the
        // container are passed over.
        foreach(Transform t in hotspotContainer.transform)
        {
            DiscoveredHotspotItem item = t.GetComponent<DiscoveredHotspotItem>();

            if(item != null)
            {
                item.UpdateViews();
            }
        }
    }

    void SetViews()
    {
        var artefactData = artefact.artefactData;

        SetHotspotCount(artefactData);

        // The index sets each row's accessibility traversal order in AddHotspot.
        var index = 0;

        foreach (HotspotData hotspotData in artefactData.hotspots)
        {
            AddHotspot(hotspotData, index++);
        }
    }

    void SetHotspotCount(ArtefactData artefactData)
    {
        int total = artefactData.hotspots.Length;
        int visited = 0;

        foreach (HotspotData hotspotData in artefactData.hotspots)
        {
             if(UserProgress.instance.HasVisitedHotspot(hotspotData.id)) 
             {
                visited++;
             }
        }

        // With no hotspots the header, count and objectsToHide are all hidden; otherwise the copy
        // string is formatted with visited and total, e.g. 2 of 5 visited gives {0}=2 and {1}=5.
        if(total <= 0)
        {
            labelHeader.SetActive(false);
            countPortrait.text = countLandscape.text = string.Empty;
            SetHideObjectsActive(false);
        }
        else
        {
            labelHeader.SetActive(true);
            string text = string.Format(GlobalStrings.AppCopy["HOTSPOTS_FOUND"], visited, total);
            countPortrait.text = countLandscape.text = text;
            SetHideObjectsActive(true);
        }
    }

    void SetHideObjectsActive(bool active)
    {
        foreach(var obj in objectsToHide)
        {
            obj.SetActive(active);
        }
    }

    void AddHotspot(HotspotData hotspotData, int index)
    {
        // Each row is a fresh instance of the prefab loaded from Resources; SetParent keeps the
        // world transform by default, which can alter the local scale, so it is reset to one.
        var item = Instantiate(Resources.Load("Synopsis/DiscoveredHotspotItem")) as GameObject;
        var discoveredHotspotItem = item.GetComponent<DiscoveredHotspotItem>();

        item.transform.SetParent(hotspotContainer.transform);
        item.transform.localScale = Vector3.one;

        discoveredHotspotItem.InitWithType(hotspotData);

        var accessibleLabel = discoveredHotspotItem.label.GetComponent<AccessibleLabel>();
        // Rows take consecutive traversal orders from 32 upward under traversalParent, e.g. the
        // third row (index 2) gets 34.
        accessibleLabel.m_ManualPositionOrder = 32 + index;
        accessibleLabel.m_ManualPositionParent = traversalParent;
    }

    void Reset()
    {
        // Destroy takes effect at the end of the frame, so the old rows still sit in the container
        // until then.
        foreach (Transform t in hotspotContainer.transform)
        {
            Destroy(t.gameObject);
        }

        // The header and count go with the rows, so a globe keeps none of the last artefact's.
        labelHeader.SetActive(false);
        countPortrait.text = countLandscape.text = string.Empty;
    }
}
