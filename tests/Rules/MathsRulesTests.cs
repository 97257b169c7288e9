/*
 * Checks plain calculations and small rule-driven components. Covered are globe coordinates, audio
 * level conversion, the scale slider driven by simulated two-finger touches, and the analytics
 * line format with its repeated-screen check. Round compares floats at three decimals.
 */
using System.Collections.Generic;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rules
{
    public class MathsRulesTests : RulesTest
    {
        [Fact]
        public void GlobePositionTiltsByLatitudeThenTurnsByLongitude()
        {
            // Worked example with radius 2. Latitude −60 gives y = 2·sin(−60°) = −1.732 and a
            // horizontal radius of 2·cos 60° = 1. Longitude −45 then splits that radius into 0.707
            // on each of x and z.
            Vector3 p = GlobeUtils.GetLocalGlobePosition(new LocationData { latitude = -60f, longitude = -45f }, 2f);
            Assert.Equal((0.707f, -1.732f, 0.707f), (Round(p.x), Round(p.y), Round(p.z)));
        }

        static float Round(float v) => (float)System.Math.Round(v, 3);

        [Fact]
        public void AudioLevelsConvertBetweenLinearAndDecibels()
        {
            // 20·log10(0.5) = −6.021. Zero maps to −144 instead of negative infinity.
            Assert.Equal((-6.021f, -144f), (Round(AudioManager.LinearToDB(0.5f)), AudioManager.LinearToDB(0f)));
            // +6 dB would be about 2 by the formula, but it comes back as 1.
            Assert.Equal((0.5f, 1f), (Round(AudioManager.DBToLinear(-6.0206f)), AudioManager.DBToLinear(6f)));
        }

        [Fact]
        public void ScaleSliderRoundsPinchesAndStepsToTheSensitivity()
        {
            // ScaleUI loads its ruler lines from these prefab paths.
            Host.RegisterPrefab("Scale/RulerLineTall", Host.CreatePrefab("tall"));
            Host.RegisterPrefab("Scale/RulerLineShort", Host.CreatePrefab("short"));
            ScaleUI ui = Make<ScaleUI>("scale");
            ui.gameObject.AddComponent<CanvasGroup>();
            ui.slider = Make<Slider>("slider", ui.transform);
            ui.originalSizeMark = Make<RectTransform>("mark", ui.transform);
            ui.handle = Make<RectTransform>("handle", ui.transform);
            ui.label = Make<Text>("label", ui.transform);
            ui.background = Make<RectTransform>("ruler", ui.transform).gameObject;
            ui.snapOnPinch = false;
            ui.gameObject.SetActive(true);
            GameObject model = new GameObject("model");
            Artefact artefact = model.AddComponent<Artefact>();
            model.AddComponent<ArtefactManipulator>();
            Host.Frame();
            StateMachine.Instance.ChangeState(StateMachine.State.ArtefactExploration);
            // The slider listens only after the app is in ArtefactExploration and an artefact has
            // been reported as loaded.
            Raise(typeof(ArtefactLoader), "OnArtefactLoaded", artefact);

            Host.SetTouches(new Vector2(500, 500), new Vector2(600, 500));
            Host.Frame();
            // The finger gap grows from 100 to 126 pixels. With snapping off, the slider takes the
            // ratio 1.26 unrounded.
            Host.SetTouches(new Vector2(500, 500), new Vector2(626, 500));
            Host.Frame();
            Assert.Equal(1.26f, Round(ui.slider.value));
            // From 1.26 the + step lands on 1.40, not 1.36, so stepping also rounds.
            ui.IncrementScale();
            Assert.Equal((1.4f, "1.40x"), (Round(ui.slider.value), ui.label.text));

            ui.snapOnPinch = true;
            // With snapping on, this pinch frame lands on 1.3, and the model's scale follows the
            // slider.
            Host.SetTouches(new Vector2(500, 500), new Vector2(625, 500));
            Host.Frame();
            Assert.Equal((1.3f, 1.3f), (Round(ui.slider.value), Round(model.transform.localScale.x)));
        }

        [Fact]
        public void AnalyticsTypesParametersAndSkipsARepeatedScreen()
        {
            AnalyticsController analytics = new GameObject("analytics").AddComponent<AnalyticsController>();
            analytics.TrackEvent("sample", new Dictionary<string, object>
            {
                { "n", 3 }, { "f", 0.5f }, { "d", 0.25 }, { "e", HotspotType.XRay }, { "none", null },
            });
            analytics.TrackScreen("Globe");
            analytics.TrackScreen("Globe");
            analytics.TrackScreen("Settings");
            // Ints are typed long, floats and doubles double, enums as their name and null as
            // empty. The second "Globe" screen in a row is skipped.
            Assert.Equal(new[] { "event sample n=3:long f=0.5:double d=0.25:double e=XRay none=", "screen Globe", "screen Settings" }, Host.Analytics);
        }
    }
}
