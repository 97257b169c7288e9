using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While the user holds on the floor, shows a target filling at the floor point under the finger;
/// a full target starts the reposition.
/// </summary>
public class RepositionSpot : MonoBehaviour
{
    public delegate void RepositionStart();
    public static event RepositionStart OnRepositionStart;

    public Image target;
    /// <summary>
    /// Seconds of holding that fill the target.
    /// </summary>
    public float fillTime = 1f;

    bool isHolding;

    void Awake()
    {
        ArtefactLoader.OnRepositionTriggerStarted += OnRepositionTriggerStarted;
        ArtefactLoader.OnRepositionTriggerFinished += OnRepositionTriggerFinished;
        ArtefactLoader.OnRepositionPosition += OnRepositionPosition;
        OnRepositionTriggerFinished();
    }

    void OnDestroy()
    {
        ArtefactLoader.OnRepositionTriggerStarted -= OnRepositionTriggerStarted;
        ArtefactLoader.OnRepositionTriggerFinished -= OnRepositionTriggerFinished;
        ArtefactLoader.OnRepositionPosition -= OnRepositionPosition;
    }

    void OnRepositionTriggerStarted()
    {
        isHolding = true;
        target.fillAmount = 0f;
    }

    /// <summary>
    /// The target shows from the first floor point found during the hold.
    /// </summary>
    void OnRepositionPosition(Vector3 position)
    {
        if (!isHolding) { return; }
        transform.position = position;
        target.gameObject.SetActive(true);
    }

    void OnRepositionTriggerFinished()
    {
        isHolding = false;
        target.gameObject.SetActive(false);
    }

    void Update()
    {
        if (isHolding && target.gameObject.activeSelf)
        {
            target.fillAmount += Time.deltaTime / fillTime;
            if (target.fillAmount >= 1f)
            {
                isHolding = false;
                if (OnRepositionStart != null)
                {
                    OnRepositionStart();
                }
            }
        }
    }
}
