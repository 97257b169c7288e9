using UnityEngine;

/// <summary>
/// Shadow on the floor under the loaded model; its child renderer holds the shadow material that
/// ArtefactTransition fades.
/// </summary>
public class ArtefactShadow : MonoBehaviour
{
    Artefact artefact;

    void Awake()
    {
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
    }

    void OnDestroy()
    {
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
    }

    void OnArtefactLoaded(Artefact a)
    {
        artefact = a;
    }

    public void PlaceUnderObject(float floorY)
    {
        Vector3 center = artefact.GetBounds().center;
        transform.position = new Vector3(center.x, artefact.FloorHeight(floorY), center.z);
    }
}
