/*
 * Runs a step-by-step tutorial as a lazily created singleton that tracks one State at a time and
 * reports changes through static events. Init builds a table holding tip text, a trigger flag and
 * a delay for each state, with fewer states when AR is off. A state moves on in one of two ways.
 * When its item has no trigger flag, a timer advances it to the next value in enum order;
 * otherwise the observer handlers advance it on app state, manipulation, torch and hotspot events.
 * Every successful ChangeState restarts the timer and raises OnStateChange, and once Settings
 * marks the tutorial done the observers ignore all events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial: MonoBehaviour
{
    #region DELEGATES
    public delegate void StateChange();
    /// <summary>
    /// Raised after every successful ChangeState; listeners read currentState or GetTip to see the
    /// new step. ResetTutorial does not raise it.
    /// </summary>
    public static event StateChange OnStateChange;

    public delegate void TutorialStarted();
    public static event TutorialStarted OnTutorialStarted;

    public delegate void TutorialFinished();
    public static event TutorialFinished OnTutorialFinished;

    public delegate void TutorialReset();
    public static event TutorialReset OnTutorialReset;
    #endregion

    #region ENUMS
    /// <summary>
    /// Declaration order matters: ChangeToNextState advances by numeric value, so inserting or
    /// reordering members changes the timed sequence and the count in statesTotal.
    /// </summary>
    public enum State
    {
        Intro,
        FindSurfaceIntro,
        FindSurfaceStart,
        FindSurfaceFinish,
        PlaceArtefactStart,
        PlaceArtefactFinish,
        RepositionArtefactStart,
        RepositionArtefactFinish,
        RoateScaleArtefact,
        ToolkitIntro,
        ToolkitCamera,
        ToolkitSpotlightStart,
        ToolkitSpotlightIntro,
        ToolkitSpotlightXRay,
        ToolkitSpotlightAudio,
        ToolkitSpotlightMoreHotspot,
        ToolkitSpotlightFinish,
        ToolkitInfo,
        ToolkitSettings,
        Globe
    };
    #endregion

    /// <summary>
    /// Starts as Intro, the enum's zero value, so a fresh instance is already at the first step.
    /// </summary>
    public State currentState{ get; private set; }

    /// <summary>
    /// States absent from this table behave as untriggered with zero delay, so the timer passes
    /// straight through them.
    /// </summary>
    private Dictionary<State, TutorialDataItem> stateItems;
    private int statesTotal;

    /// <summary>
    /// Both must be set while in RoateScaleArtefact before it moves on; only ResetTutorial clears
    /// them.
    /// </summary>
    private bool hasRotated = false;
    private bool hasScaled = false;

    private static Tutorial instance;
    /// <summary>
    /// Creates a GameObject holding the component on first access, runs Init once and keeps the
    /// object across scene loads.
    /// </summary>
    public static Tutorial Instance
    {
        get {
            if(!instance)
            {
                GameObject container = new GameObject("Tutorial");
                instance = container.AddComponent<Tutorial>();
                instance.Init();
                DontDestroyOnLoad(instance);
            }
            return instance;
        }
    }

    void Init()
    {
        // OnDestroy removes these same five subscriptions, so a destroyed instance stops receiving
        // callbacks.
        StateMachine.OnStateChange += OnMainStateChange;
        ArtefactManipulator.OnArtefactScaling += OnArtefactScaling;
        ArtefactManipulator.OnArtefactRotating += OnArtefactRotating;
        Torch.OnTorchOn += OnTorchOn;
        Hotspot.OnHotspotTriggered += OnHotspotTriggered;
        stateItems = new Dictionary<State, TutorialDataItem>();

        // states are different for artefacts with the option of AR (i.e. can be placed on a surface)
        if (Settings.Instance.IsAREnabled())
        {
            // Items built with false and a delay advance by timer: Intro waits 5 s, then
            // FindSurfaceIntro waits 10.5 s, then FindSurfaceStart waits for a surface event.
            // Items that use the constructor defaults wait for an event.
            stateItems.Add(Tutorial.State.Intro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_LETS_START"], false, 5f));
            stateItems.Add(Tutorial.State.FindSurfaceIntro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_FIND_SURFACE"], false, 10.5f));
            stateItems.Add(Tutorial.State.FindSurfaceStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_HINT_SURFACE"]));
            stateItems.Add(Tutorial.State.FindSurfaceFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_TAP_HOLD"]));
            stateItems.Add(Tutorial.State.PlaceArtefactStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_DRAG_POSITION"]));
            stateItems.Add(Tutorial.State.PlaceArtefactFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_TARGET_FILL"]));
            stateItems.Add(Tutorial.State.RepositionArtefactStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_PLACEMENT_COMPLETE"]));
            stateItems.Add(Tutorial.State.RepositionArtefactFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_RELEASE"]));
            stateItems.Add(Tutorial.State.RoateScaleArtefact, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_PINCH_SCALE"]));
            stateItems.Add(Tutorial.State.ToolkitIntro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_TOOLKIT"], false, 5f));
            stateItems.Add(Tutorial.State.ToolkitCamera, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_CAMERA_TOOL"]));
            stateItems.Add(Tutorial.State.ToolkitSpotlightIntro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SPOTLIGHT"]));
            stateItems.Add(Tutorial.State.ToolkitSpotlightStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SPOTLIGHT2"]));
            // These items are empty, untriggered and have zero delay, so their states show no tip
            // and the timer moves on after a zero-length wait.
            stateItems.Add(Tutorial.State.ToolkitSpotlightXRay, new TutorialDataItem("", false));
            stateItems.Add(Tutorial.State.ToolkitSpotlightAudio, new TutorialDataItem("", false));
            stateItems.Add(Tutorial.State.ToolkitSpotlightMoreHotspot, new TutorialDataItem("", false));
            // Waits 8 s, then the timer advances to ToolkitInfo.
            stateItems.Add(Tutorial.State.ToolkitSpotlightFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_HOTSPOT_COMPLETE"], false, 8f));
            stateItems.Add(Tutorial.State.ToolkitInfo, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_BOOK"]));
            stateItems.Add(Tutorial.State.ToolkitSettings, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SETTINGS"]));
            stateItems.Add(Tutorial.State.Globe, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_GLOBE"]));
        }
        else
        {
            // Without AR the surface and placement states have no items. From Intro the timer
            // therefore walks FindSurfaceIntro through PlaceArtefactFinish one zero-length wait at
            // a time, raising OnStateChange for each, and stops at RepositionArtefactStart.
            stateItems.Add(Tutorial.State.Intro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_LETS_START"], false, 5f));
            stateItems.Add(Tutorial.State.RepositionArtefactStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_PLACEMENT_COMPLETE_NOAR"]));
            stateItems.Add(Tutorial.State.RepositionArtefactFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_RELEASE"]));
            stateItems.Add(Tutorial.State.RoateScaleArtefact, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_PINCH_SCALE"]));
            stateItems.Add(Tutorial.State.ToolkitIntro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_TOOLKIT"], false, 5f));
            stateItems.Add(Tutorial.State.ToolkitCamera, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_CAMERA_TOOL"]));
            stateItems.Add(Tutorial.State.ToolkitSpotlightIntro, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SPOTLIGHT"]));
            stateItems.Add(Tutorial.State.ToolkitSpotlightStart, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SPOTLIGHT2"]));
            stateItems.Add(Tutorial.State.ToolkitSpotlightXRay, new TutorialDataItem("", false));
            stateItems.Add(Tutorial.State.ToolkitSpotlightAudio, new TutorialDataItem("", false));
            stateItems.Add(Tutorial.State.ToolkitSpotlightMoreHotspot, new TutorialDataItem("", false));
            stateItems.Add(Tutorial.State.ToolkitSpotlightFinish, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_HOTSPOT_COMPLETE"], false, 8f));
            stateItems.Add(Tutorial.State.ToolkitInfo, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_BOOK"]));
            stateItems.Add(Tutorial.State.ToolkitSettings, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_SETTINGS"]));
            // Globe is the last state and has no next state. The non-AR Globe item has its trigger
            // flag on, so no timer moves it on.
            stateItems.Add(Tutorial.State.Globe, new TutorialDataItem(GlobalStrings.AppCopy["MESSAGE_TUTORIAL_GLOBE"], true, 0f));
        }
        

        // Twenty names, so the last index is 19 (Globe); ChangeToNextState uses this as its upper
        // bound.
        statesTotal = System.Enum.GetNames(typeof(State)).Length;
    }

    void OnDestroy()
    {
        StateMachine.OnStateChange -= OnMainStateChange;
        ArtefactManipulator.OnArtefactScaling -= OnArtefactScaling;
        ArtefactManipulator.OnArtefactRotating -= OnArtefactRotating;
        Torch.OnTorchOn -= OnTorchOn;
        Hotspot.OnHotspotTriggered -= OnHotspotTriggered;
    }

    #region PUBLIC
    public void StartTutorial()
    {
        // Intro is the default state, and ChangeState refuses a change to the current state, so
        // the Intro timer is started directly here. On this path no OnStateChange is raised.
        if(IsCurrentState(Tutorial.State.Intro))
        {
            StartCoroutine(AutoTriggerNext());
        }
        else
        {
            ChangeState(Tutorial.State.Intro);
        }
        
        DispatchOnTutorialStarted();
    }

    public void StopTutorial()
    {
        // Stops any pending timer but leaves currentState as it is; the done flag makes every
        // observer below return early.
        StopAllCoroutines();
        Settings.Instance.SetTutorialDone(true);
        DispatchOnTutorialFinished();
    }

    public void ResetTutorial()
    {
        hasScaled = false;
        hasRotated = false;
        StopAllCoroutines();
        // Assigned directly, so no timer starts and OnStateChange is not raised; a later
        // StartTutorial begins the Intro timer.
        this.currentState = Tutorial.State.Intro;
        Settings.Instance.SetTutorialDone(false);
        DispatchOnTutorialReset();
    }

    IEnumerator AutoTriggerNext()
    {
        // Triggered states wait for an observer instead. Otherwise the current item's delay is
        // read once, before the wait.
        if(GetHasTrigger()) { yield break; }
        yield return new WaitForSeconds(GetDuration());
        // If the state changed during the wait, ChangeState's StopAllCoroutines has already ended
        // this coroutine.
        ChangeToNextState();
    }

    public bool IsCurrentState(State state)
    {
        if(this.currentState == state)
        {
            return true;
        }
        return false;
    }

    public bool ChangeToNextState()
    {
        // Example: at Globe (19) the test 19 < 19 fails and false is returned with no change; at
        // ToolkitIntro (9) the state moves to ToolkitCamera (10).
        int newState = (int)this.currentState;
        if(newState < statesTotal - 1)
        {
            newState++;
            return ChangeState((State)newState);
        }
        else
        {
            return false;
        }
    }

    public bool ChangeState(State newState)
	{
		// Returning early here also keeps the running timer, since StopAllCoroutines is not
		// reached.
		if(this.currentState == newState)
		{
			Debug.LogWarning("New state is already current state. No state changes made");
			return false;
		}
        // Cancels the previous state's timer, so only the new state's timer runs when listeners
        // hear of the change.
        StopAllCoroutines();
        currentState = newState;

		StartCoroutine(AutoTriggerNext());

        DispatchOnStateChange();
		return true;
	}

    void DispatchOnStateChange()
    {

        // Static events are null with no subscribers, so each dispatcher checks before invoking.
        if(OnStateChange != null)
        {
            OnStateChange();
        }
    }

    public string GetTip()
    {
        // Each getter falls back when the state has no item: an empty tip, no trigger and zero
        // duration.
        TutorialDataItem item = GetItem(currentState);
        if(item != null)
        {
            return item.tip;
        }
        return string.Empty;
    }

    public bool GetHasTrigger()
    {
        TutorialDataItem item = GetItem(currentState);
        if(item != null)
        {
            return item.hasTrigger;
        }
        return false;
    }

    public float GetDuration()
    {
        TutorialDataItem item = GetItem(currentState);
        if(item != null)
        {
            return item.duration;
        }
        return 0;
    }

    private TutorialDataItem GetItem(State s)
    {
        TutorialDataItem item;
        // TryGetValue sets item to null on a miss, which the getters above rely on.
        stateItems.TryGetValue(s, out item);
        
        return item;
    }

    void DispatchOnTutorialStarted()
    {
        if (OnTutorialStarted != null) 
        { 
            OnTutorialStarted();
        }
    }

    void DispatchOnTutorialFinished() 
    {
        if (OnTutorialFinished != null) 
        {
            OnTutorialFinished();
        }
    }

    void DispatchOnTutorialReset() 
    {
        if (OnTutorialReset != null) 
        {
            OnTutorialReset();
        }
    }
    #endregion

    #region OBSERVERS
    void OnMainStateChange()
    {
        // Maps app state changes onto tutorial steps. Each branch also checks the current step, so
        // events out of sequence are ignored.
        if(Settings.Instance.IsTutorialDone()) { return; }

        switch(StateMachine.Instance.currentState)
        {
            case StateMachine.State.SurfaceDetected:

                // A surface found during any of the first three steps jumps straight to
                // FindSurfaceFinish, cutting short the Intro and FindSurfaceIntro timers.
                if (IsCurrentState(State.FindSurfaceStart) || IsCurrentState(State.FindSurfaceIntro) || IsCurrentState(State.Intro))
                {
                    ChangeState(State.FindSurfaceFinish);
                }
                break;

            case StateMachine.State.ArtefactPreview:
            case StateMachine.State.ArtefactPreviewReposition:

                if (IsCurrentState(State.FindSurfaceFinish))
                {
                    ChangeState(State.PlaceArtefactStart);
                }
                break;

            case StateMachine.State.ArtefactPlaced:

                // Reached from the placing steps, this moves to RepositionArtefactStart; reached
                // from RepositionArtefactFinish, it moves on to rotate and scale.
                if(IsCurrentState(State.PlaceArtefactStart) || IsCurrentState(State.PlaceArtefactFinish))
                {
                    ChangeState(State.RepositionArtefactStart);
                }
                else if(IsCurrentState(State.RepositionArtefactFinish))
                {
                    ChangeState(State.RoateScaleArtefact);
                }
                break;

            case StateMachine.State.ArtefactReposition:

                if(IsCurrentState(State.RepositionArtefactStart))
                {
                    ChangeState(State.RepositionArtefactFinish);
                }
                break;

            case StateMachine.State.ArtefactExploration:

                // The previous app state tells which toolkit screen was just closed, and each is
                // paired with the tutorial step that expects it. The last branch is the non-AR
                // route back from repositioning.
                if(StateMachine.Instance.IsPreviousState(StateMachine.State.Camera) && IsCurrentState(State.ToolkitCamera))
                {
                    ChangeState(State.ToolkitSpotlightIntro);
                }
                else if(StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactSynopsis) && IsCurrentState(State.ToolkitInfo))
                {
                    ChangeState(State.ToolkitSettings);
                }
                else if(StateMachine.Instance.IsPreviousState(StateMachine.State.Settings) && IsCurrentState(State.ToolkitSettings))
                {
                    ChangeState(State.Globe);
                }
                else if(StateMachine.Instance.IsPreviousState(StateMachine.State.ArtefactRepositionNoAR) && IsCurrentState(State.RepositionArtefactFinish))
                {
                    ChangeState(State.RoateScaleArtefact);
                }
                break;

            case StateMachine.State.ArtefactRepositionNoAR:

                // AR-only guard, since the AR route reaches RepositionArtefactFinish through
                // ArtefactReposition instead.
                if(!Settings.Instance.IsAREnabled() && IsCurrentState(State.RepositionArtefactStart))
                {
                    ChangeState(State.RepositionArtefactFinish);
                }
                break;
        }
    }

    void OnArtefactRotating()
    {
        if(Settings.Instance.IsTutorialDone()) { return; }

        // Rotation and scaling may happen in either order, and whichever comes second moves to
        // ToolkitIntro. Repeat events change nothing.
        if(IsCurrentState(State.RoateScaleArtefact))
        {
            if(!hasRotated)
            {
                hasRotated = true;
                if(hasScaled)
                {
                    ChangeState(State.ToolkitIntro);
                }
            }
        }
    }

    void OnArtefactScaling(float scale)
    {
        if(Settings.Instance.IsTutorialDone()) { return; }

        if(IsCurrentState(State.RoateScaleArtefact))
        {
            if(!hasScaled)
            {
                hasScaled = true;
                if(hasRotated)
                {
                    ChangeState(State.ToolkitIntro);
                }
            }
        }
    }

    void OnTorchOn()
    {
        if(Settings.Instance.IsTutorialDone()) { return; }

        if(IsCurrentState(State.ToolkitSpotlightIntro))
        {
            ChangeState(State.ToolkitSpotlightStart);
        }
    }

    void OnHotspotTriggered(HotspotType type)
    {
        if(Settings.Instance.IsTutorialDone()) { return; }

        // XRay and Audio go to their silent steps, which the timer then walks through to
        // ToolkitSpotlightFinish; any other type goes there directly.
        if(IsCurrentState(State.ToolkitSpotlightStart))
        {
             if(type == HotspotType.XRay)
            {
                ChangeState(State.ToolkitSpotlightXRay);
            }
            else if(type == HotspotType.Audio)
            {
                ChangeState(State.ToolkitSpotlightAudio);
            }
            else
            {
                ChangeState(State.ToolkitSpotlightFinish);
            }
        }
        else if(IsCurrentState(State.ToolkitSpotlightAudio))
        {
            if(type == HotspotType.XRay)
            {
                ChangeState(State.ToolkitSpotlightXRay);
            }
        }
        else if(IsCurrentState(State.ToolkitSpotlightFinish))
        {
            // Another hotspot during the 8 s finish step goes to ToolkitSpotlightMoreHotspot. Its
            // empty item sends the timer straight back to ToolkitSpotlightFinish, which restarts
            // the 8 s.
            ChangeState(State.ToolkitSpotlightMoreHotspot);
        }
    }
    #endregion

}
