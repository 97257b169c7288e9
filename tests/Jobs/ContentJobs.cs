using System.IO;
using UnityEngine;
using Xunit;

namespace Jobs
{
    public class ContentJobs : JobTest
    {
        // Offline the globe comes from the app's preloaded bundles; an artefact is downloaded
        // when chosen and loads from the cache offline later.
        [Fact]
        public void BundlesArePreloadedDownloadedCachedAndDeleted()
        {
            Prefs(("AgreedTsAndCs", 1), ("TutorialDone", 1), ("AutoDownloadOption", 0));
            string coffin = Path.Combine(folder, "persistent", "AssetBundles", "artefacts", "egyptian_coffin");
            string[] shown = Launch("device network none", "wait 4", "show");
            Assert.Contains("state: Navigation", shown[0]);
            Assert.Contains("Jade Cong (new)", shown[0]);

            Launch("wait 4", "tap InfoTitle", "wait 1");
            Assert.True(File.Exists(coffin));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(coffin), "heart_scarab")));

            shown = Launch("device network none", "wait 4", "show", "tap InfoTitle", "wait 6", "show");
            Assert.Contains("Painted Coffin of a Priestess (visited) with pin and thumbnail", shown[0]);
            Assert.Contains("TorchButton", shown[1]);
        }

        // Texts come from the copy file (the skip button's, in capitals), and the
        // letter-spaced title's row is padded for its spacing.
        [Fact]
        public void CopyAndLetterSpacingFitTheTexts()
        {
            Launch(Explore, "tap TitleCardButton", "wait 1");
            Assert.Equal(GlobalStrings.AppCopy["TUTORIAL_SKIP_PROMPT_YES"].ToUpper(), Find<TutorialUI>().skipButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(2 * "PAINTED COFFIN OF A PRIESTESS".Length, Find<LetterSpacingCompensate>().horizontalLayoutGroup.padding.right);
        }
    }
}
