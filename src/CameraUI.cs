using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using static AllowCameraPlugin;

public class CameraUI : MonoBehaviour, IBackButtonResponder {

	/// <summary>
	/// Beyond this screen dimension, captures are made at half size in both axes.
	/// </summary>
	private const float kDownscaleSize = 1200f;

	[SerializeField]
	private GameObject _contents;

	[SerializeField]
	private RectTransform _fullscreenContainer;

	[SerializeField]
	private CanvasGroup _photoSaved;

	[SerializeField]
	private RawImage _previewImage;

	[SerializeField]
	private RawImage _fullscreenImage;

	[SerializeField]
	private Button _buttonCapture;

	[SerializeField]
	private Image _flash;

	[SerializeField]
	private AccessibleButton _labelClose;

	[SerializeField]
	private Texture2D _overlay;

	/// <summary>
	/// Owned here; Cleanup destroys it on leaving the state or when the orientation no longer
	/// matches.
	/// </summary>
	private Texture2D _captured;

	/// <summary>
	/// Update compares this with the screen size so the fullscreen preview is rescaled after a
	/// resize or rotation.
	/// </summary>
	private Vector2 _lastScreenSize;
	
	protected void Start() {
		Hide();
		ScreenshotManager.OnScreenshotSaved += HandleScreenShotSaved;
		StateMachine.OnStateChange += OnStateChange;
		ScaleUI.OnArtefactScaleStart += OnArtefactScaleStart;
		ScaleUI.OnArtefactScaleEnd += OnArtefactScaleEnd;
	}

	protected void OnDestroy() {
		ScreenshotManager.OnScreenshotSaved -= HandleScreenShotSaved;
		StateMachine.OnStateChange -= OnStateChange;
		ScaleUI.OnArtefactScaleStart -= OnArtefactScaleStart;
		ScaleUI.OnArtefactScaleEnd -= OnArtefactScaleEnd;
	}

	/// <summary>
	/// Any state other than Camera frees the capture and hides the screen, so a later entry starts
	/// with no thumbnail.
	/// </summary>
	protected void OnStateChange() {
		StateMachine.State state = StateMachine.Instance.currentState;

		switch(state) {
			case StateMachine.State.Camera:
				Show(true);
				break;
			default:
				Cleanup();
				Hide();
				break;
		}
	}

	/// <summary>
	/// Runs only while a capture exists and the preview is open; the integer comparison avoids
	/// rescaling every frame.
	/// </summary>
	protected void Update() {
		if(_captured != null && _fullscreenContainer.gameObject.activeInHierarchy) {
			if(Screen.width != (int)_lastScreenSize.x || Screen.height != (int)_lastScreenSize.y) {
				SetFullscreenScale();
				_lastScreenSize = new Vector2(Screen.width, Screen.height);
			}
		}
	}

	public void OnBack() {
		Close();
	}
	
