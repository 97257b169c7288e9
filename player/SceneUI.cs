// The app's canvas: every UI script of src/ with the children its fields need, and the buttons that the
// scene wired to public methods no code calls. Later siblings lie on top.
using System.Reflection;
using AssetBundles;
using Stubs;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public partial class Scene
    {
        /// <summary>
        /// Set by BuildUI and read by Rotate; it stays null until BuildUI runs, so a Rotate call
        /// before that only changes the screen size.
        /// </summary>
        RectTransform canvas;

        /// <summary> Turns the device: width and height swap, and the canvas follows the screen. </summary>
        public void Rotate()
        {
            // The arguments are passed in swapped order: a 1080 by 1920 screen is handed over as
            // 1920 by 1080.
            Host.SetScreen(Screen.height, Screen.width);
            // The canvas is resized after the swap and reads Screen again rather than reusing the
            // values passed to SetScreen.
            if (canvas != null)
            {
                canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
            }
        }

        static Text LabelOf(Button button)
        {
            // Assumes the button's text sits on its first child. GetChild(0) throws on a childless
            // button, and GetComponent returns null if that child has no Text.
            return button.transform.GetChild(0).GetComponent<Text>();
        }

        /// <summary> Builds the canvas; returns the tutorial panel, inactive. </summary>
        TutorialUI BuildUI(Navigation navigation)
        {
            // The canvas must be stored first, because every Build method below parents its root
            // to this field.
            canvas = (RectTransform)Root("Canvas").transform;
            canvas.sizeDelta = new Vector2(Screen.width, Screen.height);
            // The call order sets the drawing order. Settings therefore lies above the video
            // screen, and the tutorial, built last, lies above everything else.
            BuildNavigation(navigation);
            BuildArtefactUI(navigation);
            BuildHotspotUI();
            // BuildScaleUI takes its parent as an argument and returns the ScaleUI; here the
            // returned value is dropped.
            BuildScaleUI(canvas);
            BuildTitleCard();
            BuildSynopsis();
            BuildCameraUI();
            BuildVideo();
            BuildSettings();
            BuildScreens();
            // This is the only component BuildUI hands back, so the caller decides when the
            // tutorial panel is shown.
            return BuildTutorial();
        }

        /// <summary>
        /// Builds a scrolling list in four steps: a node with a ScrollRect and the carousel
        /// component T, a content child shared by both, a fixed 1080 by 600 size whatever the
        /// direction, and a scroll sound.
        /// </summary>
        T Carousel<T>(string name, Transform parent, GameObject prefab, Carousel.Direction direction, float itemSize) where T : Carousel
        {
            GameObject go = Node(name, parent);
            ScrollRect scroll = go.AddComponent<ScrollRect>();
            T carousel = go.AddComponent<T>();
            carousel.content = Node(name + "Content", go.transform);
            // The ScrollRect moves the same content node the carousel fills, so dragging scrolls
            // the carousel's items.
            scroll.content = (RectTransform)carousel.content.transform;
            ((RectTransform)go.transform).sizeDelta = new Vector2(1080f, 600f);
            // The item prefab, axis and item size all come from the caller, for example Horizontal
            // and 400 for episodes.
            carousel.prefabItem = prefab;
            carousel.direction = direction;
            carousel.itemSize = itemSize;
            // onValueChanged passes the new normalised scroll position as a Vector2, so HasMoved
            // has to accept a Vector2 and is called on every scroll change.
            scroll.onValueChanged.AddListener(carousel.HasMoved);
            ScrollRectAudio scrollAudio = go.AddComponent<ScrollRectAudio>();
            // These underscore names are given through Set by string rather than by direct
            // assignment. The key selects the sound and library is the Scene's own field.
            Set(scrollAudio, "_key", "carouselScroll");
            Set(scrollAudio, "_library", library);
            return carousel;
        }

        void BuildNavigation(Navigation navigation)
        {
            // The navigation root carries an AccessibleUIGroupRoot. Every navigation element below
            // is its descendant: both carousel panels, the episode menu and the artefact info.
            GameObject ui = Node("NavigationUI", canvas);
            ui.AddComponent<AccessibleUIGroupRoot>();
            // Hands the root back to the navigation object so it can reach the whole group.
            navigation.navigationUI = ui;

            // Inside Scene the simple name Carousel resolves to the method above, so the nested
            // enum type has to be reached with the global:: prefix.
            EpisodesCarousel episodes = Carousel<EpisodesCarousel>("EpisodesCarousel", Group("EpisodesPanel", ui.transform).transform,
                EpisodeItemPrefab(), global::Carousel.Direction.Horizontal, 400f);
            // Only the episodes carousel turns on enablePortraitReduction; the artefact carousel
            // keeps its default.
            episodes.enablePortraitReduction = true;
            ArtefactCarousel artefacts = Carousel<ArtefactCarousel>("ArtefactCarousel", Group("ArtefactsPanel", ui.transform).transform,
                ArtefactItemPrefab(), global::Carousel.Direction.Vertical, 200f);
            artefacts.gameObject.AddComponent<CanvasGroup>();

            EpisodeMenu menu = Node<EpisodeMenu>("EpisodeMenu", ui.transform);
            ((RectTransform)menu.transform).sizeDelta = new Vector2(1080f, 400f);
            menu.titleLabel = Label("MenuTitle", menu.transform).gameObject;
            menu.themeArrow = Group("ThemeArrow", menu.transform).gameObject;
            // themeArrowButton keeps the Button itself, while artefactArrowBottom on the next line
            // keeps only its GameObject.
            menu.themeArrowButton = Btn("OpenThemeButton", menu.themeArrow.transform, "Open theme");
            menu.artefactArrow = Group("ArtefactArrow", menu.transform).gameObject;
            menu.artefactArrowBottom = Btn("BackToThemesButton", menu.artefactArrow.transform, "Back to themes").gameObject;

            // ArtefactInfo is a sibling of the carousels rather than a child, and it gets its own
            // CanvasGroup.
            ArtefactInfo info = Node<ArtefactInfo>("ArtefactInfo", ui.transform);
            info.gameObject.AddComponent<CanvasGroup>();
            info.meta = Group("InfoMeta", info.transform).gameObject;
            info.title = Label("InfoTitle", info.meta.transform);
            // The title is given a Button without a listener here.
            info.title.gameObject.AddComponent<Button>();
            info.origin = Label("InfoOrigin", info.meta.transform);
            info.count = Label("InfoCount", info.meta.transform);
            info.newContainer = Label("InfoNew", info.meta.transform, "NEW").gameObject;
            info.prevButton = Btn("InfoPrevButton", info.transform, "Previous");
            info.nextButton = Btn("InfoNextButton", info.transform, "Next");
            // The links run both ways: the info panel refers to navigation, and the artefact
            // carousel refers to the info panel.
            info.navigation = navigation;
            artefacts.artefactInfo = info;
        }

        void BuildArtefactUI(Navigation navigation)
        {
            // The tools are split into two rows under one content node: AR tools and global tools.
            ArtefactUI ui = Node<ArtefactUI>("ArtefactUI", canvas);
            ui.content = Group("ToolsContent", ui.transform).gameObject;
            ui.toolsAR = Node("ToolsAR", ui.content.transform);
            // Only the AR row gets a HorizontalLayoutGroup; the global row is laid out by nothing
            // added here.
            ui.toolsAR.AddComponent<HorizontalLayoutGroup>();
            ui.toolsGlobal = Node("ToolsGlobal", ui.content.transform);

            ui.torchButton = Btn("TorchButton", ui.toolsAR.transform, "Torch");
            // The torch toggle lives on the torch button itself, and its two views are children of
            // that button.
            TorchToggle torch = ui.torchButton.gameObject.AddComponent<TorchToggle>();
            torch.viewOn = View("TorchOn", ui.torchButton.transform, "Torch: on");
            torch.viewOff = View("TorchOff", ui.torchButton.transform, "Torch: off");
            // The click is wired to the toggle by hand, because this button is built without a
            // callback.
            ui.torchButton.onClick.AddListener(torch.ToggleTorchClicked);
            ui.cameraButton = Btn("CameraButton", ui.toolsAR.transform, "Camera", ui.ShowCamera);
            ui.repositionButton = Btn("RepositionButton", ui.toolsAR.transform, "Move", ui.RepositionCurrentArtefact);
            // The globe button calls straight into navigation, which is why BuildArtefactUI takes
            // it as a parameter.
            ui.globeButton = Btn("GlobeButton", ui.toolsGlobal.transform, "Globe", navigation.LoadGlobe);
            ui.settingsButton = Btn("SettingsButton", ui.toolsGlobal.transform, "Settings", ui.ShowSettings);
            ui.infoButton = Btn("InfoButton", ui.toolsGlobal.transform, "Book", ui.ShowSynopsis);
            // No field keeps this button, so ShowInfo is reached only by clicking it.
            Btn("TitleCardButton", ui.toolsGlobal.transform, "Title", ui.ShowInfo);
        }

        void BuildHotspotUI()
        {
            // The restore button sits directly on the canvas, outside any panel.
            Button restore = Btn("RestoreAllButton", canvas, "Restore all");
            restore.gameObject.AddComponent<CanvasGroup>();
            // The on and off labels are children of the button, like the torch views.
            CompleteRestorationToggle toggle = restore.gameObject.AddComponent<CompleteRestorationToggle>();
            toggle.viewOn = Label("RestoreAllOn", restore.transform, "Restored: on").gameObject;
            toggle.viewOff = Label("RestoreAllOff", restore.transform, "Restored: off").gameObject;

            // The list node for hotspots sits inside content, one level below the
            // AccessibleHotspots node.
            AccessibleHotspots hotspots = Node<AccessibleHotspots>("AccessibleHotspots", canvas);
            hotspots.content = Group("AccessibleHotspotsContent", hotspots.transform).gameObject;
            hotspots.hotspotContainer = Node("AccessibleHotspotList", hotspots.content.transform);
        }

        ScaleUI BuildScaleUI(Transform parent)
        {
            // The scale UI carries a CanvasGroup of its own.
            ScaleUI scale = Node<ScaleUI>("ScaleUI", parent);
            scale.gameObject.AddComponent<CanvasGroup>();
            scale.slider = Node<Slider>("ScaleSlider", scale.transform);
            ((RectTransform)scale.slider.transform).sizeDelta = new Vector2(600f, 40f);
            // The handle is a plain 40 by 40 node under the 600 by 40 slider.
            scale.handle = (RectTransform)Node("ScaleHandle", scale.slider.transform).transform;
            scale.handle.sizeDelta = new Vector2(40f, 40f);
            scale.originalSizeMark = (RectTransform)Node("OriginalSizeMark", scale.transform).transform;
            scale.label = Label("ScaleLabel", scale.transform);
            scale.background = Node("Ruler", scale.transform);
            // Each of the three buttons calls a ScaleUI method directly, including
            // SetOrighinalSize, spelt as it is declared.
            Btn("ScalePlusButton", scale.transform, "+", scale.IncrementScale);
            Btn("ScaleMinusButton", scale.transform, "-", scale.DecrementScale);
            Btn("OriginalSizeButton", scale.transform, "Original size", scale.SetOrighinalSize);
            return scale;
        }

        void BuildTitleCard()
        {
            TitleCard card = Node<TitleCard>("TitleCard", canvas);
            // The Transform is passed for a field named rectTransform, and a new CanvasGroup is
            // stored the same way.
            Set(card, "rectTransform", card.transform);
            Set(card, "canvasGroup", card.gameObject.AddComponent<CanvasGroup>());

            // The title is letter-spaced: its fitter widens it and its row's padding makes room.
            GameObject row = Node("CardTitleRow", card.transform);
            ((RectTransform)row.transform).sizeDelta = new Vector2(1000f, 120f);
            // The compensator and its layout group share the row node, and the title becomes a
            // child of that row.
            LetterSpacingCompensate compensate = row.AddComponent<LetterSpacingCompensate>();
            compensate.horizontalLayoutGroup = row.AddComponent<HorizontalLayoutGroup>();
            card.title = Label("CardTitle", row.transform);
            card.title.gameObject.AddComponent<LetterSpacingContentSizeFitter>();
            // This relies on a LetterSpacing already being on the title by now. If there is none,
            // GetComponent returns null and the next line throws.
            compensate.letterSpacing = card.title.GetComponent<LetterSpacing>();
            // The offset is written through the compensator's reference, so it changes the same
            // LetterSpacing the fitter sits next to.
            compensate.letterSpacing.letterOffset = 2f;

            card.chapter = Label("CardChapter", card.transform);
            card.date = Label("CardDate", card.transform);
            card.originLandscape = Label("CardOriginLandscape", card.transform);
            card.originPortrait = Label("CardOriginPortrait", card.transform);
            card.countLandscape = Label("CardCountLandscape", card.transform);
            card.countPortrait = Label("CardCountPortrait", card.transform);
            card.spacerPortrait1 = Node("CardSpacer1", card.transform);
            card.spacerPortrait2 = Node("CardSpacer2", card.transform);
            // Only the close button's GameObject is stored; the synopsis button on the next line
            // is kept by no field.
            card.close = Btn("CardCloseButton", card.transform, "Close", card.Hide).gameObject;
            Btn("CardSynopsisButton", card.transform, "Read more", card.ShowSynopsis);
        }

        void BuildSynopsis()
        {
            Synopsis synopsis = Node<Synopsis>("Synopsis", canvas);
            synopsis.content = Group("SynopsisContent", synopsis.transform).gameObject;
            // The scroll view sits inside content, and its scrolled body holds every synopsis
            // label below.
            synopsis.scrollRect = Node<ScrollRect>("SynopsisScroll", synopsis.content.transform);
            Transform body = Node("SynopsisBody", synopsis.scrollRect.transform).transform;
            // The cast needs the body node to carry a RectTransform, because ScrollRect.content is
            // typed as one.
            synopsis.scrollRect.content = (RectTransform)body;

            synopsis.title = Label("SynTitle", body);
            synopsis.chapter = Label("SynChapter", body);
            synopsis.date = Label("SynDate", body);
            synopsis.origin = Label("SynOrigin", body);
            synopsis.materialsLandscape = Label("SynMaterialsLandscape", body);
            synopsis.materialsPortrait = Label("SynMaterialsPortrait", body);
            synopsis.dimensionsLandscape = Label("SynDimensionsLandscape", body);
            synopsis.dimensionsPortrait = Label("SynDimensionsPortrait", body);
            synopsis.description = Label("SynDescription", body);
            synopsis.whereToFind = Label("SynWhereToFind", body);
            synopsis.countLandscape = Label("SynCountLandscape", body);
            synopsis.countPortrait = Label("SynCountPortrait", body);
            synopsis.contentProvider = Label("SynContentProvider", body);
            // The provider's name label is nested under the provider label rather than placed in
            // the body.
            synopsis.contentProviderName = Label("SynContentProviderName", synopsis.contentProvider.transform);
            synopsis.modelCopyright = Label("SynModelCopyright", body);
            // Each spacer field takes an array, here holding a single node.
            synopsis.spacersPortrait = new[] { Node("SynSpacer", body) };

            synopsis.museum = Node<Museum>("MuseumButton", body);
            // The museum node gets its Button here, wired to the synopsis rather than to the
            // Museum component.
            synopsis.museum.gameObject.AddComponent<Button>().onClick.AddListener(synopsis.ContentProvidedByClick);
            synopsis.museum.museumName = Label("MuseumName", synopsis.museum.transform);

            Civilisations civilisations = Node<Civilisations>("Civilisations", body);
            civilisations.textURL = Label("CivilisationsURL", civilisations.transform);
            civilisations.button = Btn("CivilisationsButton", civilisations.transform, "Civilisations");

            // The hotspot summary lives inside the scrolled body, below the museum and
            // civilisations blocks.
            DiscoveredHotspots discovered = Node<DiscoveredHotspots>("DiscoveredHotspots", body);
            discovered.labelHeader = Label("HotspotsHeader", discovered.transform, "Points of interest").gameObject;
            discovered.countLandscape = Label("HotspotsCountLandscape", discovered.transform);
            discovered.countPortrait = Label("HotspotsCountPortrait", discovered.transform);
            discovered.spacersPortrait = new[] { Node("HotspotsSpacer", discovered.transform) };
            discovered.objectsToHide = new[] { Node("HotspotsDivider", discovered.transform) };
            // traversalParent points at the synopsis content, an ancestor several levels above
            // this node.
            discovered.traversalParent = synopsis.content;
            discovered.hotspotContainer = Node("HotspotsList", discovered.transform);

            Btn("SynopsisCloseButton", synopsis.content.transform, "Close", synopsis.Close);
        }

        void BuildCameraUI()
        {
            // Each camera field is given through Set by name, and every node is a child of the
            // camera UI.
            CameraUI camera = Node<CameraUI>("CameraUI", canvas);
            Set(camera, "_contents", Node("CameraContents", camera.transform));
            Set(camera, "_flash", Node<Image>("Flash", camera.transform));
            Set(camera, "_buttonCapture", Btn("CaptureButton", camera.transform, "Take photo", camera.Capture));
            Button saved = Btn("PhotoSavedButton", camera.transform, "Photo saved", camera.ShowFullscreen);
            Set(camera, "_photoSaved", saved.gameObject.AddComponent<CanvasGroup>());
            Set(camera, "_previewImage", Node<RawImage>("PhotoPreview", saved.transform));
            Button close = Btn("CameraCloseButton", camera.transform, "Close", camera.Close);
            Set(camera, "_labelClose", close.gameObject.AddComponent<AccessibleButton>());
            // Passed false, as the tutorial panel is, so the fullscreen viewer starts hidden until
            // needed.
            GameObject fullscreen = Node("FullscreenPhoto", camera.transform, false);
            Set(camera, "_fullscreenContainer", fullscreen.transform);
            Set(camera, "_fullscreenImage", Node<RawImage>("FullscreenImage", fullscreen.transform));
            // A texture made in code. Given as the overlay to ARScreenCapture.Capture, it is
            // blended only over target pixels with x below 64 and y below 16.
            Set(camera, "_overlay", new Texture2D(64, 16) { name = "CameraOverlay" });
        }

        void BuildVideo()
        {
            Video video = Node<Video>("VideoScreen", canvas);
            // The panel starts inactive. The play and pause toggle and the close button are its
            // children, so they are hidden with it.
            video.content = Node("VideoPanel", video.transform, false);
            // The toggle keeps a reference back to the video screen, and the play and pause labels
            // are its children.
            PlayPauseToggle toggle = Node<PlayPauseToggle>("PlayPause", video.content.transform);
            toggle.gameObject.AddComponent<CanvasGroup>();
            toggle.video = video;
            toggle.play = Label("VideoPlayIcon", toggle.transform, "Play").gameObject;
            toggle.pause = Label("VideoPauseIcon", toggle.transform, "Pause").gameObject;
            Btn("VideoCloseButton", video.content.transform, "Close", video.Close);
        }

        void BuildSettings()
        {
            SettingsScreen screen = Node<SettingsScreen>("SettingsScreen", canvas);
            screen.content = Node("SettingsPanel", screen.transform, false);
            Transform p = screen.content.transform;

            AREnabledToggle ar = Node<AREnabledToggle>("ARSetting", p);
            // Tog fills viewOn and viewOff through out arguments, which works because they are
            // fields of a class instance.
            ar.toggle = Tog("ARToggle", ar.transform, "AR", out ar.viewOn, out ar.viewOff);
            // The lambda reads AllowCameraPlugin.Instance only when the button is clicked, so the
            // plugin need not exist while the UI is built.
            Btn("AskCameraButton", p, "Allow camera", () => AllowCameraPlugin.Instance.AskCameraPermissions());
            Button phone = Btn("PhoneSettingsButton", p, "Phone settings");
            phone.gameObject.AddComponent<AllowCamera>().button = phone;

            // Builds one toggle per option, named from the enum member: WiFi gives
            // AutoDownloadWiFi, AutoDownloadWiFiToggle and the label Download WiFi.
            foreach (AutoDownloadOption option in new[] { AutoDownloadOption.Never, AutoDownloadOption.WiFi, AutoDownloadOption.Always })
            {
                AutoDownloadToggle download = Node<AutoDownloadToggle>("AutoDownload" + option, p);
                download.option = option;
                download.toggle = Tog("AutoDownload" + option + "Toggle", download.transform, "Download " + option, out download.viewOn, out download.viewOff);
            }
            GlobeAxisToggle axis = Node<GlobeAxisToggle>("GlobeAxisSetting", p);
            axis.toggle = Tog("GlobeAxisToggle", axis.transform, "Globe axis", out axis.viewOn, out axis.viewOff);
            MusicSFXToggle music = Node<MusicSFXToggle>("MusicSetting", p);
            music.toggle = Tog("MusicToggle", music.transform, "Music and sounds", out music.viewOn, out music.viewOff);
            VoiceOverToggle voice = Node<VoiceOverToggle>("VoiceOverSetting", p);
            voice.toggle = Tog("VoiceOverToggle", voice.transform, "Voice-over", out voice.viewOn, out voice.viewOff);

            // Each component node and its button are siblings under the settings panel. Only the
            // website button is a child of its component's node.
            Node<RestartButton>("RestartSetting", p).button = Btn("RestartButton", p, "Restart");
            Node<RestartTutorialButton>("RestartTutorialSetting", p).button = Btn("RestartTutorialButton", p, "Tutorial");
            Node<OpenCredits>("CreditsSetting", p).button = Btn("CreditsButton", p, "Credits");
            Node<OpenTermsAndConditions>("TermsSetting", p).button = Btn("TermsButton", p, "Terms");
            // The link name and URL are set in code before the button is attached.
            OpenExternalURL website = Node<OpenExternalURL>("WebsiteSetting", p);
            website.linkName = "Website";
            website.URL = "https://example.org/museum-app";
            website.button = Btn("WebsiteButton", website.transform, "Website");
            Button downloadAll = Btn("DownloadAllButton", p, "Download all");
            downloadAll.gameObject.AddComponent<DownloadAllButton>().button = downloadAll;
            // Like the camera button, these lambdas look up the download manager instance only
            // when they are clicked.
            Btn("DeleteCacheButton", p, "Delete downloads", () => AssetBundleDownloadManager.instance.DeleteLocalCache());
            Btn("CleanCacheButton", p, "Clean up downloads", () => AssetBundleDownloadManager.instance.CleanupCache());
            Btn("SettingsCloseButton", p, "Close", screen.Close);
        }

        void BuildScreens()
        {
            // Credits, terms and download-all follow one pattern: a content group with landscape
            // and portrait labels and a close button.
            Credits credits = Node<Credits>("Credits", canvas);
            credits.content = Group("CreditsContent", credits.transform).gameObject;
            credits.landscape = Label("CreditsLandscape", credits.content.transform, "Credits: made by the museum team (landscape)").gameObject;
            credits.portrait = Label("CreditsPortrait", credits.content.transform, "Credits: made by the museum team").gameObject;
            Btn("CreditsCloseButton", credits.content.transform, "Close", credits.Close);

            TermsAndConditions terms = Node<TermsAndConditions>("TermsAndConditions", canvas);
            terms.content = Group("TermsContent", terms.transform).gameObject;
            terms.landscape = Label("TermsLandscape", terms.content.transform, "Terms of use (landscape)").gameObject;
            terms.portrait = Label("TermsPortrait", terms.content.transform, "Terms of use: enjoy the artefacts responsibly.").gameObject;
            // Agree and disagree are grouped in an array, while the close button is kept in a
            // field of its own.
            terms.buttons = new[]
            {
                Btn("AgreeButton", terms.content.transform, "Agree", terms.Agree).gameObject,
                Btn("DisagreeButton", terms.content.transform, "Disagree", terms.Disagree).gameObject,
            };
            terms.closeButton = Btn("TermsCloseButton", terms.content.transform, "Close", terms.Close).gameObject;

            DownloadAll all = Node<DownloadAll>("DownloadAll", canvas);
            all.content = Group("DownloadAllContent", all.transform).gameObject;
            all.landscape = Label("DownloadAllLandscape", all.content.transform, "Download every artefact (landscape)").gameObject;
            all.portrait = Label("DownloadAllPortrait", all.content.transform, "Download every artefact").gameObject;
            // The loading node holds three states: a progress subtree, a completed label and an
            // error label.
            DownloadAllLoading loading = Node<DownloadAllLoading>("DownloadAllLoading", all.content.transform);
            loading.loading = Node("DownloadLoading", loading.transform);
            loading.progressBar = Node<Image>("DownloadProgressBar", loading.loading.transform);
            loading.progressLabel = Label("DownloadProgress", loading.loading.transform);
            loading.completed = Label("DownloadCompleted", loading.transform, "All artefacts downloaded").gameObject;
            // The button is a child of the completed label, so it is visible only while that label
            // is active.
            Btn("GoToGlobeButton", loading.completed.transform, "Go to the globe", all.GoToGlobe);
            loading.error = Label("DownloadError", loading.transform, "The download failed").gameObject;
            // The back button is built without a listener; only the field keeps it.
            loading.backButton = Btn("DownloadBackButton", loading.transform, "Back");
            Btn("DownloadAllCloseButton", all.content.transform, "Close", all.Close);
        }

        TutorialUI BuildTutorial()
        {
            // Unlike the other panels, the tutorial is built with the plain node overload and gets
            // its component added afterwards.
            TutorialUI tutorial = Node("TutorialUI", canvas, false).AddComponent<TutorialUI>();
            tutorial.content = Group("TutorialContent", tutorial.transform).gameObject;
            tutorial.tipLabel = Label("TutorialTip", tutorial.content.transform).gameObject;
            // The label text is left empty and filled by AutoCopyText from a key.
            Button skip = Btn("SkipTutorialButton", tutorial.content.transform, "", tutorial.SkipTutorial);
            skip.gameObject.AddComponent<CanvasGroup>();
            // LabelOf depends on Btn having placed the label as the button's first child.
            AutoCopyText copy = LabelOf(skip).gameObject.AddComponent<AutoCopyText>();
            Set(copy, "_key", "TUTORIAL_SKIP_PROMPT_YES");
            copy.isAllCaps = true;
            tutorial.skipButton = skip.gameObject;

            // A blank voice-over clip for every step.
            tutorial.tutorialAudio = tutorial.gameObject.AddComponent<TutorialAudio>();
            // Public and non-public instance fields are listed, which does not include private
            // fields inherited from base classes.
            foreach (FieldInfo f in typeof(TutorialAudio).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only fields typed exactly AudioClip are matched; arrays or lists of clips stay
                // untouched.
                if (f.FieldType == typeof(AudioClip))
                {
                    // Each clip is named after its field, so a field named intro would get a clip
                    // named vo_intro.
                    f.SetValue(tutorial.tutorialAudio, Host.CreateClip("vo_" + f.Name, 4f));
                }
            }
            return tutorial;
        }
    }
}
