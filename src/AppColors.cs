/*
 * Parses two fixed HTML hex strings into Unity Colors on every call, and returns gray if a string
 * fails to parse.
 */
using UnityEngine;

public static class AppColors {

    static string keyColorHex = "#C69440";
    static string secondaryColorHex = "#d4d4d4";

    public static Color GetKeyColor() {
        Color result = Color.gray;
        // On failure TryParseHtmlString returns false, and the explicit gray is returned instead
        // of whatever it wrote to result.
        if (ColorUtility.TryParseHtmlString(keyColorHex, out result)) {
            return result;
        }
        return Color.gray;
    }

    public static Color GetSecondaryColor() {
        Color result = Color.gray;
        if (ColorUtility.TryParseHtmlString(secondaryColorHex, out result)) {
            return result;
        }
        return Color.gray;
    }
}
