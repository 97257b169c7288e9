using UnityEngine;

/// <summary>
/// Touch control of the loaded model: a one-finger drag turns it about the vertical and a
/// two-finger pinch scales it within the artefact's range. The scale slider's value is applied too.
/// </summary>
public class ArtefactManipulator : MonoBehaviour
{
    public delegate void ArtefactRotating();
    public static event ArtefactRotating OnArtefactRotating;

    public delegate void ArtefactScaling(float absoluteScale);
    public static event ArtefactScaling OnArtefactScaling;

    /// <summary>
    /// Degrees turned per pixel dragged.
    /// </summary>
    [SerializeField] float rotationSpeed = 0.3f;
    [SerializeField] float scaleSensitivity = 0.1f;
    [SerializeField] float scaleIncrementRate = 0.25f;

    Artefact artefact;
    bool isDragging;
    Vector3 lastPosition;
    float pinchStartDistance;
    float pinchStartScale;

    void Awake()
    {
        artefact = GetComponent<Artefact>();
        ScaleUI.OnArtefactScalingUI += OnArtefactScalingUI;
    }

    void OnDestroy()
    {
        ScaleUI.OnArtefactScalingUI -= OnArtefactScalingUI;
    }

    public float GetScaleSensitivity()
    {
        return scaleSensitivity;
    }

    public float GetScaleIncrementRate()
    {
        return scaleIncrementRate;
    }

    void OnArtefactScalingUI(float scale)
    {
        if (!isActiveAndEnabled) { return; }
        transform.localScale = Vector3.one * scale;
    }

    void Update()
    {
        StateMachine.State state = StateMachine.Instance.currentState;
        if (state != StateMachine.State.ArtefactExploration && state != StateMachine.State.Navigation)
        {
            isDragging = false;
            return;
        }

        if (Input.touchCount > 1)
        {
            Pinch();
            return;
        }
        pinchStartDistance = 0f;

        // A drag counts only when its press began outside the UI.
        if (Input.GetMouseButtonDown(0))
        {
            isDragging = !ScreenUtils.IsPointerOverUIObject();
        }
        else if (isDragging && Input.GetMouseButton(0) && Input.mousePosition.x != lastPosition.x)
        {
            float angle = (lastPosition.x - Input.mousePosition.x) * rotationSpeed;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.up) * transform.rotation;
            if (OnArtefactRotating != null)
            {
                OnArtefactRotating();
            }
        }
        lastPosition = Input.mousePosition;
    }

    /// <summary>
    /// The scale follows the finger distance relative to where the pinch began.
    /// </summary>
    void Pinch()
    {
        isDragging = false;
        float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
        if (pinchStartDistance <= 0f)
        {
            pinchStartDistance = distance;
            pinchStartScale = transform.localScale.x;
            return;
        }

        float scale = Mathf.Clamp(pinchStartScale * distance / pinchStartDistance, artefact.scaleMin, artefact.scaleMax);
        transform.localScale = Vector3.one * scale;
        if (OnArtefactScaling != null)
        {
            OnArtefactScaling(scale);
        }
    }
}
