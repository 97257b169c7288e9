using UnityEngine;

/// <summary>
/// General scene controller for all the random things it's easier to put in a component than a script
/// </summary>
public class ArtefactCreatorSceneController : MonoBehaviour
{
    [SerializeField] private ScaleUI _scaling;
    private Artefact _artefact;

    // Start.
    private System.Collections.IEnumerator Start()
    {
        // Two frames pass before the scene is searched, so objects that set themselves up during
        // those frames are found.
        yield return null;
        yield return null;

        // FindObjectOfType returns null when the scene holds no Artefact, and that null is passed
        // on as is.
        _artefact = FindObjectOfType<Artefact>();

        StateMachine.Instance.ChangeState(StateMachine.State.ArtefactExploration);

        _scaling.SetScaleValues(_artefact);

        var hotspots = FindObjectsOfType<Hotspot>();
        foreach (var hotspot in hotspots)
        {
            hotspot.ChangeState(Hotspot.State.Enabled);
        }
    }
}
