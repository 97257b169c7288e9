using System.IO;
using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class ExplorationJobs : JobTest
    {
        // Without AR a hold on the model moves it where the finger leaves it (the tutorial's
        // first step); with the screen reader on, the toolbar's reposition button starts the same move,
        // and with the reader off the next toolbar drops the button.
        [Fact]
        public void ScreenReaderAddsTheRepositionButton()
        {
            string[] shown = Launch("wait 4", "tap AgreeButton", "wait 8", "touch 540 1100", "wait 1.5", "show", "move 800 600",
                "release", "wait 1", "show");
            Assert.Contains("state: ArtefactRepositionNoAR (previous ArtefactExploration); tutorial: RepositionArtefactFinish", shown[0]);
            Assert.Contains("state: ArtefactExploration (previous ArtefactRepositionNoAR); tutorial: RoateScaleArtefact", shown[1]);
            Vector3 spot = Camera.main.WorldToScreenPoint(Find<ArtefactLoader>().transform.parent.position);
            Assert.Equal(800f, spot.x, 0);
            Assert.Equal(600f, spot.y, 0);

            shown = Launch("reader on", "wait 6", "tap SkipTutorialButton", "answer Skip", "wait 1", "show", "tap RepositionButton",
                "wait 1", "show", "reader off", "touch 300 700", "release", "wait 1", "show");
            Assert.Contains("RepositionButton \"Move\"", shown[0]);
            Assert.Contains("state: ArtefactRepositionNoAR", shown[1]);
            Assert.DoesNotContain("TorchButton", shown[1]);
            Assert.Contains("state: ArtefactExploration (previous ArtefactRepositionNoAR)", shown[2]);
            Assert.Contains("TorchButton", shown[2]);
            Assert.DoesNotContain("RepositionButton", shown[2]);
        }

        // Hotspots answer only under the torch, to a tap or to their screen-reader button;
        // each is recorded, listed in the synopsis, and the restore hotspot offers "restore all".
        [Fact]
        public void TorchRevealsHotspotsThatAreRecordedAndListed()
        {
            string[] shown = Launch("reader on", Explore, "tap coffin_text", "tap TorchButton", "tap coffin_text",
                "tap See it restored", "wait 2", "tap RestoreAllButton", "tap InfoButton", "wait 1", "show");
            Assert.Contains("HotspotsCountPortrait: 2 of 3 found", shown[0]);
            Assert.Contains("HotspotLabel: See it restored", shown[0]);
            Assert.Contains("\"Restored: on\"", shown[0]);
            Assert.Equal(1f, Find<TexturePainter>().GetComponentInChildren<Renderer>().material.GetFloat("_Restore"));
            Assert.Contains("\"_visitedHotspots\":[\"coffin_text\",\"coffin_restore\"]", PlayerPrefs.GetString("userHistory"));
        }

        // A zoom hotspot's screen-reader button has its own icon and label.
        [Fact]
        public void ScreenReaderButtonOfAZoomHotspotHasItsIconAndLabel()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            string[] shown = Launch("reader on", "wait 4", "tap Heart Scarab", "tap Heart Scarab", "wait 6", "tap CardCloseButton",
                "wait 1", "tap TorchButton", "wait 1", "show");
            Assert.Contains("Icon \"Look closer\"", shown[0]);
            Assert.Contains(Object.FindObjectsOfType<AccessibleHotspotItem>(), i => i.icon.GetComponent<UnityEngine.UI.Image>().sprite == i.zoomIcon);
        }

        // The title card and the synopsis show the artefact's fields, and the synopsis opens
        // the museum's and the civilisations' pages.
        [Fact]
        public void TitleCardAndSynopsisShowTheArtefact()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            string[] shown = Launch("wait 4", "tap InfoTitle", "wait 1", "show", "tap CardSynopsisButton", "wait 1", "show",
                "tap MuseumButton", "tap CivilisationsButton");
            Assert.Contains("CardChapter: Life and Death on the Nile", shown[0]);
            Assert.Contains("CardDate: Date: c. 1000 BC", shown[0]);
            Assert.Contains("CardCountPortrait: 1 of 2", shown[0]);
            Assert.Contains("SynOrigin: From: Thebes, Egypt", shown[1]);
            Assert.Contains("SynMaterialsPortrait: Made of: Wood, plaster, pigment", shown[1]);
            Assert.Contains("MuseumButton \"Nile Valley Museum\"", shown[1]);
            Assert.Equal(new[] { "https://example.org/nile-valley-museum", "https://example.org/civilisations" }, Host.OpenedURLs);
        }

        // A photo is taken and saved (not without the storage permission), in the device's
        // orientation once it turns; its thumbnail opens full screen, and close steps back to the
        // camera and then to the artefact.
        [Fact]
        public void PhotoIsSavedAndShownFullScreen()
        {
            string[] shown = Launch(Explore, "tap CameraButton", "device storage denied", "tap CaptureButton", "wait 1", "show",
                "device storage granted", "rotate", "tap CaptureButton", "wait 1", "show", "tap PhotoSavedButton",
                "wait 1", "show", "tap CameraCloseButton", "wait 1", "tap CameraCloseButton", "wait 1", "show");
            Assert.DoesNotContain("PhotoSavedButton", shown[0]);
            Assert.Contains("PhotoSavedButton \"Photo saved\"", shown[1]);
            Assert.DoesNotContain("CaptureButton", shown[2]);
            Assert.Contains("state: ArtefactExploration (previous Camera)", shown[3]);
            Assert.True(File.Exists(Assert.Single(Host.SavedPhotos)));
            byte[] png = File.ReadAllBytes(Host.SavedPhotos[0]);
            Assert.Equal((960, 540), (png[18] << 8 | png[19], png[22] << 8 | png[23]));
        }

        // A video hotspot opens the video screen playing; a tap on it pauses it and shows the
        // play icon without triggering the hotspot again, and back closes it.
        [Fact]
        public void VideoPlaysAndATapPausesIt()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            string[] shown = Launch("wait 4", "tap Terracotta Archer", "tap Terracotta Archer", "wait 6", "tap TorchButton",
                "tap warrior_video", "wait 0.5", "show", "wait 2", "tap warrior_video", "wait 0.5", "show", "back", "wait 1", "show");
            Assert.Contains("state: Video", shown[0]);
            Assert.Contains("VideoPauseIcon: Pause", shown[0]);
            Assert.Contains("VideoPlayIcon: Play", shown[1]);
            Assert.Single(Host.Analytics, e => e.Contains("id=warrior_video"));
            Assert.Contains("state: ArtefactExploration (previous Video)", shown[2]);
            Assert.DoesNotContain("VideoCloseButton", shown[2]);
        }
    }
}
