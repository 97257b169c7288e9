using UnityEngine;

/// <summary>
/// Touch control of the loaded model: a one-finger drag turns it about the vertical and a
/// two-finger pinch scales it within the artefact's range. The scale slider's value is applied too.
/// Without AR, a finger held still on the model starts its reposition (ArtefactLoader moves it).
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
    /// <summary>
    /// Seconds a finger must stay on the model, within holdSlop pixels, to start a reposition.
    /// </summary>
    [SerializeField] float holdTime = 1f;
    [SerializeField] float holdSlop = 20f;

    Artefact artefact;
    bool isDragging;
    Vector3 lastPosition;
    float pinchStartDistance;
    float pinchStartScale;
    Vector3 holdPosition;
    float holdStart = -1f;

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
            holdPosition = Input.mousePosition;
            holdStart = isDragging && state == StateMachine.State.ArtefactExploration && !Settings.Instance.IsAREnabled() && IsTouched() ? Time.time : -1f;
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

        if (!Input.GetMouseButton(0) || Vector3.Distance(Input.mousePosition, holdPosition) > holdSlop)
        {
            holdStart = -1f;
        }
        else if (holdStart >= 0f && Time.time - holdStart >= holdTime)
        {
            // The state the toolbar's reposition button enters without AR (ArtefactLoader.RepositionStart).
            holdStart = -1f;
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactRepositionNoAR);
        }
    }

    bool IsTouched()
    {
        RaycastHit hit;
        Ray ray = ApplicationController.instance.cameraMain.ScreenPointToRay(Input.mousePosition);
        return Physics.Raycast(ray, out hit, float.MaxValue) && hit.collider.GetComponentInParent<Artefact>() == artefact;
    }

    /// <summary>
    /// The scale follows the finger distance relative to where the pinch began.
    /// </summary>
    void Pinch()
    {
        isDragging = false;
        holdStart = -1f;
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
