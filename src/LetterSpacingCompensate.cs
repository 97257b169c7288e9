/*
 * Widens the right padding of a horizontal layout group by letterOffset times the character count,
 * rounded up, e.g. offset 1.5 over 7 characters gives padding 11.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LetterSpacingCompensate : MonoBehaviour
{

    public HorizontalLayoutGroup horizontalLayoutGroup;
    public LetterSpacing letterSpacing;

    private int _lastCharCount;

    void OnEnable()
    {
        // -1 forces a recalculation on the first Update after enabling.
        _lastCharCount = -1;
    }

    void Update()
    {
        if (horizontalLayoutGroup != null && letterSpacing != null)
        {
            int charCount = letterSpacing.charCountUntouched;
            if (charCount != _lastCharCount || !Application.isPlaying)
            {
                float extraPadding = letterSpacing.letterOffset * charCount;
                horizontalLayoutGroup.padding.right = Mathf.CeilToInt(extraPadding);
                _lastCharCount = charCount;
            }
        }
    }
}
