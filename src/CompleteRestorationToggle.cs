/*
 * A fading button that switches a restore-complete view on and off and broadcasts the new state
 * through OnRestoreCompleteToggle. It stays invisible until TexturePainter requests the preview
 * toggle, which sets shouldShow. After that, restore hotspots and the end of scaling fade it in,
 * and the start of scaling fades it out. Loading an artefact resets it to off and hidden, and it
 * cannot show again until the next request.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompleteRestorationToggle : MonoBehaviour{

    public delegate void RestoreCompleteToggle (bool toggle);
    public static event RestoreCompleteToggle OnRestoreCompleteToggle;

    public GameObject viewOn;
    public GameObject viewOff;

    Button button;
    CanvasGroup canvasGroup;

    bool isEnabled;
    bool isShowing;
    bool shouldShow;

    float speed = 0.3f;
    float delay = 1f;

    void Start(){
        button = GetComponent <Button> ();
        button.onClick.AddListener ( ToggleOnRestoreCompleted );

        canvasGroup = GetComponent <CanvasGroup> ();
        // Reset needs canvasGroup, so it must run after the lookup above.
        Reset ();

        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;

        ScaleUI.OnArtefactScaleStart += OnArtefactScaleStart;
        ScaleUI.OnArtefactScaleEnd += OnArtefactScaleEnd;

        Hotspot.OnHotspotTriggered += OnHotspotTriggered;
        TexturePainter.OnShouldShowPreviewToggle += OnShouldShowPreviewToggle;
    }

    void OnDestroy () {
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;

        ScaleUI.OnArtefactScaleStart -= OnArtefactScaleStart;
        ScaleUI.OnArtefactScaleEnd -= OnArtefactScaleEnd;

        Hotspot.OnHotspotTriggered -= OnHotspotTriggered;
        TexturePainter.OnShouldShowPreviewToggle -= OnShouldShowPreviewToggle;
    }

    void OnShouldShowPreviewToggle () {
        shouldShow = true;
        Show ();
    }

    void OnArtefactLoaded (Artefact artefact) {
        Reset ();
    }

    void OnArtefactScaleStart () {
        Hide ();
    }

    void OnArtefactScaleEnd () {
        Show ();
    }

    void OnHotspotTriggered (HotspotType type) {
        if (type == HotspotType.Restore)
            Show ();

    }

    void Reset () {
        shouldShow = false;
        isEnabled = false;
        isShowing = false;

        UpdateViews ();

        // Any running fade is cancelled before alpha is zeroed, so a pending fade-in cannot bring
        // the button back.
        LeanTween.cancel (gameObject);
        canvasGroup.alpha = 0;
    }

    void UpdateViews () {
        viewOn.SetActive (isEnabled);
        viewOff.SetActive (!isEnabled);
    }

    public void ToggleOnRestoreCompleted () {
        // Listeners receive the state after the flip, e.g. the first click sends true.
        isEnabled = !isEnabled;
        UpdateViews ();
        if (OnRestoreCompleteToggle != null)
            OnRestoreCompleteToggle (isEnabled);

        if (isEnabled) {
            AudioManager.instance.PlaySFX ("restoreAllOn");
        } else {
            AudioManager.instance.PlaySFX ("restoreAllOff");
        }
    }

    public void Show () {
        if (!shouldShow)
            return;

        // isShowing is set as soon as a fade-in starts, so repeated Show calls while it fades or
        // stays shown do not restart the one-second delay.
        if (isShowing)
            return; 
        
        isShowing = true;

        LeanTween.cancel (gameObject);
        LeanTween.alphaCanvas (canvasGroup, 1, speed).setDelay (delay).setOnComplete (OnShow);
    }

    private void OnShow () {
        AudioManager.instance.PlaySFX ("restoreAllToggleReview");
    }

    public void Hide () {
        if (!isShowing)
            return;

        isShowing = false;

        LeanTween.cancel (gameObject);
        // Fades out in half the fade-in time, 0.15 seconds.
        LeanTween.alphaCanvas (canvasGroup, 0, speed / 2).setOnComplete (OnHide);

    }

    private void OnHide () {
    }

}
