/*
 * Checks carousel rules on scenes built by hand. Build hangs a Carousel subclass on a ScrollRect
 * inside a CanvasGroup under an AccessibleUIGroupRoot. Item makes a prefab whose children, by
 * index, act as label, subtitle, button, "new" marker and screen-reader element. Each test then
 * moves the scroll position, switches screen-reader mode or raises a static event, and reads back
 * the normalized scroll position and the selected item.
 */
using System.Reflection;
using Stubs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rules
{
    public class CarouselRulesTests : RulesTest
    {
        // A carousel T on a ScrollRect under an accessibility root, with a content child.
        static T Build<T>(GameObject prefab) where T : Carousel
        {
            Host.Reachability = NetworkReachability.NotReachable; // the catalogue is enough: no downloads
            Transform root = new GameObject("root").AddComponent<AccessibleUIGroupRoot>().transform;
            // Make returns inactive objects. The carousel itself is still inactive when Build
            // returns, so each test can set extra fields and then activate it, which runs Awake.
            Transform parent = Make<CanvasGroup>("parent", root).transform;
            T carousel = Make<ScrollRect>("carousel", parent).gameObject.AddComponent<T>();
            carousel.gameObject.AddComponent<CanvasGroup>();
            // The content child is also created inactive by Make; it is only switched on once
            // content and prefabItem are both assigned.
            carousel.content = Make<RectTransform>("content", carousel.transform).gameObject;
            carousel.prefabItem = prefab;
            parent.gameObject.SetActive(true);
            carousel.content.SetActive(true);
            return carousel;
        }

        // An item prefab with component T, a label and an accessible element.
        static T Item<T>() where T : CarouselItem
        {
            // Child order matters: label 0, subTitle 1, button 2, new 3, reader 4. Item wires only
            // 0 and 4, and the artefact-list test wires 1 to 3 itself.
            GameObject prefab = Host.CreatePrefab("item");
            foreach (string child in new[] { "label", "subTitle", "button", "new", "reader" })
                new GameObject(child).transform.SetParent(prefab.transform);
            T item = prefab.AddComponent<T>();
            item.label = prefab.transform.GetChild(0).gameObject;
            item.label.AddComponent<Text>();
            prefab.transform.GetChild(4).gameObject.AddComponent<AccessibleButton>();
            return item;
        }

        /// <summary>
        /// Horizontal normalized position runs from 0 at the first item to 1 at the last.
        /// </summary>
        static float X(Carousel c) => c.GetComponent<ScrollRect>().horizontalNormalizedPosition;

        [Fact]
        public void CarouselPicksTheNearestItemStylesByDistanceAndWraps()
        {
            // After Init the carousel holds five items at positions 0, 0.25, 0.5, 0.75 and 1, as
            // the assertions below rely on.
            Carousel c = Build<Carousel>(Item<CarouselItem>().gameObject);
            c.gameObject.SetActive(true);
            c.Init();
            ScrollRect scroll = c.GetComponent<ScrollRect>();

            // At 0.3 the nearest item is 1 (at 0.25). With reverseOrder the count starts from the
            // other end, so the same spot is item 4 − 1 = 3.
            scroll.normalizedPosition = new Vector2(0.3f, 0f);
            Assert.Equal(1, c.GetSelectedId());
            c.reverseOrder = true;
            Assert.Equal(3, c.GetSelectedId());
            c.reverseOrder = false;

            // Styling depends on distance from 0.5625. Item 2 is 0.0625 away (a quarter step) and
            // is expected at scale 0.85 and alpha 0.75. Item 3 is 0.1875 away and is expected at
            // scale 0.7.
            c.HasMoved(new Vector2(0.5625f, 0f));
            Transform items = c.content.transform;
            Assert.Equal((0.85f, 0.75f, 0.7f), (items.GetChild(2).localScale.x, items.GetChild(2).GetComponent<CanvasGroup>().alpha, items.GetChild(3).localScale.x));

            // After 0.2 s of frames the scroll rests on item 3 at 3/4 = 0.75, and the carousel
            // reports the Selected state.
            c.ScrollToItem(3, false);
            Host.RunSeconds(0.2f);
            Assert.Equal((0.75f, true, true), (X(c), c.IsItemSelected(3), c.IsCurrentState(Carousel.State.Selected)));
            // In screen-reader mode the moves apply at once, with no frames run. Previous from
            // item 0 wraps to the last item (1), and next from there wraps back to 0.
            Host.ScreenReader = true;
            c.ScrollToItem(0);
            c.ScrollToPreviousItem();
            Assert.Equal(1f, X(c));
            c.ScrollToNextItem();
            Assert.Equal(0f, X(c));
        }

        [Fact]
        public void ASingleCardStaysInPlaceOnNext()
        {
            Carousel c = Build<Carousel>(Item<CarouselItem>().gameObject);
            c.gameObject.SetActive(true);
            // Only one item is added and Init is not called. Next must leave both the position and
            // the selection at 0, not wrap onto itself.
            c.AddItem(1, new System.Collections.Generic.Dictionary<string, string> { { "item", "1" } });
            Host.ScreenReader = true;
            c.ScrollToNextItem();
            Assert.Equal((0f, 0), (X(c), c.GetSelectedId()));
        }

        [Fact]
        public void ThemesOpenOnTheEpisodeOfTheArtefactViewedBeforeTheGlobe()
        {
            Navigation navigation = Make<Navigation>("navigation");
            navigation.navigationUI = new GameObject("ui");
            navigation.gameObject.SetActive(true);
            EpisodesCarousel c = Build<EpisodesCarousel>(Item<EpisodesCarouselItem>().gameObject);
            c.gameObject.SetActive(true);
            // The history records an artefact from the episode at index 2, followed by "globe".
            // That artefact is therefore the one viewed just before the globe.
            EpisodeData faith = AssetLoader.instance.GetEpisodeAt(2);
            LoadHistory.Instance.AddNewArtefactWithData(faith.artefacts[1].id, faith.artefacts[1]);
            LoadHistory.Instance.AddNewArtefactWithData("globe", null);

            c.Init();
            // Init starts at the middle position 0.5. Two seconds of frames then scroll to 1, with
            // that episode selected rather than the all-themes entry, and the loaded artefact id 1
            // matches its index in the episode.
            Assert.Equal(0.5f, X(c));
            Host.RunSeconds(2f);
            Assert.Equal((1f, false, faith, 1), (X(c), c.IsAllTheme(), c.GetSelectedItem(), c.GetLoadedArtefactId()));
            Assert.Contains("event button name=Theme Selected info=" + faith.title, Host.Analytics);
        }

        [Fact]
        public void ArtefactListScrollsInFromBesideTheSelectedArtefact()
        {
            ArtefactCarouselItem item = Item<ArtefactCarouselItem>();
            // An ArtefactCarouselItem also needs a subtitle, a button and a "new" container, taken
            // from children 1 to 3 of the prefab.
            item.subTitle = item.transform.GetChild(1).gameObject;
            item.subTitle.AddComponent<Text>();
            item.button = item.transform.GetChild(2).gameObject.AddComponent<Button>();
            item.newContainer = item.transform.GetChild(3).gameObject;
            ArtefactCarousel c = Build<ArtefactCarousel>(item.gameObject);
            c.direction = Carousel.Direction.Vertical;
            c.artefactInfo = Make<ArtefactInfo>("info");
            // ArtefactInfo's private field current is set by reflection to 2. The list is then
            // expected to end on artefact index 2 of the expanded episode.
            typeof(ArtefactInfo).GetField("current", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c.artefactInfo, 2);
            c.gameObject.SetActive(true);
            EpisodeData warriors = AssetLoader.instance.GetEpisodeAt(1);

            // Raising the static event as EpisodeMenu would starts the list at 0.65. After two
            // seconds it has scrolled to 1, with artefacts[2] selected.
            Raise(typeof(EpisodeMenu), "OnEpisodeExpanded", warriors);
            ScrollRect scroll = c.GetComponent<ScrollRect>();
            Assert.Equal(0.65f, scroll.verticalNormalizedPosition, 4);
            Host.RunSeconds(2f);
            Assert.Equal((1f, warriors.artefacts[2]), (scroll.verticalNormalizedPosition, c.GetSelectedItem()));
        }
    }
}
