/*
 * Drives one marker on the globe: InitWithData colours it by visit status, places it on the sphere
 * and collapses its container to zero. Show and Hide grow or shrink the container, and ShowPin and
 * HidePin switch the pin, loading the thumbnail the first time it is shown. The globe calls
 * UpdatePin each frame for the focused marker, which combines a facing factor with the tweenScale
 * animated by ShowPin.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using DG.Tweening.Core;
using DG.Tweening;
using DG.Tweening.Plugins.Options;

public class GlobeLocation : MonoBehaviour {
    public Color colorVisited;
    public Color colorNew;
    public Transform container;
    public GameObject pulse;
    public GameObject pin;
    public GameObject circle;
    public SpriteRenderer thumbnail;
    public SpriteRenderer[] markers;
    public Collider hitCollider;

    /// <summary>
    /// Pin scale captured in InitWithData before any tween, used as the full size in UpdatePin.
    /// </summary>
    private Vector3 _pinScale;
    /// <summary>
    /// Full container size captured before the container is zeroed; Show tweens back to it.
    /// </summary>
    private Vector3 _containerScale;
    private bool _loadedThumbnail;

    public ArtefactData artefactData {
        get;
        private set;
    }
    public LocationData locationData {
        get;
        private set;
    }
    public Vector3 startScale {
        get;
        private set;
    }
    public bool IsShowing {
        get;
        private set;
    }
    /// <summary>
    /// Factor from 0 to 1 animated by ShowPin and multiplied into the pin scale in UpdatePin.
    /// </summary>
    public float tweenScale {
        get;
        set;
    }

    protected void Awake() {
        // Replaces any inspector value of colorNew with the app's key colour.
        colorNew = AppColors.GetKeyColor();
        // Captured before the globe rescales markers, since the globe multiplies this value.
        startScale = transform.localScale;
    }

    protected void OnDestroy() {
        if (container != null) {
            // Kills container tweens so none keeps running on a destroyed transform.
            container.DOKill();
        }
    }

    public void InitWithData(ArtefactData ad, float radius) {
        _loadedThumbnail = false;
        _pinScale = pin.transform.localScale;

        bool hasVisited = UserProgress.instance.HasVisitedArtefact(ad.id);

        pin.gameObject.SetActive(false);
        // The pulse marks artefacts not yet visited.
        pulse.gameObject.SetActive(!hasVisited);

        for (int i = 0, n = markers.Length; i < n; ++i) {
            SpriteRenderer marker = markers[i];
            if (marker != null) {
                marker.color = (hasVisited) ? colorVisited : colorNew;
            }
        }

        artefactData = ad;
        locationData = ad.locationData;
        // Unvisited markers sit 0.002 above the surface.
        PositionOnGlobe(radius, !hasVisited);

        // The capture must come before zeroing, or Show would tween to zero.
        _containerScale = container.localScale;
        container.localScale = new Vector3(0f, 0f, 0f);
    }

    /// <summary>
    /// Turns the loaded texture into a sprite pivoted at its centre; the flag is set only on
    /// success, so a failed load is tried again on the next ShowPin.
    /// </summary>
    private IEnumerator LoadThumbnail(string id) {
        AssetBundleLoadAssetOperation op =
            AssetBundleManager.LoadAssetAsync("data/thumbnails",
                "thumbnail_" + id,
                typeof(Texture2D));

        yield return op;

        if (op != null && op.IsDone() && thumbnail != null) {
            Texture2D t = op.GetAsset<Texture2D>();

            if (t == null)
                yield break;

            thumbnail.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            _loadedThumbnail = true;
        }
    }

    public void Show() {
        // Restarts from zero each time so the marker always grows in.
        container.localScale = new Vector3(0f, 0f, 0f);
        container.DOKill();
        container.DOScale(_containerScale, 0.2f).SetEase(Ease.OutQuad);
    }

    public void Hide() {
        container.DOKill();
        container.DOScale(new Vector3(0f, 0f, 0f), 0.2f);
    }

    public void ShowPin(float delay) {
        if (IsShowing) {
            return;
        }

        IsShowing = true;

        // Thumbnails load lazily, only for an id that is not empty.
        if (!string.IsNullOrEmpty(artefactData.id) && !_loadedThumbnail) {
            StartCoroutine(LoadThumbnail(artefactData.id));
        }

        tweenScale = 0f;

        // Kills any earlier tween with this id so restarting ShowPin leaves one tween writing
        // tweenScale.
        DOTween.Kill(pin.transform);

        DOTween.To(() => tweenScale, (x) => tweenScale = x, 1.0f, 0.3f).SetEase(Ease.OutQuad).SetDelay(delay).SetId(pin.transform);

        pin.SetActive(true);
    }

    public void HidePin(bool force) {
        if (!IsShowing) {
            return;
        }

        if (force) {
            // The forced path switches the pin off at once; the other path only shrinks it.
            OnHideComplete();
        } else {
            Transform t = pin.transform;

            t.DOKill();
            t.DOScale(new Vector3(0f, 0f, 0f), 0.3f).SetEase(Ease.InQuad);
        }

        IsShowing = false;
    }

    void OnHideComplete() {
        pin.SetActive(false);
    }

    private void PositionOnGlobe(float radius, bool isNew) {
        Vector3 pos = GlobeUtils.GetLocalGlobePosition(locationData, isNew ? (radius + 0.002f) : radius);

        transform.localPosition = pos;
        // Turns the marker so its local up is the outward normal, which the globe's occlusion test
        // and UpdatePin rely on.
        transform.localRotation = Quaternion.FromToRotation(Vector3.up, pos.normalized);
    }

    public void UpdatePin(Vector3 forward, Vector3 center) {
        pin.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        // The dot is 1 for a pin straight toward the camera from the centre and 0 at the globe's
        // edge; InverseLerp makes 0.3 give t 0.5, values up to 0.2 give 0, and values from 0.4
        // give full size.
        float dot = Vector3.Dot(-forward, (pin.transform.position - center).normalized);
        float t = Mathf.InverseLerp(0.2f, 0.4f, dot);
        pin.transform.localScale = (_pinScale * t) * tweenScale;
    }
}
