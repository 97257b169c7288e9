using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class OnboardingJobs : JobTest
    {
        // After the intro the terms open on first launch, with nothing loaded or speaking behind
        // them; Disagree quits, back leaves them open, Agree is stored and starts the tutorial, and the
        // next launch goes past them.
        [Fact]
        public void TermsOpenAfterIntroUntilAgreed()
        {
            string[] shown = Launch("wait 2", "show", "wait 2", "show", "tap DisagreeButton");
            Assert.Contains("IntroPlaceholder", shown[0]);
            Assert.DoesNotContain("AgreeButton", shown[0]);
            Assert.Contains("state: OnBoarding (previous Off); tutorial: not started", shown[1]);
            Assert.Contains("AgreeButton \"Agree\"", shown[1]);
            Assert.DoesNotContain("IntroPlaceholder", shown[1]);
            Assert.DoesNotContain("sounds:", shown[1]);
            Assert.Null(Find<Artefact>());
            Assert.True(Host.QuitRequested);

            shown = Launch("wait 4", "back", "wait 1", "tap AgreeButton", "wait 4", "show");
            Assert.Equal(1, PlayerPrefs.GetInt("AgreedTsAndCs"));
            Assert.Contains("tutorial: RepositionArtefactStart", shown[0]);
            Assert.Contains("TutorialTip:", shown[0]);

            shown = Launch("wait 4", "show");
            Assert.DoesNotContain("AgreeButton", shown[0]);
            Assert.DoesNotContain("screen TermsAndConditions", Host.Analytics);
        }

        // The AR toggle is hidden without the camera; turning AR on checks ARCore (installing
        // it first here) and stores it; a device without ARCore keeps AR off.
        [Fact]
        public void ArToggleChecksArCoreBeforeTurningArOn()
        {
            string[] shown = Launch(Explore, "device camera denied", "tap SettingsButton", "wait 1", "show",
                "tap SettingsCloseButton", "wait 1", "device camera granted", "device arcore SupportedNotInstalled",
                "tap SettingsButton", "wait 1", "tap ARToggle", "wait 1", "show",
                "tap ARToggle", "wait 1", "device arcore UnsupportedDeviceNotCapable", "tap ARToggle", "wait 1", "show");
            Assert.DoesNotContain("ARToggle", shown[0]);
            Assert.Contains("ARToggle [on] \"AR: on\"", shown[1]);
            Assert.Contains("\"AR: off\"", shown[2]);
            Assert.Equal(0, PlayerPrefs.GetInt("AREnabled"));
        }

        // The camera permission is asked and the answer comes back; the phone's settings open
        // at the app's page.
        [Fact]
        public void CameraPermissionIsAskedAndAppSettingsOpen()
        {
            Launch(Explore, "device camera denied", "device camera deny", "tap SettingsButton", "tap AskCameraButton", "wait 0.5",
                "tap PhoneSettingsButton", "device camera allow", "tap AskCameraButton", "wait 0.5");
            Assert.Equal(new[] { "[Log] AskCameraPermissions NOT GRANTED", "[Log] AskCameraPermissions GRANTED" },
                Host.Logs.Where(l => l.EndsWith("GRANTED")));
            Assert.Equal(new[] { "android.settings.APPLICATION_DETAILS_SETTINGS package:com.example.museum" }, Host.SettingsIntents);
        }

        // Skip asks first; restarted from the settings with AR, the tutorial moves on by its
        // timers and by what the user does, with a tip and a voice-over per step.
        [Fact]
        public void TutorialWalksItsStepsWithTipsAndVoiceOver()
        {
            Prefs(("AgreedTsAndCs", 1), ("AREnabled", 1));
            string[] shown = Launch("wait 4", "tap SkipTutorialButton", "show", "answer Keep going", "wait 1", "show",
                "tap SkipTutorialButton", "answer Skip", "wait 1", "touch 540 600", "wait 1.2", "release", "wait 5", "tap SettingsButton",
                "tap RestartTutorialButton", "tap SettingsCloseButton", "wait 20", "show",
                "touch 540 600", "wait 1.2", "release", "wait 1", "show"); // hold to place
            Assert.Contains("dialog: Skip the tutorial?", shown[0]);
            Assert.Contains("tutorial: FindSurfaceFinish", shown[1]);
            Assert.Contains("TutorialTip: Surface found. Tap and hold to place the artefact.", shown[2]);
            Assert.Contains("tutorial: RepositionArtefactStart", shown[3]);
            string[] voice = { "vo_Intro", "vo_FindSurfaceFinish", "vo_PlaceArtefactStart", "vo_PlaceArtefactFinish", "vo_RepositionArtefactStart" };
            var played = Host.PlayedClips.Where(c => c.StartsWith("vo_")).ToList();
            Assert.Equal(voice, played.Skip(played.LastIndexOf("vo_Intro")));
        }
    }
}
