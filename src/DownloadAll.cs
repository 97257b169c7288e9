using UnityEngine;
using AssetBundles;

/// <summary>
/// Runs the Download All screen, which opens while the app is in the DownloadAll state and closes
/// in any other state. Once fully faded in, it starts preloading every asset bundle, or reports
/// completion at once if none need downloading. Update polls the shared progress object and turns
/// it into static progress and completion events. Errors, closing and going to the globe all end in
/// HandleClosed or a similar teardown, which stops downloads and clears progress. It also registers
/// with the back button controller while open.
/// </summary>
public class DownloadAll : MonoBehaviour, IBackButtonResponder
{
	public GameObject content;
	public GameObject landscape;
	public GameObject portrait;

	private CanvasGroup 						canvasGroup;
	/// <summary>
	/// Non-null only while preloading runs; Update polls it, and setting it to null stops all
	/// further progress or completion events.
	/// </summary>
	private AssetBundleDownloadManagerProgress 	progress;
	private bool 								isOpened;
	
	private LeanTweenType ease 				= LeanTweenType.easeInOutQuad;
	private float 		  speed				= 0.2f;

	/// <summary>
	/// These static events let other screens follow the download lifecycle without holding a
	/// reference to this component.
	/// </summary>
	public delegate void DownloadAllProgress(AssetBundleDownloadManagerProgress progress);
	public static event  DownloadAllProgress OnDownloadAllProgress;

	public delegate void DownloadAllStarted();
	public static event  DownloadAllStarted OnDownloadAllStarted;
	
	public delegate void DownloadAllCompleted();
	public static event  DownloadAllCompleted OnDownloadAllCompleted;

	public delegate void DownloadAllStopped();
	public static event  DownloadAllStopped OnDownloadAllStopped;

	public delegate void DownloadAllError();
	public static event  DownloadAllError OnDownloadAllError;

	public delegate void ReturnToGlobe();
	public static event  ReturnToGlobe OnReturnToGlobe;

	// MonoBehaviour

	protected void Start()
	{
        canvasGroup = content.GetComponent<CanvasGroup>();

        Reset ();
		// Sets the landscape or portrait layout once at start, then again on every orientation
		// change event.
		UpdateVisibility ();

		ApplicationController.instance.EventOrientationChanged += UpdateVisibility;
		StateMachine.OnStateChange 			  							  += OnStateChange;
        DownloadAllLoading.OnDownloadAllLoadingBackPressed			  += Close;
    }

	private void UpdateVisibility()
	{
		VisibilityUtils.ToggleVisibility (landscape, ScreenUtils.IsLandscape(), false);
		VisibilityUtils.ToggleVisibility (portrait,  ! ScreenUtils.IsLandscape(), false);
	}

	protected void OnDestroy()
	{
        ApplicationController.instance.EventOrientationChanged -= UpdateVisibility;
        StateMachine.OnStateChange			  							  -= OnStateChange;
        DownloadAllLoading.OnDownloadAllLoadingBackPressed                -= Close;
    }
	
	protected void OnStateChange()
	{
		StateMachine.State currentState = StateMachine.Instance.currentState;
		// DownloadAll opens the screen and every other state closes it, and each guard makes
		// repeated state events harmless.
		switch(currentState)
		{
			case StateMachine.State.DownloadAll:
				Open();
			break;
			
			default:
				Close();
			break;
		}
	}

	// Open

	public void Open()
	{
		if (isOpened)
        {
			return;
        }

        // Pushed before the fade so the back button reaches OnBack even while the screen is still
        // fading in.
        BackButtonController.instance.Push (this);
		AnalyticsController.instance.TrackScreen ("Download All");
		
		LeanTween.cancel(content);
		content.SetActive(true);
		LeanTween.alphaCanvas(canvasGroup, 1.0f, speed).setEase(ease).setOnComplete(OnOpen);
	}
	
	private void OnOpen()
	{
		isOpened = true;

		// Checks the bundle list first, so when nothing is missing the screen reports completion
		// at once without starting any download.
		bool hasDownloads = AssetBundleDownloadManager.instance.HasDownloads ( AssetLoader.instance.assetBundles );
		if (hasDownloads) 
		{
			// The error handler is attached only when downloads start, and HandleClosed detaches
			// it.
			AssetBundleDownloadManager.instance.EventDownloadFailed += OnDownloadError;
			
			// The returned progress object is what Update polls each frame from now on.
			progress = AssetBundleDownloadManager.instance.StartPreloading ( AssetLoader.instance.assetBundles, true );
			DispatchOnDownloadAllStart();
		} 
		else 
		{
			DispatchOnDownloadAllCompleted();
		}
	}

