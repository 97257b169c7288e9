/*
 * Places one marker per artefact of the carousel's selected item on a sphere, turns the globe so a
 * chosen marker faces the camera, and turns taps on markers into selections or artefact loads.
 * Carousel events build the marker list through AddMarkers and the ChangeMarkers coroutine, and
 * selection events from ArtefactInfo come back through HandleOnSelected to SetSelected and
 * FocusOnLocation. Each frame, Update rescales the markers for camera distance, hides circles on
 * the far side, detects taps, and updates the focused pin. The locations list, the _selected index
 * into it and the _focused marker are shared by all these paths. Reposition states hide the
 * markers and a return to Navigation shows them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Globe : MonoBehaviour {
    /// <summary>
    /// Compared in viewport units, where the screen spans 0 to 1, so a press and release closer
    /// than 1% of the screen count as a tap rather than a drag.
    /// </summary>
    private const float MOUSE_TAP_DISTANCE = 0.01f;

    [SerializeField]
    private float _radius = 0.4090798f;

    [SerializeField]
    private MarkerLines _lineRenderer;

    [SerializeField]
    private bool _scaleMarkersToCameraDistance = true;

    /// <summary>
    /// Camera distance at which markers keep their start scale; at 4 units with the default of 2,
    /// distanceScale is 2 and markers are drawn twice as large.
    /// </summary>
    [SerializeField]
    private float _defaultCameraDistance = 2.0f;
    /// <summary>
    /// Duration passed to the line renderer when state changes hide or show the globe.
    /// </summary>
    private float fadeSpeed = 0.1f;
    EpisodesCarousel episodesCarousel;
    List<GlobeLocation> locations;
    /// <summary>
    /// Stays true until the first carousel InitAnimation or Selected event, and ChangeMarkers uses
    /// it to decide whether old markers must be torn down first.
    /// </summary>
    bool _firstLoad;
    ArtefactManipulator _manipulator;
    /// <summary>
    /// Values from the last rescale; Update rescales only when one of them changes.
    /// _lastDistanceScale starts at zero, so the first frame with distance scaling on rescales.
    /// </summary>
    Vector3 _lastScale;
    float _lastDistanceScale;
    /// <summary>
    /// Marker the globe was last turned toward; taps are ignored while it is null, and a tap on it
    /// loads its artefact.
    /// </summary>
    GlobeLocation _focused;

    Vector3 _mouseStart;
    Vector3 _mouseLast;
    bool _mouseDown;

    /// <summary>
    /// Index into locations; it also picks the next or previous sound when a tap selects another
    /// marker.
    /// </summary>
    int _selected;
    /// <summary>
    /// Reused raycast buffer; RaycastNonAlloc fills at most 60 hits, and any more are dropped.
    /// </summary>
    RaycastHit[] _rayCasts;
    /// <summary>
    /// Set on entering a reposition state so the next Navigation state shows the markers again,
    /// even when the state just before Navigation was not a reposition one.
    /// </summary>
    private bool isRepositioning;

    public delegate void GlobeLocationSelected(int id);
    /// <summary>
    /// Raised with the index of a tapped marker that is not the focused one.
    /// </summary>
    public static event GlobeLocationSelected OnGlobeLocationSelected;

    void Awake() {
        locations = new List<GlobeLocation>();
        _firstLoad = true;
        _manipulator = GetComponent<ArtefactManipulator>();
        _lastScale = transform.localScale;
        _rayCasts = new RaycastHit[60];
        // These are static events, so the matching removals in OnDestroy are needed or the events
        // keep calling a destroyed globe.
        EpisodesCarousel.OnStateChanged += OnEpisodeCarouselStateChanged;
        ArtefactInfo.OnArtefactIdSelect += HandleOnSelected;
        StateMachine.OnStateChange += OnStateChange;

    }

    void OnDestroy() {
        EpisodesCarousel.OnStateChanged -= OnEpisodeCarouselStateChanged;
        ArtefactInfo.OnArtefactIdSelect -= HandleOnSelected;
        StateMachine.OnStateChange -= OnStateChange;


    }

    void OnStateChange() {
        switch (StateMachine.Instance.currentState) {
            case StateMachine.State.Navigation:
                // Markers are shown again only when coming back from a reposition state; other
                // routes into Navigation leave them as they are.
                if (StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactReposition) ||
                    StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactRepositionNoAR) ||
                    StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactRepositionVertical) ||
                    isRepositioning) {
                    isRepositioning = false;
                    Show(fadeSpeed);
                }
                break;
            case StateMachine.State.ArtefactReposition:
            case StateMachine.State.ArtefactRepositionNoAR:
            case StateMachine.State.ArtefactRepositionVertical:
                Hide(fadeSpeed);
                isRepositioning = true;
                break;

        }
    }

    /// <summary>
    /// Caches the carousel because AddMarkers and ChangeMarkers read from it later.
    /// </summary>
    void OnEpisodeCarouselStateChanged(EpisodesCarousel carousel) {
        episodesCarousel = carousel;

        switch (carousel.GetCurrentState()) {
            case Carousel.State.Scrolling:
                break;
            case Carousel.State.InitAnimation:
                AddMarkers();
                // The selected item needs at least one artefact here, since index 0 is read
                // without a count check.
                FocusOnLocation(locations[0], true);
                _firstLoad = false;
                break;
            case Carousel.State.Selected:
                // Stopping by name only stops coroutines that were started by name, which is why
                // both calls use the string form; a running rebuild is cut off before a new one
                // starts.
                StopCoroutine("ChangeMarkers");
                StartCoroutine("ChangeMarkers");
                _firstLoad = false;
                break;
        }
    }

    void Show(float time) {
        _lineRenderer.Show(time);
        foreach (var location in locations) {
            location.Show();
        }
    }

    public void Hide(float time) {
        _lineRenderer.Hide(time);
        foreach (var location in locations) {
            location.Hide();
        }
    }

    /// <summary>
    /// Runs marker scaling, circle occlusion and tap handling in that order, then updates the
    /// focused pin.
    /// </summary>
    protected void Update() {
        Camera camera = ApplicationController.instance.cameraMain;

        // Scale markers
        Vector3 newScale = transform.localScale;
        float distance = Vector3.Distance(camera.transform.position, transform.position);
        float distanceScale = distance / _defaultCameraDistance;

        int i = 0;
        int n = locations.Count;

        // A change of the globe's own scale triggers a rescale even when distance scaling is
        // turned off.
        if (newScale != _lastScale ||
            (_scaleMarkersToCameraDistance && Mathf.Abs(distanceScale - _lastDistanceScale) > Mathf.Epsilon)
        ) {
            // The inverse-transformed unit vector has length 1 over the globe's scale, which
            // cancels the parent scale: with globe scale 2 and distanceScale 2 the local factor is
            // 0.5 × 2 = 1, so the world size is startScale × 2 and depends on distance alone.
            Vector3 inverseScale = transform.InverseTransformVector(Vector3.right);
            float invertedDistanceScale = inverseScale.magnitude * distanceScale;

            for (i = 0; i < n; ++i) {
                GlobeLocation artefact = locations[i];
                artefact.transform.localScale = artefact.startScale * invertedDistanceScale;
            }

            _lineRenderer.SetWidthScale(distanceScale);

            _lastScale = newScale;
            _lastDistanceScale = distanceScale;
        }

        // Occlude marker circles
        Vector3 cameraForward = camera.transform.forward;
        for (i = 0; i < n; ++i) {
            GlobeLocation glob = locations[i];
            // A marker's up axis is its outward surface normal, so a negative dot with the
            // camera's forward means it faces the camera and its circle is shown.
            float dot = Vector3.Dot(cameraForward, glob.transform.up);
            glob.circle.gameObject.SetActive(dot < 0);
        }

        // Collection
        if (Input.GetMouseButton(0)) {
            // Only the first frame of a press records the start point; later frames just move the
            // end point.
            if (!_mouseDown) {
                _mouseDown = true;
                _mouseStart = Input.mousePosition;
            }

            _mouseLast = Input.mousePosition;
        } else {
            if (_mouseDown) {
                _mouseDown = false;

                // _mouseDown is already cleared, so a release over UI is dropped and not retried.
                if (ScreenUtils.IsPointerOverUIObject()) {
                    return;
                }

                Vector3 start = camera.ScreenToViewportPoint(_mouseStart);
                Vector3 last = camera.ScreenToViewportPoint(_mouseLast);

                if (_focused != null && Vector3.Distance(start, last) < MOUSE_TAP_DISTANCE) {
                    Ray r = camera.ScreenPointToRay(_mouseLast);
                    GlobeLocation selectedLocation = null;

                    float closest = float.MaxValue;

                    // Only colliders on the GlobeLocation layer are hit.
                    int mask = LayerMask.GetMask("GlobeLocation");

                    int hits = Physics.RaycastNonAlloc(r, _rayCasts, float.MaxValue, mask);
                    for (i = 0; i < hits; ++i) {
                        var raycast = _rayCasts[i];
                        // Searched in parents because the hit collider can sit on a child of the
                        // marker.
                        var raycastLocation = raycast.collider.GetComponentInParent<GlobeLocation>();
                        // A hit on the focused marker wins over any closer hit and loads its
                        // artefact at once; otherwise the nearest hit is kept.
                        if (raycastLocation == _focused) {
                            AudioManager.instance.PlaySFX("globeArtefactSelected");
                            var artefactLoader = FindObjectOfType<ArtefactLoader>();
                            artefactLoader.LoadNewArtefact(_focused.artefactData.id, _focused.artefactData);
                            return;
                        }

                        if (raycast.distance < closest) {
                            closest = raycast.distance;
                            selectedLocation = raycastLocation;
                        }
                    }

                    if (selectedLocation != null && OnGlobeLocationSelected != null) {
                        // _selected is not changed here; the index goes out through the event, and
                        // the sound compares it with the current selection.
                        int id = locations.IndexOf(selectedLocation);
                        if (id >= _selected) {
                            AudioManager.instance.PlaySFX("globePinNext");
                        } else {
                            AudioManager.instance.PlaySFX("globePinPrev");
                        }
                        OnGlobeLocationSelected(id);
                    }
                }
            }
        }

        if (_focused != null) {
            // Only the focused marker's pin is turned and scaled each frame.
            _focused.UpdatePin(camera.transform.forward, transform.position);
        }
    }

    /// <summary>
    /// Appends one location per artefact of the selected carousel item without clearing the list
    /// first.
    /// </summary>
    private void AddMarkers(bool findSelected = true) {
        var selectedData = episodesCarousel.GetSelectedItem();

        if (findSelected) {
            _selected = episodesCarousel.GetLoadedArtefactId();
        } else {
            _selected = 0;
        }


        foreach (var artefact in selectedData.artefacts) {
            AddLocation(artefact);
        }
    }

    /// <summary>
    /// On first load it builds markers and snaps to the selection, then waits 0.7 s; later it
    /// shrinks and destroys the old markers, waits 0.3 s so their 0.2 s shrink ends, and builds new
    /// ones with an animated turn.
    /// </summary>
    private IEnumerator ChangeMarkers() {
        if (_firstLoad) {
            AddMarkers();
            // Reads locations[_selected] without the count check used in the later branch.
            FocusOnLocation(locations[_selected], true);
            yield return new WaitForSeconds(0.7f);
        } else {
            foreach (var location in locations) {
                location.Hide();
                Destroy(location.gameObject, 0.2f);
            }

            // Cleared so Update neither taps nor updates the pin of a marker that is being
            // destroyed.
            _focused = null;
            _lineRenderer.Hide(0.15f);
            // The list is emptied at once, although the old objects stay in the scene for another
            // 0.2 s.
            locations.Clear();

            yield return new WaitForSeconds(0.3f);

            AddMarkers();

            if (locations.Count > 0) {
                FocusOnLocation(locations[_selected], false);
            }
        }

        // Show grows each marker from zero scale.
        foreach (var location in locations) {
            location.Show();
        }

        // Connecting lines are drawn only when the carousel is not on its all-theme item.
        if (!episodesCarousel.IsAllTheme()) {
            _lineRenderer.DrawLines(locations, _radius);
            _lineRenderer.Show();
        }
        // Sets up pins only after the markers exist, so the bounds check in SetSelected passes.
        SetSelected(_selected);
    }

    private void AddLocation(ArtefactData artefact) {
        GameObject go = Instantiate(Resources.Load("Globe/GlobeLocation")) as GameObject;
        GlobeLocation location = go.GetComponent<GlobeLocation>();

        // Parenting must come before InitWithData, which sets local position and rotation relative
        // to the globe.
        go.transform.SetParent(transform);

        location.InitWithData(artefact, _radius);

        locations.Add(location);
    }

    /// <summary>
    /// Carousel-driven selections turn the globe without the rotate sound.
    /// </summary>
    void HandleOnSelected(int id, bool fromCarousel) {
        if (locations == null || id < 0 || id >= locations.Count) {
            return;
        }

        SetSelected(id);
        FocusOnLocation(locations[id], false, !fromCarousel);
    }

    /// <summary>
    /// Ignores indices outside the list, so a stale or negative id leaves the selection unchanged.
    /// </summary>
    void SetSelected(int id) {
        if (locations == null || id < 0 || id >= locations.Count) {
            return;
        }

        _selected = id;

        SetSelected(locations[id]);
    }

    /// <summary>
    /// Every other pin shrinks away, then this pin grows after a 0.2 s delay; ShowPin does nothing
    /// if the pin is already showing.
    /// </summary>
    void SetSelected(GlobeLocation loc) {
        foreach (var location in locations) {
            if (location != loc) {
                location.HidePin(false);
            }
        }

        loc.ShowPin(0.2f);
    }

    /// <summary>
    /// The globe is briefly set to identity so the marker's direction from the centre is read in
    /// the globe's unrotated frame. The inverse LookRotation maps that direction onto forward, and
    /// LookRotation toward the camera maps forward onto the camera direction, so the product turns
    /// the marker toward the camera with up kept vertical.
    /// </summary>
    void FocusOnLocation(GlobeLocation globeLocation, bool force, bool playAudio = true) {
        Quaternion orig = transform.rotation;

        transform.rotation = Quaternion.identity;

        Vector3 center = transform.position;

        Vector3 locationWorldDirection = globeLocation.transform.position - center;
        Vector3 cameraWorldDirection = ApplicationController.instance.cameraMain.transform.position - center;

        Quaternion worldToGlobe = Quaternion.Inverse(Quaternion.LookRotation(locationWorldDirection, Vector3.up));

        Quaternion target = Quaternion.LookRotation(cameraWorldDirection, Vector3.up) * worldToGlobe;

        _focused = globeLocation;

        // Cancels an earlier focus turn so two rotation tweens never run together.
        transform.DOKill();

        if (force) {
            transform.rotation = target;
        } else {
            transform.rotation = orig;
            // The manipulator stays off while the turn runs so user drags don't fight the tween;
            // OnFocusComplete turns it back on.
            _manipulator.enabled = false;

            Vector3 euler = target.eulerAngles;

            transform.DORotate(euler, 0.6f).SetEase(Ease.InOutQuad).OnComplete(OnFocusComplete);
            if (playAudio) {
                AudioManager.instance.PlaySFX(GetComponent<Artefact>().audioRotate);
            }
        }
    }

    void OnFocusComplete() {
        _manipulator.enabled = true;
    }
}
