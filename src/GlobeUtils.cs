using UnityEngine;

public static class GlobeUtils {
    public static Vector3 GetLocalGlobePosition(LocationData locationData, float radius) {
        // The point on a sphere of the given radius, starting from local +Z before rotation.
        return GetLocalOrientation(locationData) * new Vector3(0f, 0f, radius);
    }

    public static Quaternion GetLocalOrientation(LocationData locationData) {
        // Longitude turns about the vertical axis and latitude tilts about the horizontal.
        Quaternion longRot = Quaternion.AngleAxis(locationData.longitude, -Vector3.up);
        Quaternion latRot = Quaternion.AngleAxis(locationData.latitude, -Vector3.right);

        return longRot * latRot;
    }
}
