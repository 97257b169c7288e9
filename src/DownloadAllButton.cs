/*
 * Shows a button only while asset bundles still have downloads. The check runs once the asset
 * loader finishes and again after each download-all run. Clicking the button from the settings
 * state moves to the download-all state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using System.Collections;
using System.Collections.Generic;

using AssetBundles;

public class DownloadAllButton : MonoBehaviour{

    public Button button;

    /// <summary>
    /// Start runs as a coroutine, waiting one frame at a time until the loader reports loaded,
    /// because the check needs its asset bundle list.
    /// </summary>
    IEnumerator Start () {
        button.onClick.AddListener (Open );
        DownloadAll.OnDownloadAllCompleted += HasDownloadCompleted;
        while ( !AssetLoader.instance.IsLoaded ) {
            yield return null;
        }

        HasDownloadCompleted ();
    }

    private void OnDestroy () {
        DownloadAll.OnDownloadAllCompleted -= HasDownloadCompleted;
    }

    void HasDownloadCompleted () {
        if ( AssetBundleDownloadManager.instance.HasDownloads ( AssetLoader.instance.assetBundles ) ) {
            gameObject.SetActive ( true ); 
        } else {
            gameObject.SetActive ( false ); 
        } 
    }

    void Open () {
        if ( StateMachine.Instance.IsCurrentState ( StateMachine.State.Settings ) ) {
            StateMachine.Instance.ChangeState ( StateMachine.State.DownloadAll );
        }
    }

}
