/*
 * Swaps among three child views in response to DownloadAll's static events, keeping at most one
 * view active. Progress arrives as a 0-to-1 fraction that drives both the bar fill and the percent
 * label. Handlers are added in Awake and removed in OnDestroy, so events still reach the panel
 * while its object is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;

/// <summary>
/// The download-all panel's contents: a progress bar while bundles download, then a completed or
/// an error view; its back button asks DownloadAll to close.
/// </summary>
public class DownloadAllLoading : MonoBehaviour
{
    public delegate void DownloadAllLoadingBackPressed();
    public static event DownloadAllLoadingBackPressed OnDownloadAllLoadingBackPressed;

    public GameObject loading;
    public GameObject completed;
    public GameObject error;
    public Image progressBar;
    public Text progressLabel;
    public Button backButton;

    void Awake()
    {
        backButton.onClick.AddListener(BackPressed);
        DownloadAll.OnDownloadAllStarted += OnStarted;
        DownloadAll.OnDownloadAllProgress += OnProgress;
        DownloadAll.OnDownloadAllCompleted += OnCompleted;
        DownloadAll.OnDownloadAllStopped += OnStopped;
        DownloadAll.OnDownloadAllError += OnError;
        // Begins in the stopped look, with every view hidden and an empty bar, until DownloadAll
        // raises an event.
        OnStopped();
    }

    void OnDestroy()
    {
        DownloadAll.OnDownloadAllStarted -= OnStarted;
        DownloadAll.OnDownloadAllProgress -= OnProgress;
        DownloadAll.OnDownloadAllCompleted -= OnCompleted;
        DownloadAll.OnDownloadAllStopped -= OnStopped;
        DownloadAll.OnDownloadAllError -= OnError;
    }

    void OnStarted()
    {
        SetProgress(0f);
        ShowView(loading);
    }

    void OnProgress(AssetBundleDownloadManagerProgress progress)
    {
        SetProgress(progress.progress);
    }

    void OnCompleted()
    {
        SetProgress(1f);
        ShowView(completed);
    }

    void OnStopped()
    {
        // The panel is closing; it opens again on Started or Completed.
        SetProgress(0f);
        ShowView(null);
    }

    void OnError()
    {
        // Only the view changes, so the bar and label keep their last progress value.
        ShowView(error);
    }

    /// <summary>
    /// Passing null hides all three views, as the stopped state does. Any other object enables only
    /// the view equal to it.
    /// </summary>
    void ShowView(GameObject view)
    {
        loading.SetActive(view == loading);
        completed.SetActive(view == completed);
        error.SetActive(view == error);
    }

    void SetProgress(float progress)
    {
        progressBar.fillAmount = progress;
        // Rounds to the nearest percent, for example 0.456 gives 46%.
        progressLabel.text = Mathf.RoundToInt(progress * 100f) + "%";
    }

    void BackPressed()
    {
        if (OnDownloadAllLoadingBackPressed != null)
        {
            OnDownloadAllLoadingBackPressed();
        }
    }
}
