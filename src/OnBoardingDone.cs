using UnityEngine;

/// <summary>
/// Starts the app's main part (the artefact loader and the tutorial), which stays inactive until
/// the terms are agreed.
/// </summary>
public class OnBoardingDone : MonoBehaviour
{
    public GameObject[] startOnAgreed;

    void Start()
    {
        TermsAndConditions.OnHasAgreed += OnHasAgreed;
    }

    void OnDestroy()
    {
        TermsAndConditions.OnHasAgreed -= OnHasAgreed;
    }

    void OnHasAgreed()
    {
        foreach (GameObject go in startOnAgreed)
        {
            go.SetActive(true);
        }
    }
}
