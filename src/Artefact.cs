using UnityEngine;

/// <summary>
/// Root of a loaded model: its catalogue data, media and scale range, and its placement on the
/// floor in front of the camera.
/// </summary>
public class Artefact : MonoBehaviour
{
    public bool isGlobe;
    public bool cameraEnabled = true;
    public Texture2D copyrightOverlay;
    public AudioClip audioBackground;
    public AudioClip audioRotate;
    public float scaleMin = 0.5f;
    public float scaleMax = 2f;
    public float scaleInit = 1f;

    /// <summary>
    /// Share of the view the model may take up when it is shown without AR.
    /// </summary>
    private const float VIEW_FILL = 0.8f;

    public ArtefactData artefactData { get; private set; }

    public void SetArtefactData(ArtefactData data)
    {
        artefactData = data;
    }

    /// <summary>
    /// World bounds of the model's visible renderers.
    /// </summary>
    public Bounds GetBounds()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }

    /// <summary>
    /// floorY is measured from the anchor the loader sits on.
    /// </summary>
    public float FloorHeight(float floorY)
    {
        return (transform.parent != null ? transform.parent.position.y : 0f) + floorY;
    }

    public void PlaceAboveFloor(float floorY)
    {
        Vector3 position = transform.position;
        position.y += FloorHeight(floorY) - GetBounds().min.y;
        transform.position = position;
    }

    /// <summary>
    /// Turns about the vertical only, so the model stays upright.
    /// </summary>
    public void FaceCamera()
    {
        Vector3 toCamera = ApplicationController.instance.cameraMain.transform.position - transform.position;
        toCamera = Vector3.ProjectOnPlane(toCamera, Vector3.up);
        if (toCamera != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(toCamera, Vector3.up);
        }
    }

    /// <summary>
    /// Starts at scaleInit. Without AR the model is shrunk, down to scaleMin at most, until it fits
    /// the camera's view.
    /// </summary>
    public void ScaleToCamera(Vector3 anchor, bool noAR)
    {
        transform.localScale = Vector3.one * scaleInit;
        if (!noAR) { return; }

        Camera camera = ApplicationController.instance.cameraMain;
        Bounds bounds = GetBounds();
        float halfAngle = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        float height = 2f * Vector3.Distance(camera.transform.position, bounds.center) * Mathf.Sin(halfAngle) / Mathf.Cos(halfAngle) * VIEW_FILL;
        float width = height * Screen.width / Screen.height;
        float fit = Mathf.Min(height / bounds.size.y, width / bounds.size.x);
        if (fit < 1f)
        {
            transform.localScale = Vector3.one * Mathf.Max(scaleMin, scaleInit * fit);
        }
    }
}
