using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class SettingsJobs : JobTest
    {
        // The settings toggles store their options, and the terms and the website open
        // from there.
        [Fact]
        public void SettingsTogglesStoreOptionsAndOpenPages()
        {
            string[] shown = Launch(Explore, "tap SettingsButton", "tap AutoDownloadNeverToggle", "tap GlobeAxisToggle",
                "tap VoiceOverToggle", "wait 1", "show", "tap WebsiteButton", "tap TermsButton", "wait 1", "show");
            Assert.Contains("AutoDownloadWiFiToggle [off]", shown[0]);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { PlayerPrefs.GetInt("AutoDownloadOption"), PlayerPrefs.GetInt("GlobeAxisEnabled"),
                PlayerPrefs.GetInt("VoiceOverEnabled") });
            Assert.Equal(new[] { "https://example.org/museum-app" }, Host.OpenedURLs);
            Assert.Contains("state: TermsAndConditions", shown[1]);
            Assert.Contains("TermsCloseButton", shown[1]);
            Assert.DoesNotContain("AgreeButton", shown[1]);
        }

        // Download all fails offline and goes back; online it shows its progress, completes
        // and returns to the globe.
        [Fact]
        public void DownloadAllShowsErrorProgressAndCompletion()
        {
            Prefs(("AutoDownloadOption", 0));
            string[] shown = Launch(Explore, "tap SettingsButton", "device network none", "tap DownloadAllButton", "wait 1", "show",
                "tap DownloadBackButton", "wait 1", "show", "device network wifi", "tap DownloadAllButton", "wait 0.3", "show",
                "wait 3", "show", "tap GoToGlobeButton", "wait 2", "show");
            Assert.Contains("DownloadError: The download failed", shown[0]);
            Assert.Contains("state: Settings (previous DownloadAll)", shown[1]);
            Assert.Matches("DownloadProgress: [1-9][0-9]?%", shown[2]);
            Assert.Contains("DownloadCompleted: All artefacts downloaded", shown[3]);
            Assert.Contains("bundles: 9 Available", shown[3]);
            Assert.Contains("state: Navigation", shown[4]);
        }

        // The credits open from the settings and close back to them; back then closes the
        // settings to the artefact; with AR, a resume restarts detection and the credits stay shut.
        [Fact]
        public void CreditsOpenAndClose()
        {
            string[] shown = Launch(Explore, "tap SettingsButton", "tap CreditsButton", "wait 1", "show", "tap CreditsCloseButton", "wait 1", "show",
                "back", "wait 1", "show", "tap SettingsButton", "tap ARToggle", "wait 1", "tap CreditsButton", "wait 1", "pause", "resume",
                "wait 1", "show");
            Assert.Contains("CreditsPortrait: Credits: made by the museum team", shown[0]);
            Assert.Contains("state: Settings (previous Credits)", shown[1]);
            Assert.DoesNotContain("CreditsPortrait", shown[1]);
            Assert.Contains("state: ArtefactExploration (previous Settings)", shown[2]);
            Assert.Contains("state: SurfaceDetected", shown[3]);
            Assert.DoesNotContain("CreditsPortrait", shown[3]);
        }

        // A visited artefact is remembered by the next launch (its marker and its "new"
        // label), and restarting from the settings clears the progress.
        [Fact]
        public void ProgressIsSavedReloadedAndCleared()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            Launch("wait 4", "tap InfoTitle", "wait 1");
            string[] shown = Launch("wait 4", "show");
            Assert.Contains("Painted Coffin of a Priestess (visited)", shown[0]);
            Assert.Contains("Heart Scarab (new)", shown[0]);
            Assert.DoesNotContain("InfoNew", shown[0]);

            Launch("wait 4", "tap InfoTitle", "wait 6", "tap SettingsButton", "tap RestartButton", "answer Start again", "wait 1");
            Assert.Contains("\"_visitedArtefacts\":[]", PlayerPrefs.GetString("userHistory"));
        }
    }
}
