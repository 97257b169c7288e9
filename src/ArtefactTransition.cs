using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the loaded model, its x-ray look and its shadow in and out; the values are written to the
/// materials whenever they are applied.
/// </summary>
public class ArtefactTransition : MonoBehaviour
{
    public float fade;
    public float shadowFade;
    public float xray;
    public bool previewMode;

    public float duration = 0.5f;
    /// <summary>
    /// How far below its place the model starts when it rises in.
    /// </summary>
    public float riseHeight = 0.1f;
    public LeanTweenType ease = LeanTweenType.easeInOutQuad;

    Artefact artefact;
    Material shadowMaterial;
    List<Material> materials = new List<Material>();

    void Awake()
    {
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
    }

    void OnDestroy()
    {
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
    }

    void OnArtefactLoaded(Artefact a)
    {
        artefact = a;
    }

    public void SetShadowMaterial(Material material)
    {
        shadowMaterial = material;
    }

    /// <summary>
    /// Binds the materials of the model loaded last, hidden parts included.
    /// </summary>
    public void Init()
    {
        LeanTween.cancel(gameObject);
        materials.Clear();
        foreach (Renderer r in artefact.GetComponentsInChildren<Renderer>(true))
        {
            materials.Add(r.material);
        }
        Apply();
    }

    public void PreviewMode()
    {
        if (previewMode) { return; }
        LeanTween.cancel(gameObject);
        previewMode = true;
        fade = 1f;
        xray = 1f;
        shadowFade = 0f;
        Apply();
    }

    public void TransitionInToPreview()
    {
        previewMode = true;
        Tween(1f, 1f, 0f);
    }

    /// <summary>
    /// Applies the values as they are, so the model appears with the start values set before.
    /// </summary>
    public void Show()
    {
        Apply();
    }

    public void TransitionIn()
    {
        previewMode = false;
        Tween(1f, 0f, 1f);
    }

    /// <summary>
    /// The model rises from riseHeight below its place; its own tween, so the fades run on.
    /// </summary>
    public void TransitionUp()
    {
        Transform model = artefact.transform;
        Vector3 end = model.localPosition;
        model.localPosition = end - Vector3.up * riseHeight;
        LeanTween.value(model.gameObject, -riseHeight, 0f, duration).setEase(ease).setOnUpdate((float v) =>
        {
            if (model != null)
            {
                model.localPosition = end + Vector3.up * v;
            }
        });
    }

    /// <summary>
    /// Returns the time the fade takes.
    /// </summary>
    public float TransitionOut()
    {
        Tween(0f, xray, 0f);
        return duration;
    }

    void Tween(float fadeTo, float xrayTo, float shadowFadeTo)
    {
        float fadeFrom = fade;
        float xrayFrom = xray;
        float shadowFadeFrom = shadowFade;
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, 0f, 1f, duration).setEase(ease).setOnUpdate((float t) =>
        {
            fade = Mathf.Lerp(fadeFrom, fadeTo, t);
            xray = Mathf.Lerp(xrayFrom, xrayTo, t);
            shadowFade = Mathf.Lerp(shadowFadeFrom, shadowFadeTo, t);
            Apply();
        });
    }

    void Apply()
    {
        foreach (Material m in materials)
        {
            m.SetFloat("_Fade", fade);
            m.SetFloat("_XRay", xray);
        }
        shadowMaterial.SetFloat("_Fade", shadowFade);
    }
}
