using UnityEngine;
using UnityEngine.UI;
using GoogleARCore;

/// <summary>
/// Looks for the floor at the screen centre while surfaces are being detected, marks the spot it
/// finds, and fills a target while the user holds to place the artefact.
/// </summary>
public class PlacementSpot : MonoBehaviour
{
    public delegate void PlacementReady();
    public static event PlacementReady OnPlacementReady;

    public GameObject spot;
    public Image target;
    /// <summary>
    /// Seconds of holding that fill the target.
    /// </summary>
    public float fillTime = 1f;

    bool isFilling;

    void Awake()
    {
        ArtefactLoader.OnArtefactPlacementStarted += OnArtefactPlacementStarted;
        ArtefactLoader.OnArtefactPlacementCancelled += Hide;
        StateMachine.OnStateChange += OnStateChange;
        Hide();
    }

    void OnDestroy()
    {
        ArtefactLoader.OnArtefactPlacementStarted -= OnArtefactPlacementStarted;
        ArtefactLoader.OnArtefactPlacementCancelled -= Hide;
        StateMachine.OnStateChange -= OnStateChange;
    }

    void OnStateChange()
    {
        StateMachine.State state = StateMachine.Instance.currentState;
        if (state != StateMachine.State.SurfaceDetected && state != StateMachine.State.ArtefactPreview)
        {
            Hide();
        }
    }

    void Update()
    {
        if (StateMachine.Instance.IsCurrentState(StateMachine.State.SurfaceDetection))
        {
            DetectSurface();
        }
        else if (isFilling && target.fillAmount < 1f)
        {
            target.fillAmount += Time.deltaTime / fillTime;
            if (target.fillAmount >= 1f && OnPlacementReady != null)
            {
                OnPlacementReady();
            }
        }
    }

    /// <summary>
    /// The first floor hit ends surface detection.
    /// </summary>
    void DetectSurface()
    {
        if (Session.Status != SessionStatus.Tracking) { return; }

        TrackableHit hit;
        TrackableHitFlags filter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds;
        if (Frame.Raycast(Screen.width / 2f, Screen.height / 2f, filter, out hit))
        {
            transform.position = hit.Pose.position;
            spot.SetActive(true);
            StateMachine.Instance.ChangeState(StateMachine.State.SurfaceDetected);
        }
    }

    /// <summary>
    /// Sent every frame while the user holds, so only the first one starts the fill.
    /// </summary>
    void OnArtefactPlacementStarted()
    {
        if (isFilling) { return; }
        isFilling = true;
        target.fillAmount = 0f;
        target.gameObject.SetActive(true);
    }

    void Hide()
    {
        isFilling = false;
        spot.SetActive(false);
        target.gameObject.SetActive(false);
    }
}
