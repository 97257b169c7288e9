// Stand-in for the ARKit plug-in (UnityEngine.XR.iOS). The app takes this path only on iOS, never in the stand-in;
// its hit test uses the same floor plane as the ARCore stand-in.
using System.Collections.Generic;
using Stubs;

namespace UnityEngine.XR.iOS
{
	public struct ARPoint
	{
		public double x, y;
	}

	public enum ARHitTestResultType
	{
		ARHitTestResultTypeFeaturePoint = 1,
		ARHitTestResultTypeHorizontalPlane = 2,
		ARHitTestResultTypeExistingPlane = 8,
		ARHitTestResultTypeExistingPlaneUsingExtent = 16
	}

	public struct ARHitTestResult
	{
		public Matrix4x4 worldTransform;
	}

	public class UnityARSessionNativeInterface
	{
		static readonly UnityARSessionNativeInterface session = new UnityARSessionNativeInterface();

		public static UnityARSessionNativeInterface GetARSessionNativeInterface()
		{
			return session;
		}

		// point is in viewport coordinates (0..1).
		public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
		{
			List<ARHitTestResult> hits = new List<ARHitTestResult>();
			Camera camera = Camera.main;
			if (Host.ArCoreTracking && camera != null && types != ARHitTestResultType.ARHitTestResultTypeFeaturePoint
				&& Host.HitFloor(camera.ViewportPointToRay(new Vector3((float)point.x, (float)point.y, 0f)), out Vector3 p))
			{
				hits.Add(new ARHitTestResult { worldTransform = new Matrix4x4 { position = p } });
			}
			return hits;
		}
	}

	public static class UnityARMatrixOps
	{
		public static Vector3 GetPosition(Matrix4x4 matrix)
		{
			return matrix.position;
		}
	}
}
