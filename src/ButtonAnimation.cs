/*
 * Plays a brief scale bounce on this object when a Button on it is clicked or a Toggle on it
 * changes. Start stores the resting scale and hooks whichever of the two controls exist. Each
 * bounce reads mode afresh, so a mode change applies to the next bounce.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonAnimation : MonoBehaviour
{
    public enum Mode
    {
        Low,
        Medium,
        High
    }
    public Mode mode;

    private Vector3 scaleInit;
    /// <summary>
    /// Blocks new bounces until OnComplete clears it, so rapid clicks never stack tweens.
    /// </summary>
    private bool isAnimating;

    private float speedBounce = 0.1f;

    private float scaleBounce = 1.02f;

    void Start()
    {
        scaleInit = transform.localScale;

        Button button = GetComponent<Button>();
        if(button != null)
        {
            button.onClick.AddListener(OnButtonClick);
        }

        Toggle toggle = GetComponent<Toggle>();
        if(toggle != null)
        {
            toggle.onValueChanged.AddListener(OnToggleChanged);
        }
    }

    void SetMode()
    {
        switch(mode)
        {
            case Mode.Low:
                scaleBounce = 1.02f;
                break;
            case Mode.Medium:
                scaleBounce = 1.035f;
                break;
            case Mode.High:
                scaleBounce = 1.05f;
                break;
        }
    }

    void OnButtonClick()
    {
        Animate();
    }

    void OnToggleChanged(bool value)
    {
        Animate();
    }

    void Animate()
    {
        if(!isAnimating)
        {
            SetMode();
            isAnimating = true;
            // Example: Medium mode on scale (1,1,1) grows to 1.035 over 0.1 s, then ping-pongs
            // back to the stored scale.
            LeanTween.scale(gameObject, scaleInit * scaleBounce, speedBounce).
            setEase(LeanTweenType.easeInQuad).
            setLoopPingPong(1).
            setOnComplete(OnComplete);
        }
    }

    void OnComplete()
    {
        isAnimating = false;
    }
}
