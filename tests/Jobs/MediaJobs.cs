using System.Linq;
using Stubs;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class MediaJobs : JobTest
    {
        // Each artefact has its music, faded in as the last one fades out, and coming back to one resumes it where it
        // was left; sound off mutes the mixer's groups and on restores them.
        [Fact]
        public void MusicFollowsTheArtefactAndSoundCanBeMuted()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            Launch("wait 4", "tap InfoTitle", "wait 6", "tap GlobeButton", "wait 3", "tap InfoTitle", "wait 1");
            AudioSource[] playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null).ToArray();
            AudioSource coffin = playing.Single(s => s.clip.name == "music_egyptian_coffin");
            Assert.InRange(coffin.time, 5f, 8f);
            Assert.InRange(coffin.volume, 0.1f, 0.9f);
            Assert.InRange(playing.Single(s => s.clip.name == "music_globe").volume, 0.1f, 0.9f);

            string[] shown = Launch("wait 4", "tap InfoTitle", "wait 6", "tap SettingsButton", "tap MusicToggle", "wait 0.5", "show",
                "tap MusicToggle", "wait 0.5", "show");
            Assert.Contains("SFXVolume muted", shown[0]);
            Assert.Contains("MusicVolume muted", shown[0]);
            Assert.DoesNotContain("muted", shown[1]);
        }

        // Loads, screens, buttons and hotspots are reported to analytics, a screen once
        // while it stays, and a load with the time it took.
        [Fact]
        public void AnalyticsRecordsLoadsScreensAndHotspots()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1), ("AutoDownloadOption", 0));
            Launch("wait 4", "tap InfoTitle", "wait 6", "tap TitleCardButton", "wait 6", "tap TorchButton", "tap coffin_text");
            Assert.Equal(new[]
            {
                "event artefactLoadStart name=Globe",
                "event artefactLoadComplete name=Globe loadDuration=0.1:double",
                "event button name=Theme Selected info=All themes",
                "event artefactLoadStart name=Painted Coffin of a Priestess",
                "event artefactLoadComplete name=Painted Coffin of a Priestess loadDuration=0.3:double",
                "screen Title Card",
                "screen Artefact: Painted Coffin of a Priestess",
                "screen Title Card",
                "screen Artefact: Painted Coffin of a Priestess",
                "event hotspot type=Translation id=coffin_text artefact=Painted Coffin of a Priestess",
            }, Host.Analytics);
        }

        // A pressed button bounces up a little and settles back.
        [Fact]
        public void ButtonBouncesWhenPressed()
        {
            string[] shown = Launch(Explore, "tap TorchButton", "show", "wait 0.5", "show");
            Assert.Contains("TorchButton (scale 1.020)", shown[0]);
            Assert.DoesNotContain("(scale", shown[1]);
        }
    }
}
