using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the intro on launch, a blank placeholder of a set length, then tells the terms screen
/// and hides.
/// </summary>
public class IntroVideo : MonoBehaviour
{
    public delegate void IntroFinished();
    public static event IntroFinished OnIntroFinished;

    public float length = 3f;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(length);

        if (OnIntroFinished != null)
        {
            OnIntroFinished();
        }
        gameObject.SetActive(false);
    }
}
