/*
 * Walks the Tutorial steps by changing StateMachine states, raising static manipulation events and
 * advancing host time, once with AR on and once without. Go applies the states in the given order,
 * so each call reproduces a path the app would take. S names app states and T names tutorial
 * steps.
 */
using Stubs;
using Xunit;
using S = StateMachine.State;
using T = Tutorial.State;

namespace Rules
{
    public class TutorialRulesTests : RulesTest
    {
        static void Go(params S[] states)
        {
            foreach (S s in states) StateMachine.Instance.ChangeState(s);
        }

        [Fact]
        public void ARTutorialTimesTheIntroThenFollowsPlacementAndStopsWhenDone()
        {
            Settings.Instance.SetAREnabled(true);
            Tutorial t = Tutorial.Instance;
            t.StartTutorial();
            Host.RunSeconds(5.1f);
            Go(S.ArtefactPlaced); // out of order: ignored
            // At 15.4 s the tutorial is still on FindSurfaceIntro; 0.3 s more moves it to
            // FindSurfaceStart with the surface hint.
            Host.RunSeconds(10.3f);
            Assert.Equal(T.FindSurfaceIntro, t.currentState);
            Host.RunSeconds(0.3f);
            Assert.Equal((T.FindSurfaceStart, GlobalStrings.AppCopy["MESSAGE_TUTORIAL_HINT_SURFACE"]), (t.currentState, t.GetTip()));

            // Detection, preview and placement in order move on to the reposition step, and a
            // reposition followed by placement moves on to rotate and scale.
            Go(S.SurfaceDetected, S.ArtefactPreview, S.ArtefactPlaced);
            Assert.Equal(T.RepositionArtefactStart, t.currentState);
            Go(S.ArtefactReposition, S.ArtefactPlaced);
            Assert.Equal(T.RoateScaleArtefact, t.currentState);

            // Once done, the tutorial ignores events (a rotate would complete rotate + scale here).
            Raise(typeof(ArtefactManipulator), "OnArtefactScaling", 1.2f);
            // Stopping marks the tutorial done in Settings, which is checked below.
            t.StopTutorial();
            Raise(typeof(ArtefactManipulator), "OnArtefactRotating");
            Assert.Equal((T.RoateScaleArtefact, true), (t.currentState, Settings.Instance.IsTutorialDone()));
        }

        [Fact]
        public void NonARTutorialPassesTheSurfaceStepsAndWalksTheToolkit()
        {
            Tutorial t = Tutorial.Instance;
            t.StartTutorial();
            // At 4.9 s the intro is still showing.
            Host.RunSeconds(4.9f);
            Assert.Equal(T.Intro, t.currentState);
            Host.RunSeconds(0.5f); // the surface and placement steps have no item: they pass at once
            Assert.Equal((T.RepositionArtefactStart, GlobalStrings.AppCopy["MESSAGE_TUTORIAL_PLACEMENT_COMPLETE_NOAR"]), (t.currentState, t.GetTip()));

            // Two scaling events alone keep the step on RoateScaleArtefact. A rotate then
            // completes it, and after 5.1 s the camera toolkit step follows.
            Go(S.ArtefactRepositionNoAR, S.ArtefactExploration);
            Raise(typeof(ArtefactManipulator), "OnArtefactScaling", 1.2f);
            Raise(typeof(ArtefactManipulator), "OnArtefactScaling", 1.3f);
            Assert.Equal(T.RoateScaleArtefact, t.currentState);
            Raise(typeof(ArtefactManipulator), "OnArtefactRotating");
            Host.RunSeconds(5.1f);
            Assert.Equal(T.ToolkitCamera, t.currentState);

            Go(S.Camera, S.ArtefactExploration);
            // The torch and an audio hotspot cover the spotlight items, and three frames are
            // enough to reach the finish step.
            Raise(typeof(Torch), "OnTorchOn");
            Raise(typeof(Hotspot), "OnHotspotTriggered", HotspotType.Audio);
            Host.Frames(3); // the empty spotlight steps pass straight through
            Assert.Equal(T.ToolkitSpotlightFinish, t.currentState);
            Host.RunSeconds(8.1f);
            // Opening the synopsis and the settings and returning, then waiting a second, brings
            // the last step, Globe.
            Go(S.ArtefactSynopsis, S.ArtefactExploration, S.Settings, S.ArtefactExploration);
            Host.RunSeconds(1f);
            Assert.Equal(T.Globe, t.currentState);

            // Asking for the globe at this last step ends the tutorial.
            Navigation navigation = Make<Navigation>("navigation");
            navigation.navigationUI = new UnityEngine.GameObject("ui");
            navigation.gameObject.SetActive(true);
            // Navigation is built inactive so navigationUI is set before Awake.
            navigation.LoadGlobe();
            Assert.True(Settings.Instance.IsTutorialDone());
        }
    }
}
