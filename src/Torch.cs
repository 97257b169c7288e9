using UnityEngine;

/// <summary>
/// The spotlight that reveals hotspots: the torch button switches it, and each newly loaded
/// artefact starts with it off.
/// </summary>
public class Torch : MonoBehaviour
{
    public delegate void TorchOn();
    public static event TorchOn OnTorchOn;

    public delegate void TorchOff();
    public static event TorchOff OnTorchOff;

    bool isOn;

    void Awake()
    {
        TorchToggle.OnToggleTorch += Toggle;
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
    }

    void OnDestroy()
    {
        TorchToggle.OnToggleTorch -= Toggle;
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
    }

    void OnArtefactLoaded(Artefact a)
    {
        if (isOn)
        {
            Toggle();
        }
    }

    void Toggle()
    {
        isOn = !isOn;
        if (isOn)
        {
            if (OnTorchOn != null)
            {
                OnTorchOn();
            }
        }
        else if (OnTorchOff != null)
        {
            OnTorchOff();
        }
    }
}
