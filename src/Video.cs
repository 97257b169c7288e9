using UnityEngine;

/// <summary>
/// A full-screen video that starts playing when shown; a tap pauses or resumes it. There is no
/// decoder, so playing is the state alone.
/// </summary>
public class Video : MonoBehaviour
{
    public bool isPlaying { get; private set; }

    void OnEnable()
    {
        isPlaying = true;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            isPlaying = !isPlaying;
        }
    }
}
