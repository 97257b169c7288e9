/*
 * Overlay that shows a play or pause icon depending on whether the video is playing. A click or
 * touch while it is hidden fades it in, and a 1.5-second timer then fades it out. With no video
 * assigned it fades out on every frame.
 */
using UnityEngine;


public class PlayPauseToggle : MonoBehaviour{

    public GameObject play;
    public GameObject pause;

    public Video video;

    bool isVisible;

    float showTime = 1.5f;
    float fadeTime = 0.2f;

    void Start () {
        play.SetActive (false);
        pause.SetActive (false);
        Hide ();
    }

    void Update () {
        UpdateViews ();
    }

    void UpdateViews () {
        if (video != null) {
            if (!isVisible) {
                // touchCount is above zero on every frame a finger is down, so a held touch brings
                // the overlay back as soon as it hides.
                if ((Input.GetMouseButtonDown (0) || Input.touchCount > 0)) {
                    Show ();
                }
            }
            UpdateState ();
        } else {
            Hide ();
        }
    }

    void Show () {
        isVisible = true;

        LeanTween.cancel (gameObject);
        // The value tween serves only as a timer: its start fades in and its end calls Hide.
        LeanTween.value (gameObject, 0, 1, showTime).setOnStart (OnShowStart).setOnComplete (Hide);
    }

    void OnShowStart () {
        FadeIn (gameObject);
    }

    private void UpdateState () {
        play.SetActive (!video.isPlaying);
        pause.SetActive (video.isPlaying);
    }

    void Hide () {
        isVisible = false;
        FadeOut (gameObject);
    }

    void FadeIn (GameObject go) {
        CanvasGroup cg = go.GetComponent <CanvasGroup> ();

        LeanTween.alphaCanvas (cg, 1, fadeTime);
    }

    void FadeOut (GameObject go) {
        CanvasGroup cg = go.GetComponent <CanvasGroup> ();

        LeanTween.alphaCanvas (cg, 0, fadeTime);
    }

}