	/// <summary>
	/// A reset (entering the state) hides the old thumbnail. Without one (after scaling), the
	/// thumbnail shows only if a capture exists. The permission callbacks are empty, so the screen
	/// opens whatever the answer.
	/// </summary>
	public void Show(bool reset = false) {
		_labelClose.m_Text = "Close";

		if(reset) {
			AnalyticsController.instance.TrackScreen("Camera");
			_buttonCapture.gameObject.SetActive(true);
			_photoSaved.gameObject.SetActive(false);
			_buttonCapture.interactable = true;
		} else {
			_buttonCapture.gameObject.SetActive(true);
			_photoSaved.gameObject.SetActive(_captured != null);
		}

		BackButtonController.instance.Push(this);
		gameObject.SetActive(true);

		if(!AndroidPermissionsManager.IsPermissionGranted("android.permission.WRITE_EXTERNAL_STORAGE")) {
			AndroidPermissionsManager.RequestPermission(new string[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, new AndroidPermissionCallback(
			grantedPermission => {},
			deniedPermission => {}
			));
		}
	}

	public void Hide() {
		BackButtonController.instance.Pop(this);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Nulling the field makes RoutineCapture build a new texture and makes Update skip rescaling.
	/// </summary>
	public void Cleanup() {
		if (_captured != null) {
			Destroy(_captured);
			_captured = null;
		}
	}

	/// <summary>
	/// While the preview is open, the capture button and thumbnail return at once and the container
	/// slides below the screen over 0.25 s before deactivating. Otherwise the app returns to its
	/// previous state.
	/// </summary>
	public void Close() {

		if(_fullscreenContainer.gameObject.activeInHierarchy) {

			AnalyticsController.instance.TrackScreen("Camera");

			_buttonCapture.gameObject.SetActive(true);
			_photoSaved.gameObject.SetActive(true);
		
			_labelClose.m_Text = "Close";

			_fullscreenContainer.DOKill();
			_fullscreenContainer.DOAnchorPosY(-_fullscreenContainer.rect.height, 0.25f).SetEase(Ease.InQuad).OnComplete(()=> {
				_fullscreenContainer.gameObject.SetActive(false);
			});

		} else {
			StateMachine.Instance.ChangeToPreviousState();
		}

	}

	public void Capture() {
		AnalyticsController.instance.TrackButton("Take Photo");
		StartCoroutine(RoutineCapture());
	}

	/// <summary>
	/// The container is placed one height below and slides up. The capture button and thumbnail
	/// hide only after it arrives.
	/// </summary>
	public void ShowFullscreen() {
		AnalyticsController.instance.TrackScreen("Photo Preview");

		_labelClose.m_Text = "Close photo";
		_fullscreenContainer.gameObject.SetActive(true);
		_fullscreenImage.texture = _previewImage.texture;
		SetFullscreenScale();

		_fullscreenContainer.DOKill();
		_fullscreenContainer.anchoredPosition = new Vector2(0, -_fullscreenContainer.rect.height);
		_fullscreenContainer.DOAnchorPosY(0, 0.25f).SetEase(Ease.OutQuad).OnComplete(()=> {
			_buttonCapture.gameObject.SetActive(false);
			_photoSaved.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Fits the container to the root canvas, then scales the native-size image so its shorter side
	/// fills the screen's shorter side. For example, a 1920×1080 root with a 960×540 capture gives
	/// a scale of 1080/540 = 2.
	/// </summary>
	private void SetFullscreenScale() {
		var rootT = _fullscreenContainer.root;
		var rect = (rootT as RectTransform).rect;
		_fullscreenContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
		_fullscreenContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
		_fullscreenImage.SetNativeSize();
		
		float scale = rect.width > rect.height ? rect.height / _captured.height : rect.width / _captured.width;
		_fullscreenImage.rectTransform.localScale = new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// The capture button stays disabled until the save callback, so repeated taps don't overlap.
	/// Waiting for the end of frame lets the capture read a finished frame.
	/// </summary>
	IEnumerator RoutineCapture() {
		_photoSaved.gameObject.SetActive(false);
		_buttonCapture.interactable = false;

		Artefact artefact = FindObjectOfType<Artefact>();

		AudioManager.instance.PlaySFX("takePhoto");

		yield return new WaitForEndOfFrame();

		// The texture is reused across captures while on this screen, and made again when the
		// device has turned since, so it keeps the screen's orientation.
		if(_captured == null || (_captured.width > _captured.height) != (Screen.width > Screen.height)) {
			Cleanup();
			// A 1080×1920 screen exceeds 1200 in height, so size becomes 2 and the texture is
			// 540×960.
			int size = 1;
			if(Screen.width > kDownscaleSize || Screen.height > kDownscaleSize) {
				size = 2;
			}

			_captured = new Texture2D(Screen.width/size, Screen.height/size, TextureFormat.RGB24, false);
		}

		var overlay = artefact != null && artefact.copyrightOverlay != null ? artefact.copyrightOverlay : _overlay;
		ARScreenCapture.instance.Capture(_captured, HandleCaptured, overlay);
	}

	/// <summary>
	/// Waits one frame, then sets the flash fully white and fades it out over 0.8 s.
	/// </summary>
	IEnumerator RoutinePostCapture() {
		yield return null;		
		_contents.SetActive(true);
			_flash.color = new Color(1,1,1,1);
			LeanTween.cancel(_flash.gameObject);
			LeanTween.alpha(_flash.GetComponent<RectTransform>(), 0, 0.8f).setEaseOutSine();
	}

	void HandleCaptured() {
		StartCoroutine(RoutinePostCapture());

		ArtefactData art = AssetLoader.instance.current;

		// The current artefact's title becomes part of the saved file's name.
		ScreenshotManager.SaveScreenshotFile(_captured, art.title, "EVLEDEX Civilisations", "png");
	}

	/// <summary>
	/// Capture is re-enabled even when saving failed. The thumbnail updates only when the returned
	/// path exists. The shorter side is 120, so a 960×540 capture gives 213.3×120.
	/// </summary>
	void HandleScreenShotSaved(string path) {

		_buttonCapture.interactable = true;

		if(!string.IsNullOrEmpty(path) && File.Exists(path)) {
			_previewImage.texture = _captured;

			var rt = _previewImage.GetComponent<RectTransform>();
			if(_captured.width > _captured.height) {
				float aspect = (float)_captured.width / (float)_captured.height;
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,120*aspect);
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120);
			} else {
				float aspect = (float)_captured.height / (float)_captured.width;
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 120);
				rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120*aspect);
			}

			_photoSaved.alpha = 0;
			_photoSaved.gameObject.SetActive(true);
			LeanTween.cancel(_photoSaved.gameObject);
			LeanTween.alphaCanvas(_photoSaved, 1, 0.3f).setEaseOutQuad();
		}
	}

	/// <summary>
	/// Re-shows without a reset, so an existing thumbnail stays visible after scaling.
	/// </summary>
	void OnArtefactScaleEnd() {
		if(StateMachine.Instance.currentState == StateMachine.State.Camera) {
			Show();
		}
	}

	void OnArtefactScaleStart() {
		Hide();
	}
}
