/*
 * Slider panel that shows and sets the scale of the loaded artefact. Loading an artefact sets the
 * slider's range and start value, places the original-size marker and builds a ruler. Pinch
 * scaling, the step buttons and the original-size button all set the slider. Each dispatch fades
 * the panel in, updates the label and raises OnArtefactScalingUI, and the panel fades out after
 * displayTime. The start and end events bracket each showing, and the end event fires once the
 * fade-out ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScaleUI : MonoBehaviour{

    public delegate void ArtefactScalingUI (float scale);
    public static event ArtefactScalingUI OnArtefactScalingUI;

    public delegate void ArtefactScaleStart ();
    public static event ArtefactScaleStart OnArtefactScaleStart;

    public delegate void ArtefactScaleEnd ();
    public static event ArtefactScaleEnd OnArtefactScaleEnd;

    public bool snapOnPinch;

    public Slider slider;
    public RectTransform originalSizeMark;
    public RectTransform handle;
    public Text label;
    public GameObject background;

    public float displayTime = 3;
    public bool autoHide = true;

    bool isScaling;
    bool isShowing;

    Artefact artefact;
    ArtefactManipulator artefactManipulator;

    CanvasGroup canvasGroup;

    float speed = 0.15f;
    float delay = 0.1f;

    void Start () {
        originalSizeMark.gameObject.SetActive (false);

        canvasGroup = GetComponent <CanvasGroup> ();

        StateMachine.OnStateChange += Hide;
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
        ArtefactManipulator.OnArtefactScaling += OnArtefactScaling;
        slider.onValueChanged.AddListener (OnScaleChanged);

        // Reset needs canvasGroup, so it runs after the lookup above.
        Reset ();
    }

    void OnScaleChanged (float value) {
        DispatchOnArtefactScalingUI (value);
    }

    void OnDestroy () {
        StateMachine.OnStateChange -= Hide;
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
        ArtefactManipulator.OnArtefactScaling -= OnArtefactScaling;
        slider.onValueChanged.RemoveListener (OnScaleChanged);
    }

    public void SetScaleValues (Artefact a) {
        artefact = a;
        artefactManipulator = a.GetComponent <ArtefactManipulator> ();
        slider.maxValue = a.scaleMax;
        slider.minValue = a.scaleMin;
         
        // A changed value raises onValueChanged, so loading an artefact also shows the panel and
        // raises the scaling events.
        slider.value = a.scaleInit;
    }

    void OnArtefactLoaded (Artefact a) {
        artefact = a;
        artefactManipulator = a.GetComponent <ArtefactManipulator> ();
        SetScaleValues (a);

        isScaling = false;

        ShowOriginalMarker ();
        BuildRuler ();
    }

    void ShowOriginalMarker () {
        RectTransform sr = slider.GetComponent <RectTransform> ();

        // Position is the value's place along the range, e.g. min 0.5, max 2.5, value 1 gives
        // 0.5/2, a quarter of the width; then a quarter of the handle width is taken off.
        float raw = slider.maxValue - slider.minValue;
        float scaleInPercentage = (slider.value - slider.minValue) / raw;
        float percentage = sr.rect.width * scaleInPercentage;
        float offset = handle.rect.width / 4;
        float startPosition = percentage - offset;

        originalSizeMark.anchoredPosition = new Vector2 (startPosition, originalSizeMark.anchoredPosition.y);
    }

    /// <summary>
    /// Pinch values are rounded to the sensitivity step when snapOnPinch is set.
    /// </summary>
    void OnArtefactScaling (float scale) {
        if (!snapOnPinch) {
            slider.value = scale;
        } else {
            slider.value = RoundDecimals (scale);
        }
    }

    void UpdateLabel (float scale) {
        // The label shows scale relative to the start size, e.g. scaleInit 2 and scale 3 give
        // "1.50x".
        float s = scale / artefact.scaleInit;
        label.text = s.ToString ("F2") + "x";
    }

    public void IncrementScale () {
        // Moves one sensitivity step up, rounded to the step grid; the slider clamps the result to
        // its maximum.
        SetSliderValue (RoundDecimals (slider.value + artefactManipulator.GetScaleSensitivity ()));
    }

    public void DecrementScale () {
        SetSliderValue (RoundDecimals (slider.value - artefactManipulator.GetScaleSensitivity ()));
    }

    /// <summary>
    /// A changed value is dispatched by OnScaleChanged, an unchanged one (at an end) here.
    /// </summary>
    void SetSliderValue (float value) {
        float previous = slider.value;
        slider.value = value;
        if (slider.value == previous)
            DispatchOnArtefactScalingUI (slider.value);
    }

    private float RoundDecimals (float v) {
        // Rounds to the nearest multiple of the sensitivity, with halves going away from zero. For
        // example, sensitivity 0.25 gives rate 4, so 1.13 becomes Round(4.52) = 5, then 1.25.
        float rate = 1 / artefactManipulator.GetScaleSensitivity ();
        return (float)(System.Math.Round (v * rate, System.MidpointRounding.AwayFromZero) / rate);
    }

    void Show () {
        DispatchOnArtefactScaleStart ();

        // The start event is raised before this check, so it fires on every dispatch, including
        // while the panel is already shown.
        if (isShowing)
            return; 

        isShowing = true;

        LeanTween.cancel (gameObject);

        gameObject.SetActive (true);
        LeanTween.alphaCanvas (canvasGroup, 1, speed).setDelay (delay).setOnComplete (OnShow);
    }

    void OnShow () {
        // Clearing isShowing once faded in means the next Show cancels the auto-hide timer and
        // restarts the fade, which keeps the panel up while scaling continues.
        isShowing = false;

        AutoHide ();
    }

    void Hide () {
        isShowing = false;

        LeanTween.cancel (gameObject);
        LeanTween.alphaCanvas (canvasGroup, 0, speed).setOnComplete (OnHide);
    }

    void OnHide () {
        DispatchOnArtefactScaleEnd ();
        gameObject.SetActive (false);
    }

    void AutoHide () {
        if ( autoHide ) {
            LeanTween.cancel (gameObject);
            // The value tween is only a displayTime-second timer before Hide.
            LeanTween.value (gameObject, 0, 1, displayTime).setOnComplete (Hide);
        }
    }

    void Reset () {
        LeanTween.cancel (gameObject);
        canvasGroup.alpha = 0f;
        gameObject.SetActive (false);
    }

    void DispatchOnArtefactScalingUI (float scale) {
        Show ();
        UpdateLabel (scale);

        if (OnArtefactScalingUI != null)
            OnArtefactScalingUI (scale);
    }

    void DispatchOnArtefactScaleStart () {
        isScaling = true;

        if (OnArtefactScaleStart != null)
            OnArtefactScaleStart ();
    }

    void DispatchOnArtefactScaleEnd () {
        // isScaling limits the end event to one per showing, however many start events came before
        // it.
        if (isScaling) {
            isScaling = false;

            if (OnArtefactScaleEnd != null)
                OnArtefactScaleEnd ();
        }
    }

    public void SetOrighinalSize () {
        SetSliderValue (RoundDecimals (artefact.scaleInit));
    }

    void BuildRuler () {
        ClearRuler ();

        float raw = slider.maxValue - slider.minValue;
        float scale = raw / artefact.scaleInit;

        // Line count is the range over the start size, divided by the increment rate and rounded
        // up. For example, min 0.5, max 2.5, scaleInit 1 and rate 0.25 give 8 lines. c cycles 0 to
        // 4, so the first line of every five is tall: indices 0 and 5 here.
        int amount = Mathf.CeilToInt (scale / artefactManipulator.GetScaleIncrementRate ());
        int c = 0;

        for (int i = 0; i < amount; i++) {
            if (c == 0) {
                AddRulerLine (true);
            } else {
                AddRulerLine (false);
            }

            if (c >= 4) {
                c = 0;
            } else {
                c++;
            }

        }

    }

    void AddRulerLine (bool isTall = false) {
        GameObject go;
        if (isTall) {
            go = Instantiate (Resources.Load ("Scale/RulerLineTall")) as GameObject;
        } else {
            go = Instantiate (Resources.Load ("Scale/RulerLineShort")) as GameObject;
        }

        go.transform.SetParent (background.transform);
    }

    void ClearRuler () {
        // Destroy takes effect at the end of the frame, so removing children inside this loop is
        // allowed.
        foreach ( Transform child in background.transform ) {
            Destroy ( child.gameObject );
        }
    }

}
