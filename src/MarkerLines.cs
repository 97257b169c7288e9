using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Arcs over the globe joining one theme's markers in order, drawn by a LineRenderer on an object
/// at the globe's centre (local positions, so the lines turn with the globe); fades in and out.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class MarkerLines : MonoBehaviour
{
    private const int SEGMENTS = 24;

    [SerializeField]
    private float _width = 0.004f;

    private LineRenderer _line;
    private float _alpha;

    void Awake()
    {
        _line = GetComponent<LineRenderer>();
        SetWidthScale(1f);
        SetAlpha(0f);
    }

    public void Show(float time = 0f)
    {
        Fade(1f, time);
    }

    public void Hide(float time)
    {
        Fade(0f, time);
    }

    public void SetWidthScale(float scale)
    {
        _line.widthMultiplier = _width * scale;
    }

    public void DrawLines(List<GlobeLocation> locations, float radius)
    {
        int n = locations.Count;
        _line.positionCount = n > 1 ? (n - 1) * SEGMENTS + 1 : 0;

        for (int i = 0; i < n - 1; i++)
        {
            Vector3 from = GlobeUtils.GetLocalGlobePosition(locations[i].locationData, radius);
            Vector3 to = GlobeUtils.GetLocalGlobePosition(locations[i + 1].locationData, radius);

            // Both ends lie on the sphere, so the slerp between them follows its surface.
            for (int s = 0; s <= SEGMENTS; s++)
            {
                _line.SetPosition(i * SEGMENTS + s, Vector3.Slerp(from, to, (float)s / SEGMENTS));
            }
        }
    }

    void Fade(float to, float time)
    {
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, _alpha, to, time).setOnUpdate(SetAlpha);
    }

    void SetAlpha(float alpha)
    {
        _alpha = alpha;
        Color color = _line.material.color;
        color.a = alpha;
        _line.material.color = color;
    }
}
