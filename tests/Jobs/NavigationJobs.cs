using UnityEngine.UI;
using Xunit;

namespace Jobs
{
    public class NavigationJobs : JobTest
    {
        // The globe lists the themes and the current artefact with its marker pinned; next
        // steps to the following artefact, a theme expands to its artefacts, which a drag scrolls, a
        // marker tapped once is focused and tapped again loads its artefact.
        [Fact]
        public void GlobeStepsThroughArtefactsAndLoadsATappedMarker()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1));
            string[] shown = Launch("wait 6", "show", "tap InfoNextButton", "wait 1", "show", "tap OpenThemeButton", "wait 1",
                "drag ArtefactCarousel 0 -300", "wait 2", "show", "tap BackToThemesButton", "wait 1", "tap Viking Sword", "wait 1", "show",
                "tap Viking Sword", "wait 3", "show");
            Assert.Contains("EpisodeLabel: WARRIORS AND RULERS", shown[0]);
            Assert.Contains("InfoTitle \"PAINTED COFFIN OF A PRIESTESS\"", shown[0]);
            Assert.Contains("Painted Coffin of a Priestess (new) with pin", shown[0]);
            Assert.Contains("InfoCount: 2 of 7", shown[1]);
            Assert.Contains("Heart Scarab (new) with pin", shown[1]);
            Assert.Contains("ArtefactLabel: JADE CONG", shown[2]);
            Assert.Contains("Jade Cong (new) with pin", shown[2]);
            Assert.Contains("carouselScroll", shown[2]);
            Assert.Contains("InfoTitle \"VIKING SWORD\"", shown[3]);
            Assert.Contains("Viking Sword (new) with pin", shown[3]);
            Assert.Contains("state: ArtefactInfo", shown[4]);
            Assert.Contains("CardTitle: VIKING SWORD", shown[4]);

            // Asked for again, the loaded artefact fades back in instead of staying faded out in reload.
            Find<Navigation>().LoadNewArtefact("viking_sword", AssetLoader.instance.GetArtefactDataForID("viking_sword"));
            Stubs.Host.RunSeconds(3f);
            Assert.Equal((StateMachine.State.ArtefactInfo, 1f), (StateMachine.Instance.currentState, Find<ArtefactTransition>().fade));
        }

        // Turning the device swaps the portrait and landscape layouts and widens the
        // toolbar's spacing.
        [Fact]
        public void RotationRelaysTheLayouts()
        {
            string[] shown = Launch("wait 4", "rotate", "show", "rotate", "show");
            Assert.Contains("TermsLandscape:", shown[0]);
            Assert.DoesNotContain("TermsPortrait:", shown[0]);
            Assert.Contains("TermsPortrait:", shown[1]);
            Launch(Explore, "rotate");
            Assert.Equal(125f, Find<ArtefactUI>().toolsAR.GetComponent<HorizontalLayoutGroup>().spacing);
        }

        // The back key closes the top screen: the synopsis back to the artefact, then the
        // artefact back to the globe.
        [Fact]
        public void BackClosesTheTopScreen()
        {
            string[] shown = Launch(Explore, "tap InfoButton", "wait 1", "back", "wait 1", "show", "back", "wait 2", "show");
            Assert.Contains("state: ArtefactExploration (previous ArtefactSynopsis)", shown[0]);
            Assert.Contains("state: Navigation", shown[1]);
        }
    }
}
