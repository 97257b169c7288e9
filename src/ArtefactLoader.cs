/*
 * Loads one 3D artefact model under this object's transform and moves it, following the state of
 * the app's StateMachine. Start subscribes to navigation, tutorial, UI and state events, and
 * OnDestroy removes them. Init then either hands off to AR surface detection or starts the asset
 * loader and loads at a fixed position. Each frame, Update uses the current state to choose
 * between anchoring to a touched AR plane, dragging a preview, moving the model without AR, or
 * watching for a reposition tap. Loads run through SwitchArtefact and InstantiateArtefact, which
 * record the id in _loadedArtefact and finish in an AssetLoader callback; ShowLoadedArtefact then
 * enters preview or places the model directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using GoogleARCore;

public class ArtefactLoader : MonoBehaviour
{
    /// <summary>
    /// Static events, so subscribers need no reference to this component; each Dispatch method at
    /// the end of the class checks for listeners before raising one.
    /// </summary>
    public static event ArtefactLoaded OnArtefactLoaded;
    public static event RepositionPosition OnRepositionPosition;
    public static event RepositionTriggerStarted OnRepositionTriggerStarted;
    public static event RepositionTriggerFinished OnRepositionTriggerFinished;
    public static event ArtefactPlacementStarted OnArtefactPlacementStarted;
    public static event ArtefactPlacementCancelled OnArtefactPlacementCancelled;
    public delegate void ArtefactLoaded(Artefact artefact);
    public delegate void RepositionPosition(Vector3 poition);
    public delegate void RepositionTriggerStarted();
    public delegate void RepositionTriggerFinished();
    public delegate void ArtefactPlacementStarted();
    public delegate void ArtefactPlacementCancelled();

    /// <summary>
    /// Used only by AnchorToMousePosition's raycast; HasHitArtefact casts with no mask so it can
    /// hit the artefact's own colliders.
    /// </summary>
    public LayerMask collisionLayerMask;
    public ArtefactShadow artefactShadow;
    public ArtefactTransition transition;
    /// <summary>
    /// Length of the physics raycasts in AnchorToMousePosition and HasHitArtefact.
    /// </summary>
    public float maxRayDistance = 30.0f;
    /// <summary>
    /// Id to load next, set by LoadNewArtefact or ResetDefaultArtefact and compared with
    /// _loadedArtefact to decide whether a new load is needed.
    /// </summary>
    private string targetArtefact;
    private string defaultArtefact = "egyptian_coffin";

    /// <summary>
    /// When running in the editor, true makes Init and ReloadArtefact take the non-AR path even if
    /// AR is enabled in Settings.
    /// </summary>
    public bool isNonAREditorMode;

    /// <summary>
    /// Fixed parent position used without AR or without an anchor: 0.9 units below and 2 units in
    /// front of the world origin.
    /// </summary>
    private Vector3 positionNoAR = new Vector3(0.0f, -0.9f, 2.0f);
    /// <summary>
    /// Last floor point hit while anchoring. Vector3.zero is read as no anchor yet by OnAREnabled
    /// and ReloadArtefact.
    /// </summary>
    private Vector3 positionAnchored = Vector3.zero;

    private Artefact artefact;
    private ArtefactData artefactData;
    /// <summary>
    /// Id of the model that is loaded or loading. It is set before the async load starts and
    /// cleared on failure or reset, so null or empty means nothing is loaded.
    /// </summary>
    private string _loadedArtefact;

    /// <summary>
    /// True from the start of an AssetLoader load until its callback; while true,
    /// ShowLoadedArtefact returns early and Update's auto-load is held back.
    /// </summary>
    private bool isLoadingArtefact;
    /// <summary>
    /// Set when a tap in exploration or navigation misses the artefact; while set,
    /// DetectRepositionTrigger keeps anchoring until release.
    /// </summary>
    private bool canReposition;
    /// <summary>
    /// Set by PlacementSpot's event and consumed on release in PreviewArtefact.
    /// </summary>
    private bool isPlacementReady;
    private bool isAssetLoaderInit;

    /// <summary>
    /// Lerp factor per second. At 60 fps, Time.deltaTime * 30 is 0.5, so the parent covers half the
    /// remaining distance to the anchor each frame.
    /// </summary>
    private float dragTransitionSpeed = 30f;

    // Unity Events
    void Awake()
    {
        // Remove placeholder object so it doesn't appear in-scene
        RemoveAllArtefacts(true);
        // Subscribed in Awake, unlike the other handlers, which Start adds; OnDestroy removes all
        // of them together.
        Settings.OnAREnabled += OnAREnabled;
    }

    void OnDestroy()
    {
        // Every handler added in Awake or Start is removed here, because static events would
        // otherwise keep this destroyed component referenced and keep calling it.
        Settings.OnAREnabled -= OnAREnabled;
        Navigation.OnLoadArtefact -= LoadNewArtefact;
        ArtefactUI.OnRepositionArtefact -= RepositionStart;
        RepositionSpot.OnRepositionStart -= OnRepositionStart;
        PlacementSpot.OnPlacementReady -= OnPlacementReady;
        Tutorial.OnStateChange -= OnTutorialStateChange;
        Tutorial.OnTutorialFinished -= OnTutorialFinished;
        Tutorial.OnTutorialStarted -= OnTutorialStarted;
        Tutorial.OnTutorialReset -= OnTutorialReset;
        StateMachine.OnStateChange -= OnMainStateChange;
        ApplicationController.OnDetectionReset -= OnDetectionReset;
    }

    void Start()
    {
        // Gives the transition the material of the first Renderer found under artefactShadow.
        transition.SetShadowMaterial(artefactShadow.GetComponentInChildren<Renderer>().material);
        Navigation.OnLoadArtefact += LoadNewArtefact;
        ArtefactUI.OnRepositionArtefact += RepositionStart;
        RepositionSpot.OnRepositionStart += OnRepositionStart;
        PlacementSpot.OnPlacementReady += OnPlacementReady;
        Tutorial.OnStateChange += OnTutorialStateChange;
        Tutorial.OnTutorialFinished += OnTutorialFinished;
        Tutorial.OnTutorialStarted += OnTutorialStarted;
        Tutorial.OnTutorialReset += OnTutorialReset;
        StateMachine.OnStateChange += OnMainStateChange;
        ApplicationController.OnDetectionReset += OnDetectionReset;

        // Before the tutorial is done, Init waits for the tutorial to start or reach FindSurfaceIntro.
        if (Settings.Instance.IsTutorialDone())
        {
            Init();
        }
    }

    /// <summary>
    /// Clears the model and the loaded id, so the next SurfaceDetected frame in Update starts a
    /// fresh load of the default.
    /// </summary>
    void OnDetectionReset()
    {
        RemoveAllArtefacts(true);
    }

    void OnTutorialReset()
    {
        // Once the tutorial is done, a tutorial reset leaves the artefact alone.
        if (Settings.Instance.IsTutorialDone()) { return; }
        RemoveAllArtefacts(true);
    }

    void OnTutorialStarted() 
    {
        // artefact is only set by the load callback and cleared by a reset, so Init runs only when
        // no model has loaded since the last reset.
        if (artefact == null)
        {
            Init();
        }
    }

    /// <summary>
    /// Same guard as OnTutorialStarted.
    /// </summary>
    void OnTutorialFinished() 
    {
        if (artefact == null)
        {
            Init();
        }
    }

    void OnTutorialStateChange() 
    {
        if (Settings.Instance.IsTutorialDone()) { return; }
        Tutorial.State state = Tutorial.Instance.currentState;

        switch (state)
        {
            // Reaching FindSurfaceIntro runs Init even when a model exists, and Init clears it
            // first.
            case Tutorial.State.FindSurfaceIntro:
                Init();
                break;
        }
    }

    void Init() 
    {
        // Every Init starts from an empty transform with targetArtefact back at its default.
        RemoveAllArtefacts(true);
        if (Settings.Instance.IsAREnabled())
        {
            if (Application.isEditor && isNonAREditorMode)
            {
                InitAssetLoader();
            }
            else
            {
                // With AR on, only the state changes here; the model is loaded later by Update
                // once the state is SurfaceDetected.
                StateMachine.Instance.ChangeState(StateMachine.State.SurfaceDetection);
            }
        }
        else
        {
            InitAssetLoader();
        }
    }

    void InitAssetLoader()
    {
        // AssetLoader.Init is called only until it succeeds once; after that, calls go straight to
        // the non-AR start.
        if (isAssetLoaderInit)
        {
            StartNonARMode();
            return;
        }

        // On failure the flag stays false and nothing starts, so the next call tries Init again.
        AssetLoader.instance.Init(delegate (bool success)
        {
            if (success)
            {
                isAssetLoaderInit = true;
                StartNonARMode();
            }
        });
    }

    /// <summary>
    /// Turning AR on restores the last anchor if there is one, otherwise the fixed spot; turning AR
    /// off always uses the fixed spot.
    /// </summary>
    void OnAREnabled(bool enabled)
    {
        if (enabled)
        {
            if (positionAnchored != Vector3.zero)
            {
                transform.parent.position = positionAnchored;
            }
            else
            {
                transform.parent.position = positionNoAR;
            }
        }
        else
        {
            transform.parent.position = positionNoAR;
        }
    }

    void StartNonARMode()
    {
        // SurfaceDetected also enables Update's auto-load. Whichever of that and this coroutine
        // reaches InstantiateArtefact second finds the id already set and only asks to show the
        // model.
        StateMachine.Instance.ChangeState(StateMachine.State.SurfaceDetected);
        StartCoroutine(LoadNonARMode(0f));
    }

    void Update()
    {
        switch (StateMachine.Instance.currentState)
        {
            case StateMachine.State.SurfaceDetected:
                // First load after surface detection. isFirstLoad keeps the model hidden under AR
                // until the first anchor tap shows it.
                if (string.IsNullOrEmpty(_loadedArtefact) && !isLoadingArtefact)
                {
                    InstantiateArtefact(false, true);
                }
                DetectAnchor();
                break;
            case StateMachine.State.ArtefactPreviewReposition:
                // PreviewMode is called on every frame spent in these states.
                transition.PreviewMode();
                PreviewArtefact();
                break;
            case StateMachine.State.ArtefactPreview:
                PreviewArtefact();
                break;
            case StateMachine.State.ArtefactReposition:
                DetectAnchor();
                break;
            case StateMachine.State.ArtefactRepositionNoAR:
                transition.PreviewMode();
                RepositionNoAR();
                break;
            case StateMachine.State.ArtefactRepositionVertical:
                transition.PreviewMode();
                break;
            case StateMachine.State.ArtefactReload:
                DetectAnchor();
                break;
            case StateMachine.State.ArtefactPlaced:
                break;
            case StateMachine.State.ArtefactExploration:
            case StateMachine.State.Navigation:
                // Tap-to-reposition runs only with AR on and the accessibility manager off.
                if (Settings.Instance.IsAREnabled() && !UAP_AccessibilityManager.IsEnabled())
                {
                    DetectRepositionTrigger();
                }
                break;
        }
    }

    void OnMainStateChange()
    {
        switch (StateMachine.Instance.currentState)
        {
            case StateMachine.State.ArtefactPlaced:
                // Coming from the reposition preview, TransitionInFromReposition runs, which skips
                // TransitionUp and sets no preview-dependent fade.
                if (StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactPreviewReposition))
                {
                    StartCoroutine(TransitionInFromReposition());
                }
                else 
                {
                    StartCoroutine(TransitionIn());
                }
                break;
            case StateMachine.State.ArtefactExploration:
            case StateMachine.State.Navigation:
                // Only a return from a non-AR or vertical reposition replays a transition; other
                // entries into these states do nothing here.
                if (StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactRepositionNoAR) || 
                    StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactRepositionVertical))
                {
                    StartCoroutine(TransitionInFromReposition());
                }
                break;
        }
    }

    // Main Logic
    void DetectAnchor()
    {
        //anchor detection on touch position with ARCore
        AnchorToTouchPositionAndroid();
    }

    /// <summary>
    /// Physics-ray anchoring. In exploration or navigation a hit is only reported through
    /// OnRepositionPosition; in other states it becomes the new anchor, the parent eases toward it,
    /// and ShouldLoadArtefact decides what the tap means.
    /// </summary>
    void AnchorToMousePosition()
    {
        Ray ray = ApplicationController.instance.cameraMain.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        //layerMask - only collide with floor / ignore artefact collider
        if (Physics.Raycast(ray, out hit, maxRayDistance, collisionLayerMask))
        {
            switch(StateMachine.Instance.currentState)
            {
                case StateMachine.State.ArtefactExploration:
                case StateMachine.State.Navigation:
                    DispatchOnRepositionPosition(hit.point);
                    break;
                default:
                    positionAnchored = hit.point;
                    transform.parent.position = Vector3.Lerp(transform.parent.position, positionAnchored, Time.deltaTime * dragTransitionSpeed);
                    ShouldLoadArtefact();
                    break;
            }
        }
    }

    void AnchorToTouchPositionIOS()
    {
        // ARKit anchoring follows the same rules, but only for the first touch while it begins or
        // moves.
        if (Input.touchCount > 0 && transform.parent != null)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
            {
                //ARKit detection
                Vector3 point = ApplicationController.instance.cameraMain.ScreenToViewportPoint(touch.position);
                ARPoint p = new ARPoint
                {
                    x = point.x,
                    y = point.y,
                };

                // prioritize reults types
                ARHitTestResultType[] resultTypes =
                {
                    ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent,
                    ARHitTestResultType.ARHitTestResultTypeExistingPlane,
                    ARHitTestResultType.ARHitTestResultTypeHorizontalPlane,
                    ARHitTestResultType.ARHitTestResultTypeFeaturePoint
                };

                // Types are tried in this order and the first with any hit ends the search, so
                // planes within extent win over feature points.
                foreach (ARHitTestResultType resultType in resultTypes)
                {
                    if (HitTestWithResultType(p, resultType))
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the first result is used, because the loop returns true after its first pass; it
    /// handles that result like AnchorToMousePosition does.
    /// </summary>
    bool HitTestWithResultType(ARPoint point, ARHitTestResultType resultTypes)
    {
        List<ARHitTestResult> hitResults = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, resultTypes);
        if (hitResults.Count > 0)
        {
            foreach (var hitResult in hitResults)
            {
                switch(StateMachine.Instance.currentState)
                {
                    case StateMachine.State.ArtefactExploration:
                    case StateMachine.State.Navigation:
                        DispatchOnRepositionPosition(UnityARMatrixOps.GetPosition(hitResult.worldTransform));
                        break;
                    default:
                        positionAnchored = UnityARMatrixOps.GetPosition(hitResult.worldTransform);

                        transform.parent.position = Vector3.Lerp(transform.parent.position, positionAnchored, Time.deltaTime * dragTransitionSpeed);

                        ShouldLoadArtefact();
                        break;
                }

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// ARCore anchoring, which is the path DetectAnchor and PreviewArtefact take. It only acts
    /// while the session is tracking.
    /// </summary>
    void AnchorToTouchPositionAndroid()
    {
        // If the session is not tracking, let the screen sleep and return
        if (Session.Status != SessionStatus.Tracking)
        {
            // Sleep timeout of 15 seconds while not tracking; tracking keeps the screen awake.
            Screen.sleepTimeout = 15;
            return;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        if (Input.touchCount > 0 && transform.parent != null)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
            {
                TrackableHit hit;
                // Only hits inside a detected plane's polygon or bounds count.
                TrackableHitFlags raycastFilter = 
                    TrackableHitFlags.PlaneWithinPolygon |
                    TrackableHitFlags.PlaneWithinBounds;

                if (Frame.Raycast(touch.position.x, touch.position.y, raycastFilter, out hit))
                {
                    switch(StateMachine.Instance.currentState)
                    {
                        case StateMachine.State.ArtefactExploration:
                        case StateMachine.State.Navigation:
                            DispatchOnRepositionPosition(hit.Pose.position);
                            break;
                        default:
                            positionAnchored = hit.Pose.position;
                            // Eases rather than jumps. For example, a parent 1 unit from the hit
                            // at 60 fps ends the frame 0.5 units away, then 0.25, and so on.
                            transform.parent.position = Vector3.Lerp(transform.parent.position, positionAnchored, Time.deltaTime * dragTransitionSpeed);
                            ShouldLoadArtefact();
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after each anchor hit outside exploration and navigation; what the tap does depends on
    /// the state.
    /// </summary>
    void ShouldLoadArtefact()
    {
        switch (StateMachine.Instance.currentState)
        {
            case StateMachine.State.SurfaceDetected:
                // The hidden first-load model is already there, so it is only shown, with
                // changeState true; any other id starts a load that also ends in preview.
                if (_loadedArtefact == targetArtefact)
                {
                    ShowLoadedArtefact(true);
                }
                else
                {
                    LoadArtefact();
                }
                break;
            case StateMachine.State.ArtefactReposition:
                // A tap while repositioning moves to the preview-reposition state, which Update
                // then drives through PreviewArtefact.
                StateMachine.Instance.ChangeState(StateMachine.State.ArtefactPreviewReposition);
                artefact.FaceCamera();
                break;
            case StateMachine.State.ArtefactReload:
                // Reached when ReloadArtefact found AR on but no anchor: the load waits for this
                // first tap.
                LoadArtefact();
                break;
        }
    }
    void ReloadArtefact()
    {
        // The state is set first, so if no branch below loads, Update's anchoring in
        // ArtefactReload lets a tap start the load.
        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactReload);
        if (Application.isEditor && isNonAREditorMode)
        {
            StartCoroutine(LoadNonARMode(0.2f));
        }
        else if (!Settings.Instance.IsAREnabled())
        {
            StartCoroutine(LoadNonARMode(0.2f));
        }
        else if (positionAnchored != Vector3.zero)
        {
            transform.parent.position = positionAnchored;
            StartCoroutine(SwitchArtefact());
        }
    }

    /// <summary>
    /// Waits the delay, moves the parent to the fixed non-AR spot, then switches models.
    /// </summary>
    IEnumerator LoadNonARMode(float delay)
    {
        yield return new WaitForSeconds(delay);
        transform.parent.position = positionNoAR;
        StartCoroutine(SwitchArtefact());
    }

    void LoadArtefact()
    {
        // changeState true makes a tap-triggered load enter ArtefactPreview instead of placing the
        // model straight away.
        InstantiateArtefact(true);
    }

    IEnumerator SwitchArtefact()
    {
        // Keeps a reference to the current model, so the fade and the globe hide act on the old
        // one.
        Artefact a = artefact;
        if (a != null && a.transform != null)
        {
            // TransitionOut returns its duration. The next model is created only after the fade
            // ends, and InstantiateArtefact then destroys the faded one along with any other
            // children (or, asked for the same id, shows it again).
            float time = transition.TransitionOut();
            Globe globe = a.GetComponent<Globe>();
            if (globe != null)
            {
                globe.Hide(0.2f);
            }
            yield return new WaitForSeconds(time);
        }
        // Without changeState, ShowLoadedArtefact places the new model directly.
        InstantiateArtefact();
    }

    /// <summary>
    /// Loads targetArtefact under this transform through AssetLoader. changeState chooses preview
    /// (true) or direct placement (false) once the model is shown, and isFirstLoad keeps it hidden
    /// under AR.
    /// </summary>
    void InstantiateArtefact(bool changeState = false, bool isFirstLoad = false)
    {
        // Asking for the id that is already loaded shows that model again instead of re-instantiating
        // it (while it is still loading, ShowLoadedArtefact returns and the load shows it).
        if (_loadedArtefact == targetArtefact) { ShowLoadedArtefact(changeState); return; }
        if (!string.IsNullOrEmpty(_loadedArtefact))
        {
            // The previous id is unloaded from AssetLoader before the new one is requested.
            AssetLoader.instance.UnloadArtefact(_loadedArtefact);
        }
        isLoadingArtefact = true;
        // Set before the async call, so repeat calls during loading take the early return above.
        _loadedArtefact = targetArtefact;

        // Destroys children without reset, so targetArtefact and artefactData keep their values.
        RemoveAllArtefacts();

        AssetLoader.instance.LoadArtefact(targetArtefact, transform, (bool success, Artefact artefact) => {
            this.artefact = artefact;
            // A failed load leaves nothing loaded, so the id is cleared and can be asked for again.
            if (!success)
            {
                isLoadingArtefact = false;
                _loadedArtefact = null;
                return;
            }

            // Globes get no data lookup; for other models, data passed in with LoadNewArtefact is
            // kept, and only missing data is fetched by id.
            if (!artefact.isGlobe && artefactData == null)
            {
                artefactData = AssetLoader.instance.GetArtefactDataForID(targetArtefact);
            }
            artefact.SetArtefactData(artefactData);

            isLoadingArtefact = false;
            // On the first AR load the model stays inactive until a tap in SurfaceDetected calls
            // ShowLoadedArtefact and PositionArtefactInPreview activates it.
            if (isFirstLoad && ApplicationController.instance.IsARSupported && Settings.Instance.IsAREnabled())
            {
                artefact.gameObject.SetActive(false);
            } 
            else
            {
                ShowLoadedArtefact(changeState);
            }
        }
    );
    }

    /// <summary>
    /// Sets the height above floorY and turns the model to the camera. When scaling, it calls
    /// ScaleToCamera at the anchor and places it above the floor a second time. The shadow goes
    /// under the model last.
    /// </summary>
    void PositionArtefact(bool scale = false)
    {
        if (artefact != null)
        {
            artefact.PlaceAboveFloor(ApplicationController.instance.floorY);
            artefact.FaceCamera();
            if (scale)
            {
                // The second argument is true when AR is unsupported or switched off.
                artefact.ScaleToCamera(positionAnchored, !ApplicationController.instance.IsARSupported || !Settings.Instance.IsAREnabled());
                artefact.PlaceAboveFloor(ApplicationController.instance.floorY);
            }
            artefactShadow.PlaceUnderObject(ApplicationController.instance.floorY);
        }
    }

    void ShowLoadedArtefact(bool changeState)
    {
        if (isLoadingArtefact) { return; } //prevent possible no model instance bug while it's loading in 
        // Records the id and data in LoadHistory every time the model is shown, including re-shows
        // of the same id.
        LoadHistory.Instance.AddNewArtefactWithData(targetArtefact, artefactData);
        DispatchOnArtefactLoaded(artefact);
        transition.fade = 0f;
        transition.shadowFade = 0f;
        transition.Init();
        // True enters ArtefactPreview, where dragging positions the model. False activates it and
        // places it at once, with vibration and scaling.
        if (changeState)
        {
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactPreview);
            AudioManager.instance.PlaySFX("surfaceTap");
        }
        else
        {
            artefact.gameObject.SetActive(true);
            PlaceArtefact(true, true);
        }
    }

    void OnPlacementReady()
    {
        // Stays true until a release in PreviewArtefact consumes it or DetectRepositionTrigger
        // clears it.
        isPlacementReady = true;
    }

    /// <summary>
    /// While the button is held, each frame re-anchors to the touch, positions the model and raises
    /// placement-started. On release the model is placed if a PlacementSpot signalled readiness;
    /// otherwise placement-cancelled is raised and the state stays in preview.
    /// </summary>
    void PreviewArtefact()
    {
        if (Input.GetMouseButton(0))
        {
            // The tutorial's placement step moves on as soon as the user drags.
            if (!Settings.Instance.IsTutorialDone() && Tutorial.Instance.IsCurrentState(Tutorial.State.PlaceArtefactStart))
            {
                Tutorial.Instance.ChangeState(Tutorial.State.PlaceArtefactFinish);
            }
            AnchorToTouchPositionAndroid();
            PositionArtefactInPreview();
            DispatchOnArtefactPlacementStarted();
        }

        if (Input.GetMouseButtonUp(0))
        {
            PositionArtefactInPreview();
            if (isPlacementReady) 
            {
                isPlacementReady = false;
                PlaceArtefact();
            } else {
                DispatchOnArtefactPlacementCancelled();
            }
        }
    }

    void PositionArtefactInPreview()
    {
        if (artefact != null)
        {
            // First preview frame after a hidden load: activate the model, position it, start the
            // preview transition, then scale it to the camera at the anchor.
            if (!artefact.gameObject.activeSelf)
            {
                artefact.gameObject.SetActive(true);
                PositionArtefact();
                transition.TransitionInToPreview();
                artefact.ScaleToCamera(positionAnchored, !ApplicationController.instance.IsARSupported || !Settings.Instance.IsAREnabled());
            } 
            else
            {
                PositionArtefact();
            }
        }
    }

    void PlaceArtefact(bool vibrate = true, bool scale = false)
    {
        if (artefact != null)
        {
            //Vibrate
            if (vibrate) 
            {
                Handheld.Vibrate();
            }

            PositionArtefact(scale);
            // ArtefactPlaced triggers OnMainStateChange, which starts one of the transition-in
            // coroutines.
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactPlaced);
        }
    }

    IEnumerator TransitionIn()
    {
        // Starting fade and xray depend on preview mode; the shadow fade always starts at 0.
        if (transition.previewMode)
        {
            transition.fade = 1f;
            transition.xray = 1f;
        }
        else
        {
            transition.fade = 0f;
            transition.xray = 0f;
        }
        transition.shadowFade = 0f;
        transition.Show();
        // Waits until the end of the second frame after Show before starting TransitionIn and
        // TransitionUp.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        transition.TransitionIn();
        transition.TransitionUp();
    }

    IEnumerator TransitionInFromReposition()
    {
        transition.shadowFade = 0f;
        transition.xray = 1f;
        transition.fade = 1f;
        transition.Show();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        transition.TransitionIn();
    }

    /// <summary>
    /// Without AR the finger moves the model over the floor at the fixed spot's height, and the
    /// release puts it there.
    /// </summary>
    void RepositionNoAR()
    {
        if (Input.GetMouseButton(0))
        {
            Ray ray = ApplicationController.instance.cameraMain.ScreenPointToRay(Input.mousePosition);
            // Intersects the touch ray with the plane y = positionNoAR.y. For example, a camera at
            // y 0.6 with direction.y -0.5 gives (-0.9 - 0.6) / -0.5 = 3, so the point is 3 units
            // along the ray. A ray pointing upward gives a negative distance and leaves the
            // position unchanged.
            float distance = (positionNoAR.y - ray.origin.y) / ray.direction.y;
            if (distance > 0f)
            {
                transform.parent.position = ray.origin + ray.direction * distance;
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Release ends the non-AR reposition, and OnMainStateChange then plays the reposition
            // transition.
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactExploration);
        }
    }

    /// <summary>
    /// Picks the non-AR drag state or the AR tap-to-anchor state from the AR setting.
    /// </summary>
    void RepositionStart()
    {
        if (!Settings.Instance.IsAREnabled())
        {
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactRepositionNoAR);
            return;
        }

        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactReposition);
    }

    /// <summary>
    /// Handler for Navigation: stops the music, records the visit, stores the id and data, then
    /// reloads; InstantiateArtefact keeps the data for models that are not globes.
    /// </summary>
    public void LoadNewArtefact(string id, ArtefactData data)
    {
        //Fade out music
        MusicManager.instance.StopMusic();
        UserProgress.instance.VisitArtefact(id);

        targetArtefact = id;
        artefactData = data;
        ReloadArtefact();
    }

    void RemoveAllArtefacts(bool reset = false) 
    {
        // Unity defers Destroy to the end of the frame, so the children still exist for the rest
        // of this frame.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        // A reset also forgets the loaded id, model and data, and restores the default target.
        if (reset)
        {
            _loadedArtefact = null;
            artefact = null;
            artefactData = null;
            ResetDefaultArtefact();
        }
    }

    void ResetDefaultArtefact() 
    {
        targetArtefact = defaultArtefact;
        // Before the tutorial is done the default id is used; afterwards the target is "globe".
        if (Settings.Instance.IsTutorialDone())
        {
            targetArtefact = "globe";
        }
    }

    void DispatchOnArtefactLoaded (Artefact a) {
        if (OnArtefactLoaded != null)
        {
            OnArtefactLoaded(a);
        }
    }

    /// <summary>
    /// Runs each frame in exploration and navigation with AR. A one-finger tap that is not over UI
    /// and misses the artefact starts repositioning. While the finger is held, anchor hits are
    /// reported through OnRepositionPosition. Release or a second finger ends it.
    /// </summary>
    void DetectRepositionTrigger() {
        if (Input.touchCount > 1)
        {
            CancelRepositioning();
            return;
        }
        if (Input.GetMouseButtonDown(0) && !ScreenUtils.IsPointerOverUIObject() && Input.touchCount <= 1)
        {
            // Every new tap clears any pending placement readiness and the previous reposition.
            isPlacementReady = false;
            canReposition = false;

            //check whether we are touching an artefact
            if (!HasHitArtefact())
            {
                AudioManager.instance.PlaySFX("surfaceTap");

                canReposition = true;
                DispatchOnRepositionTriggerStarted();
            }
        }

        // HasHitArtefact is checked again every frame, so moving the finger over the model pauses
        // anchoring.
        if (canReposition && !HasHitArtefact())
        {
            DetectAnchor();
        }

        if (Input.GetMouseButtonUp(0))
        {
            CancelRepositioning();
        }
    }

    void CancelRepositioning() {
        canReposition = false;
        DispatchOnRepositionTriggerFinished();
    }

    /// <summary>
    /// A reposition started from a RepositionSpot enters the reposition state and tells listeners
    /// that the trigger is over.
    /// </summary>
    void OnRepositionStart() {
        RepositionStart();
        DispatchOnRepositionTriggerFinished();
    }

    /// <summary>
    /// Returns false when no button is held; the cast has no layer mask.
    /// </summary>
    bool HasHitArtefact() {
        if (Input.GetMouseButton(0))
        {
            Ray ray = ApplicationController.instance.cameraMain.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, maxRayDistance))
            {
                GameObject hitObject = hit.collider.gameObject;

                // A hit counts only when the collider that was hit belongs to an Artefact.
                Artefact hitArtefact = hitObject.GetComponentInParent<Artefact>();
                if (hitArtefact != null) 
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Raises OnRepositionPosition only when someone is subscribed.
    /// </summary>
    void DispatchOnRepositionPosition (Vector3 position) 
    {
        if (OnRepositionPosition != null)
        {
            OnRepositionPosition(position);
        }
    }

    void DispatchOnRepositionTriggerStarted () 
    {
        if (OnRepositionTriggerStarted != null)
        {
            OnRepositionTriggerStarted();
        }
    }

    void DispatchOnRepositionTriggerFinished () 
    {
        if (OnRepositionTriggerFinished != null)
        {
            OnRepositionTriggerFinished();
        }
    }

    void DispatchOnArtefactPlacementStarted() {
        if (OnArtefactPlacementStarted != null)
        {
            OnArtefactPlacementStarted();
        }
    }

    void DispatchOnArtefactPlacementCancelled() {
        if (OnArtefactPlacementCancelled != null)
        {
            OnArtefactPlacementCancelled();
        }
    }
}
