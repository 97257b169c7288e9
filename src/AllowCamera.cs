/*
 * Opens the phone's settings screen through a plugin when the assigned button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllowCamera : MonoBehaviour{

    public Button button;

    void Start(){
        button.onClick.AddListener ( OpenPhoneSettings );
    }

    void OpenPhoneSettings(){
        AllowCameraPlugin.Instance.OpenSettings ();
    }

}
