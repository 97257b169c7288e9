using UnityEngine;

/// <summary>
/// The video screen, shown while the state machine is in Video (a Video hotspot enters it): the
/// video starts playing when shown and a tap pauses or resumes it; close and back return to the
/// previous state. There is no decoder, so playing is the state alone.
/// </summary>
public class Video : MonoBehaviour, IBackButtonResponder
{
    public GameObject content;

    public bool isPlaying { get; private set; }

    void Start()
    {
        StateMachine.OnStateChange += OnStateChange;
    }

    void OnDestroy()
    {
        StateMachine.OnStateChange -= OnStateChange;
    }

    void OnStateChange()
    {
        bool open = StateMachine.Instance.IsCurrentState(StateMachine.State.Video);
        if (open == content.activeSelf)
        {
            return;
        }

        content.SetActive(open);
        isPlaying = open;
        if (open)
        {
            BackButtonController.instance.Push(this);
        }
        else
        {
            BackButtonController.instance.Pop(this);
        }
    }

    public void OnBack()
    {
        Close();
    }

    public void Close()
    {
        StateMachine.Instance.ChangeToPreviousState();
    }

    void Update()
    {
        if (content.activeSelf && Input.GetMouseButtonDown(0))
        {
            isPlaying = !isPlaying;
        }
    }
}