	private void OnDownloadError(AssetBundleDownloader download)
	{
		// Clearing progress first stops Update from dispatching progress or completion after the
		// error.
		progress = null;

		if ( AssetBundleDownloadManager.instance.IsDownloading )
		{
			// Cancel all Downloads.
			AssetBundleDownloadManager.instance.StopAllDownloads();
		}

		// The screen stays open and the state stays the same; only the error event tells listeners
		// what happened.
		DispatchOnDownloadAllError();
	}

	public void OnBack()
	{
		Close();
	}

	// Close

	public void Close()
	{
		// Content stays active from Open until HandleClosed, so a close asked for during the
		// fade-in cancels it before any download starts.
		if (!content.activeSelf)
        {
			return;
        }

        LeanTween.cancel (content);
		LeanTween.alphaCanvas(canvasGroup, 0.0f, speed).setEase(ease).setOnComplete(OnClose);
	}
	
	private void OnClose()
	{
		HandleClosed ();
        // HandleClosed runs first so downloads stop and Stopped fires before the state change,
        // which calls Close again and hits the guard. Steps back only if still in DownloadAll, so
        // a close caused by another state change does not undo it.
        if (StateMachine.Instance.IsCurrentState(StateMachine.State.DownloadAll))
        {
            StateMachine.Instance.ChangeToPreviousState ();
        }
	}

	// GoToGlobe

    public void GoToGlobe()
    {
        // Unlike Close, this guard passes only after the fade-in has completed and OnOpen has run.
        if (!isOpened)
        {
            return;
        }

        LeanTween.cancel (content);
        LeanTween.alphaCanvas(canvasGroup, 0.0f, speed).setEase(ease).setOnComplete(OnGoToGlobe);
    }

    /// <summary>
    /// Teardown happens here as in OnClose, but the state is left alone and the return is left to
    /// OnReturnToGlobe listeners.
    /// </summary>
    private void OnGoToGlobe()
    {
        HandleClosed();
		DispatchOnReturnToGlobe ();
    }

	
	private void HandleClosed()
	{
		content.SetActive(false);
		isOpened = false;

		// Pairs with the Push in Open, so the back button no longer routes to this screen.
		BackButtonController.instance.Pop( this );

		progress = null;
		
		if ( AssetBundleDownloadManager.instance.IsDownloading )
		{
			// Cancel all Downloads.
			AssetBundleDownloadManager.instance.StopAllDownloads();
		}
		
		// Detached after stopping downloads, so a failure reported during teardown still reaches
		// OnDownloadError.
		AssetBundleDownloadManager.instance.EventDownloadFailed -= OnDownloadError;

		DispatchOnDownloadAllStopped ();
	}

	private void Reset()
	{
		LeanTween.cancel (content);

		canvasGroup.alpha	= 0;
		content.SetActive(false);
		isOpened 			= false;
	}

	private void Update()
	{
		if (progress != null) 
		{
            // A NaN progress value is skipped, so no event fires until a real number appears.
            if (float.IsNaN(progress.progress))
            {
				return;
            }

            // For example, 0.4 dispatches a progress event every frame, and 1.0 dispatches
            // completion once, because progress is then cleared.
            if ( progress.progress >= 1.0f)
			{
				DispatchOnDownloadAllCompleted();
				progress = null;
			}
			else
			{
				DispatchOnDownloadAllProgress();
			}
		}
	}

	private void DispatchOnDownloadAllProgress()
	{
		if (OnDownloadAllProgress != null) {
			OnDownloadAllProgress( progress );
		}
	}

	private void DispatchOnDownloadAllStart()
	{
		if (OnDownloadAllStarted != null) {
			OnDownloadAllStarted();
		}
	}

	private void DispatchOnDownloadAllCompleted()
	{
		if (OnDownloadAllCompleted != null) {
			OnDownloadAllCompleted();
		}
	}

	private void DispatchOnDownloadAllStopped()
	{
		if (OnDownloadAllStopped != null) {
			OnDownloadAllStopped();
		}
	}

	private void DispatchOnDownloadAllError()
	{
		if (OnDownloadAllError != null) {
			OnDownloadAllError();
		}
	}

	private void DispatchOnReturnToGlobe()
	{
		if (OnReturnToGlobe != null) {
			OnReturnToGlobe();
		}
	}
}
