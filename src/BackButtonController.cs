using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the open screens in the order they were pushed; the back button (Escape on Android)
/// goes to the one on top.
/// </summary>
public class BackButtonController : Singleton<BackButtonController>
{
    private List<IBackButtonResponder> _responders = new List<IBackButtonResponder>();

    public void Push(IBackButtonResponder responder)
    {
        _responders.Add(responder);
    }

    /// <summary>
    /// Removes the responder wherever it is, every time it was pushed.
    /// </summary>
    public void Pop(IBackButtonResponder responder)
    {
        _responders.RemoveAll(r => r == responder);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && _responders.Count > 0)
        {
            _responders[_responders.Count - 1].OnBack();
        }
    }
}
