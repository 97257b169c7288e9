/*
 * Button whose on and off views follow Torch's on and off events. A click raises the static
 * OnToggleTorch event and switches nothing here. Start shows the off view before subscribing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TorchToggle : MonoBehaviour{

    public delegate void ToggleTorch ();
    public static event ToggleTorch OnToggleTorch;

    public GameObject viewOn;
    public GameObject viewOff;

    Button button;

    void Start () {
        button = GetComponent<Button> ();

        OnTorchOff ();

        Torch.OnTorchOn += OnTorchOn;
        Torch.OnTorchOff += OnTorchOff;
    }

    void OnDestroy () {
        Torch.OnTorchOn -= OnTorchOn;
        Torch.OnTorchOff -= OnTorchOff;
    }

    void OnTorchOn () {
        viewOn.SetActive (true);
        viewOff.SetActive (false);
        // Pointing targetGraphic at the visible view's image makes the button's tint transitions
        // act on that image.
        button.targetGraphic = viewOn.GetComponent <Image> ();
    }

    void OnTorchOff () {
        viewOn.SetActive (false);
        viewOff.SetActive (true);
        button.targetGraphic = viewOff.GetComponent <Image> ();
    }

    public void ToggleTorchClicked () {
        if (OnToggleTorch != null)
            OnToggleTorch ();
    }

}
