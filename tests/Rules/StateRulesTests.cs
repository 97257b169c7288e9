/*
 * Checks the singletons that hold app state: the state machine's one-step history, the Settings
 * defaults when PlayerPrefs keys are absent, and UserProgress's JSON in PlayerPrefs, including
 * reading an unversioned record and recovering from unreadable text. RulesTest clears app statics
 * before each test, so each Instance here starts fresh.
 */
using System.Collections.Generic;
using Stubs;
using UnityEngine;
using Xunit;

namespace Rules
{
    public class StateRulesTests : RulesTest
    {
        [Fact]
        public void StateMachineKeepsOneStepAndOffMeansNoHistory()
        {
            StateMachine sm = StateMachine.Instance;
            int changes = 0;
            StateMachine.OnStateChange += () => changes++;

            // With no previous state yet, going back keeps OnBoarding and raises no change event.
            sm.ChangeToPreviousState();
            Assert.Equal((StateMachine.State.OnBoarding, 0), (sm.currentState, changes));

            sm.ChangeState(StateMachine.State.Settings);
            sm.ChangeState(StateMachine.State.Credits);
            // Only one step is kept. Going back twice swaps current and previous instead of
            // reaching OnBoarding, and each of the four changes raises the event.
            sm.ChangeToPreviousState();
            Assert.Equal((StateMachine.State.Settings, StateMachine.State.Credits), (sm.currentState, sm.previousState));
            sm.ChangeToPreviousState();
            Assert.Equal((StateMachine.State.Credits, StateMachine.State.Settings, 4), (sm.currentState, sm.previousState, changes));
        }

        [Fact]
        public void SettingsDefaultForMissingKeys()
        {
            PlayerPrefs.SetInt("GlobeAxisEnabled", 1);
            Settings s = Settings.Instance;
            // Expected defaults: auto-download option 1, voice-over and music on, first visit
            // true, everything else false.
            Assert.Equal(new object[] { false, false, true, 1, false, false, true, false, true },
                new object[] { s.IsAREnabled(), s.IsGlobeAxisEnabled(), s.IsVoiceOverEnabled(), s.GetAutoDownloadOption(),
                    s.IsTutorialDone(), s.IsGlobeVisited(), s.IsFirstVisit(), s.HasAgreedTsAndCs(), s.IsMusicAndSFXEnabled() });
        }

        [Fact]
        public void UserProgressReadsOldVersionsAndSurvivesCorruptData()
        {
            // The record has no stored version, so loading warns about version 0 against 1 but
            // still reads the visited list.
            PlayerPrefs.SetString("userHistory", "{\"_visitedArtefacts\":[\"egyptian_coffin\"],\"_visitedHotspots\":[]}");
            UserProgress progress = new GameObject("progress").AddComponent<UserProgress>();
            Assert.Contains("[Warning] Version mismatch, expected:1 got:0", Host.Logs);
            Assert.True(progress.HasVisitedArtefact("egyptian_coffin"));

            List<string> visited = new List<string>();
            progress.OnVisitedHotspot += visited.Add;
            // Each visit raises the event, even a repeat, but the hotspot is stored once. An empty
            // artefact id is not stored, and saving writes version 1.
            progress.VisitHotspot("h1");
            progress.VisitHotspot("h1");
            progress.VisitArtefact("");
            Assert.Equal(new[] { "h1", "h1" }, visited);
            Assert.Equal(1, PlayerPrefs.GetInt("userHistorySerializedVersion"));
            Assert.Equal("{\"_visitedArtefacts\":[\"egyptian_coffin\"],\"_visitedHotspots\":[\"h1\"]}", PlayerPrefs.GetString("userHistory"));

            PlayerPrefs.SetString("userHistory", "{not json");
            // Unreadable text loads as empty progress, dropping the earlier visits.
            progress.Load();
            Assert.False(progress.HasVisitedArtefact("egyptian_coffin"));
            progress.VisitArtefact("jade_cong");
            // The next visit saves a new record. It survives Host.Reset and a new UserProgress,
            // without the lost "h1".
            Host.Reset();
            progress = new GameObject("progress").AddComponent<UserProgress>();
            Assert.True(progress.HasVisitedArtefact("jade_cong") && !progress.HasVisitedHotspot("h1"));
        }
    }
}
