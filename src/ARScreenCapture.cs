using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Photos of the AR view: the rendered screen scaled down to the target texture, with an overlay
/// (a copyright notice) blended over its bottom-left corner.
/// </summary>
public class ARScreenCapture : Singleton<ARScreenCapture>
{
    public void Capture(Texture2D target, Action done, Texture2D overlay)
    {
        StartCoroutine(RoutineCapture(target, done, overlay));
    }

    IEnumerator RoutineCapture(Texture2D target, Action done, Texture2D overlay)
    {
        // The screen is only complete once the frame has rendered.
        yield return new WaitForEndOfFrame();

        int w = Screen.width;
        int h = Screen.height;
        Texture2D screen = new Texture2D(w, h);
        screen.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        Color[] source = screen.GetPixels();
        Destroy(screen);

        int tw = target.width;
        int th = target.height;
        Color[] pixels = new Color[tw * th];
        for (int y = 0; y < th; y++)
        {
            for (int x = 0; x < tw; x++)
            {
                // Nearest screen pixel; rows run bottom to top.
                Color c = source[y * h / th * w + x * w / tw];
                if (overlay != null && x < overlay.width && y < overlay.height)
                {
                    Color o = overlay.GetPixel(x, y);
                    c = Color.Lerp(c, o, o.a);
                }
                pixels[y * tw + x] = c;
            }
        }

        target.SetPixels(pixels);
        target.Apply();
        done();
    }
}
