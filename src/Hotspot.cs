using UnityEngine;

/// <summary>
/// An interactive point on the artefact, matched to its HotspotData by id. The torch reveals it;
/// while enabled, a tap on its collider or its screen-reader button triggers it and records the
/// visit.
/// </summary>
public class Hotspot : MonoBehaviour
{
    public enum State { Disabled, Enabled }

    public delegate void HotspotTriggered(HotspotType type);
    public static event HotspotTriggered OnHotspotTriggered;

    /// <summary>
    /// The id of this hotspot's entry in the artefact's data.
    /// </summary>
    public string id;

    State state;
    Collider hotspotCollider;

    void Awake()
    {
        hotspotCollider = GetComponent<Collider>();
        Torch.OnTorchOn += OnTorchOn;
        Torch.OnTorchOff += OnTorchOff;
        AccessibleHotspotItem.OnHotspotTriggered += OnAccessibleHotspotTriggered;
        ChangeState(State.Disabled);
    }

    void OnDestroy()
    {
        Torch.OnTorchOn -= OnTorchOn;
        Torch.OnTorchOff -= OnTorchOff;
        AccessibleHotspotItem.OnHotspotTriggered -= OnAccessibleHotspotTriggered;
    }

    void OnTorchOn()
    {
        ChangeState(State.Enabled);
    }

    void OnTorchOff()
    {
        ChangeState(State.Disabled);
    }

    /// <summary>
    /// Its renderers show only while it is enabled.
    /// </summary>
    public void ChangeState(State newState)
    {
        state = newState;
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = state == State.Enabled;
        }
    }

    void Update()
    {
        if (state != State.Enabled || !StateMachine.Instance.IsCurrentState(StateMachine.State.ArtefactExploration))
        {
            return;
        }

        if (Input.GetMouseButtonDown(0) && !ScreenUtils.IsPointerOverUIObject())
        {
            RaycastHit hit;
            Ray ray = ApplicationController.instance.cameraMain.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, float.MaxValue) && hit.collider == hotspotCollider)
            {
                Trigger(GetData());
            }
        }
    }

    void OnAccessibleHotspotTriggered(HotspotData data)
    {
        if (state == State.Enabled && data.id == id)
        {
            Trigger(data);
        }
    }

    HotspotData GetData()
    {
        Artefact artefact = GetComponentInParent<Artefact>();
        if (artefact != null && artefact.artefactData != null)
        {
            foreach (HotspotData data in artefact.artefactData.hotspots)
            {
                if (data.id == id)
                {
                    return data;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only a hotspot that has an entry in the artefact's data is recorded and announced; a video
    /// hotspot then opens the video screen.
    /// </summary>
    void Trigger(HotspotData data)
    {
        if (data == null) { return; }
        UserProgress.instance.VisitHotspot(data.id);
        AnalyticsController.instance.TrackHotspot(data.type, data.id);
        if (OnHotspotTriggered != null)
        {
            OnHotspotTriggered(data.type);
        }
        if (data.type == HotspotType.Video)
        {
            StateMachine.Instance.ChangeState(StateMachine.State.Video);
        }
    }
}
