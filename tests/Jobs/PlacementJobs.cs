using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class PlacementJobs : JobTest
    {
        // A launch with AR saved on checks ARCore and waits for a floor touch; resuming restarts
        // surface detection until tracking is back; the floor found, a touch previews the model and
        // holding places it on the floor (the globe, whose screen then opens). A failed check turns AR off.
        [Fact]
        public void ArPlacementAfterResumeFindsTheFloorAndHoldPlaces()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1), ("AREnabled", 1));
            string[] shown = Launch("wait 4", "show", "touch 540 600", "release", "wait 1", "pause", "resume", "show", "wait 1", "show",
                "touch 540 600", "wait 0.5", "show", "wait 1", "release", "wait 1", "show");
            Assert.Contains("state: SurfaceDetected", shown[0]);
            Assert.Contains("state: SurfaceDetection", shown[1]);
            Assert.Contains("state: SurfaceDetected", shown[2]);
            Assert.Contains("state: ArtefactPreview", shown[3]);
            Assert.Contains("state: Navigation", shown[4]);
            Assert.Equal(-1.2f, Find<Artefact>().GetBounds().min.y, 3);
            // A hold on the floor beside the globe starts a reposition, though the floor has a collider.
            Transform floor = new GameObject("Floor").AddComponent<BoxCollider>().transform;
            (floor.position, floor.localScale) = (new Vector3(0f, -1.25f, 0f), new Vector3(20f, 0.1f, 20f));
            Host.TouchDown(540, 300);
            Host.RunSeconds(1.5f);
            Assert.Equal(StateMachine.State.ArtefactReposition, StateMachine.Instance.currentState);
            Launch("device arcore UnsupportedDeviceNotCapable", "wait 1");
            Assert.Equal(0, PlayerPrefs.GetInt("AREnabled"));
        }

        // A pinch and the +, − and original-size buttons scale the model and its label; the
        // ruler has a line per step, and the original-size mark sits at scale 1 (of 0.5 to 2).
        [Fact]
        public void PinchAndButtonsScaleTheArtefact()
        {
            string[] shown = Launch(Explore, "pinch 1.5", "show", "tap ScalePlusButton", "show",
                "tap OriginalSizeButton", "show", "tap ScaleMinusButton", "show");
            Assert.Equal(new[] { "1.50x", "1.60x", "1.00x", "0.90x" }, shown.Select(s => s.Split("ScaleLabel: ")[1].Substring(0, 5)));
            Assert.Equal(0.9f, Find<Artefact>().transform.localScale.x, 3);
            Assert.Equal(6, Find<ScaleUI>().background.transform.childCount);
            Assert.Equal(190f, Find<ScaleUI>().originalSizeMark.anchoredPosition.x, 3);
        }

        // The artefact-creator scene puts its artefact in exploration with every hotspot
        // shown, and its scale buttons set the label.
        [Fact]
        public void CreatorSceneShowsHotspotsAndScales()
        {
            string[] shown = LaunchCreator("wait 1", "tap ScalePlusButton", "show");
            Assert.Contains("state: ArtefactExploration", shown[0]);
            Assert.Contains("ScaleLabel: 1.10x", shown[0]);
            Assert.DoesNotContain("[Error]", shown[0]);
            Assert.Equal(3, Find<Artefact>().GetComponentsInChildren<Hotspot>().Count(h => h.GetComponent<Renderer>().enabled));
        }
    }
}
