/*
 * Maps tutorial states to voice-over clips assigned in the inspector. GetAudioClip looks up the
 * clip for Tutorial.Instance's current state, which also creates the tutorial singleton if none
 * exists yet. GetAudioClipForState does the mapping for any given state.
 */
using UnityEngine;

public class TutorialAudio : MonoBehaviour
{
    /// <summary>
    /// Each field is named after a Tutorial.State member and holds the clip for that step; a field
    /// left empty yields null.
    /// </summary>
    public AudioClip Intro;
    public AudioClip FindSurfaceIntro;
    public AudioClip FindSurfaceStart;
    public AudioClip FindSurfaceFinish;
    public AudioClip PlaceArtefactStart;
    public AudioClip PlaceArtefactFinish;
    public AudioClip RepositionArtefactStart;
    /// <summary>
    /// Used in place of RepositionArtefactStart when AR is off, matching the separate non-AR tip
    /// for that state.
    /// </summary>
    public AudioClip RepositionArtefactStartNoAR;
    public AudioClip RepositionArtefactFinish;
    public AudioClip RoateScaleArtefact;

    public AudioClip ToolkitIntro;
    public AudioClip ToolkitCamera;
    public AudioClip ToolkitSpotlightIntro;
    public AudioClip ToolkitSpotlightStart;
    public AudioClip ToolkitSpotlightFinish;
    public AudioClip ToolkitInfo;
    public AudioClip ToolkitSettings;
    /// <summary>
    /// Private but serialized, so it is set in the inspector yet readable only through the state
    /// lookup.
    /// </summary>
    [SerializeField]
    private AudioClip Globe;

    /// <summary>
    /// Returns null when the current step has no clip; TutorialUI's TransitionAudio then plays
    /// nothing.
    /// </summary>
    public AudioClip GetAudioClip()
    {
        return GetAudioClipForState(Tutorial.Instance.currentState);
    }

    public AudioClip GetAudioClipForState(Tutorial.State state)
    {
        // Stays null for ToolkitSpotlightXRay, ToolkitSpotlightAudio and
        // ToolkitSpotlightMoreHotspot, which have no case, and for any unassigned field.
        AudioClip clip = null;
        switch(state)
        {
            case Tutorial.State.Intro:
                clip = Intro;
                break;
            case Tutorial.State.FindSurfaceIntro:
                clip = FindSurfaceIntro;
                break;
            case Tutorial.State.FindSurfaceStart:
                clip = FindSurfaceStart;
                break;
            case Tutorial.State.FindSurfaceFinish:
                clip = FindSurfaceFinish;
                break;
            case Tutorial.State.PlaceArtefactStart:
                clip = PlaceArtefactStart;
                break;
            case Tutorial.State.PlaceArtefactFinish:
                clip = PlaceArtefactFinish;
                break;
            case Tutorial.State.RepositionArtefactStart:
                // Chosen from Settings at each call, not cached, so the result follows the current
                // AR setting.
                if(Settings.Instance.IsAREnabled())
                {
                    clip = RepositionArtefactStart;
                }
                else
                {
                    clip = RepositionArtefactStartNoAR;
                }
                
                break;
            case Tutorial.State.RepositionArtefactFinish:
                clip = RepositionArtefactFinish;
                break;
            case Tutorial.State.RoateScaleArtefact:
                clip = RoateScaleArtefact;
                break;
            case Tutorial.State.ToolkitIntro:
                clip = ToolkitIntro;
                break;
            case Tutorial.State.ToolkitCamera:
                clip = ToolkitCamera;
                break;
            case Tutorial.State.ToolkitSpotlightIntro:
                clip = ToolkitSpotlightIntro;
                break;
            case Tutorial.State.ToolkitSpotlightStart:
                clip = ToolkitSpotlightStart;
                break;
            case Tutorial.State.ToolkitSpotlightFinish:
                clip = ToolkitSpotlightFinish;
                break;
            case Tutorial.State.ToolkitInfo:
                clip = ToolkitInfo;
                break;
            case Tutorial.State.ToolkitSettings:
                clip = ToolkitSettings;
                break;
            case Tutorial.State.Globe:
                clip = Globe;
                break;
        }
        return clip;
    }
}
