using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The content provider's entry in the synopsis: shows the museum's name.
/// </summary>
public class Museum : MonoBehaviour
{
    public Text museumName;

    public void SetData(Artefact artefact)
    {
        museumName.text = artefact.artefactData.museumName;
    }
}
