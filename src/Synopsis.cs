/*
 * Runs the artefact synopsis panel: when an artefact loads, it fills the title, chapter, origin,
 * date, materials, dimensions, museum and description texts, and it fades the panel in when the
 * state machine enters ArtefactSynopsis and out on any other state. Opening registers with the
 * back-button controller once the fade-in ends, and closing unregisters and, if still in
 * ArtefactSynopsis, steps the state machine back. Globe artefacts leave the previous texts
 * untouched. Orientation changes swap the portrait and landscape variants.
 */
using UnityEngine;
using UnityEngine.UI;

public class Synopsis : MonoBehaviour, IBackButtonResponder
{
	public GameObject content;

    public Text title;
    public Text chapter;
    public Text date;
    public Text origin;
    public Text materialsLandscape;
    public Text materialsPortrait;
    public Text dimensionsLandscape;
    public Text dimensionsPortrait;
    public Text description;
    public Text whereToFind;
    public Text countLandscape;
    public Text countPortrait;
    public Text contentProvider;
    public Text contentProviderName;
    public Text modelCopyright;

    public ScrollRect scrollRect;

    public Museum museum;
    public GameObject[] spacersPortrait;

    /// <summary>
    /// Turns true only when the fade-in completes, so an Open during the fade-in restarts it.
    /// </summary>
    private bool isOpened;
    private bool shouldShowTitleCard;

    private CanvasGroup canvasGroup;
    private ArtefactData _data;

    LeanTweenType ease = LeanTweenType.easeInOutQuad;
    float speed = 0.2f;

    /// <summary>
    /// canvasGroup must be read before Reset, which sets its alpha.
    /// </summary>
    void Start()
    {
        canvasGroup = content.GetComponent<CanvasGroup>();

        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
        StateMachine.OnStateChange += OnStateChange;
        Reset();

        UpdateVisibility();
        ApplicationController.instance.EventOrientationChanged += HandleEventOrientationChanged;
    }

    void HandleEventOrientationChanged ()
    {
        UpdateVisibility ();
    }

    void UpdateVisibility()
    {
        VisibilityUtils.ToggleVisibility(materialsPortrait.gameObject, !ScreenUtils.IsLandscape());
        VisibilityUtils.ToggleVisibility(materialsLandscape.gameObject, ScreenUtils.IsLandscape());

        VisibilityUtils.ToggleVisibility(dimensionsPortrait.gameObject, !ScreenUtils.IsLandscape());
        VisibilityUtils.ToggleVisibility(dimensionsLandscape.gameObject, ScreenUtils.IsLandscape());

        VisibilityUtils.ToggleVisibility(countPortrait.gameObject, !ScreenUtils.IsLandscape());
        VisibilityUtils.ToggleVisibility(countLandscape.gameObject, ScreenUtils.IsLandscape());

        foreach(GameObject item in spacersPortrait)
        {
            VisibilityUtils.ToggleVisibility(item, !ScreenUtils.IsLandscape(), false);
        }
    }

    void OnStateChange()
    {
        var state = StateMachine.Instance.currentState;

        switch (state)
        {
            case StateMachine.State.ArtefactSynopsis:
                Open();
                break;
            default:
                Close();
                break;
        }
    }

    void OnDestroy()
    {
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
        StateMachine.OnStateChange -= OnStateChange;
        ApplicationController.instance.EventOrientationChanged -= HandleEventOrientationChanged;
    }

    void OnArtefactLoaded(Artefact artefact)
    {
        shouldShowTitleCard = !artefact.isGlobe;

        _data = artefact.artefactData;

        if(shouldShowTitleCard)
        {
            EpisodeData episodeData = AssetLoader.instance.GetEpisodeAt(artefact.artefactData.episode);
			title.text = artefact.artefactData.title.ToUpper();
            chapter.text = episodeData.title.ToUpper();

            SetTextWithPrefix(origin, artefact.artefactData.origin, GlobalStrings.AppCopy["ARTEFACT_ORIGIN_PREFIX"] + " ");
            SetTextWithPrefix(date, artefact.artefactData.date, GlobalStrings.AppCopy["ARTEFACT_DATE_PREFIX"] + " ");
            SetTextWithPrefix(materialsLandscape, artefact.artefactData.materials, GlobalStrings.AppCopy["ARTEFACT_MATERIAL_PREFIX"] + " ");
            SetTextWithPrefix(materialsPortrait, artefact.artefactData.materials, GlobalStrings.AppCopy["ARTEFACT_MATERIAL_PREFIX"] + " ");
            SetTextWithPrefix(dimensionsLandscape, artefact.artefactData.dimensions, GlobalStrings.AppCopy["ARTEFACT_DIMENSIONS_PREFIX"] + " ");
            SetTextWithPrefix(dimensionsPortrait, artefact.artefactData.dimensions, GlobalStrings.AppCopy["ARTEFACT_DIMENSIONS_PREFIX"] + " ");

            if (!string.IsNullOrEmpty(artefact.artefactData.museumName))
            {
                contentProvider.gameObject.SetActive(true);

                // The provider prefix itself is passed as the text with an empty prefix, so it
                // shows only when the copy string is non-empty.
                SetTextWithPrefix(contentProvider, GlobalStrings.AppCopy["ARTEFACT_CONTENT_PROVIDER_PREFIX"] + " ", "");
                SetTextWithPrefix(contentProviderName, artefact.artefactData.museumName, "");

                museum.SetData(artefact);
                museum.gameObject.SetActive(true);
            }
            else
            {
                museum.gameObject.SetActive(false);
                contentProvider.gameObject.SetActive(false);
            }

            description.text = artefact.artefactData.description;
            whereToFind.text = artefact.artefactData.museumInfo;
            modelCopyright.text = artefact.artefactData.modelCopyright ?? GlobalStrings.AppCopy["SYNOPSIS_DEFAULT_MODEL_COPYRIGHT"];

            SetArtefactCount(artefact, episodeData);

            UpdateVisibility();
        }
    }

    public void ContentProvidedByClick() {
        // Uses _data from the last loaded artefact, which may be a globe.
        AnalyticsController.instance.TrackLink("Museum", _data.museumURL);
        Application.OpenURL(_data.museumURL);
    }

    /// <summary>
    /// Hides the field when text is null or empty, so a missing value leaves no lone prefix;
    /// otherwise shows prefix plus text.
    /// </summary>
    void SetTextWithPrefix(Text textField, string text, string prefix = "")
    {
        if(!string.IsNullOrEmpty(text))
        {
            textField.text = prefix + text;
            textField.gameObject.SetActive(true);
        }
        else
        {
            textField.gameObject.SetActive(false);
        }
    }

    void SetArtefactCount(Artefact artefact, EpisodeData episode)
    {
        int artefactIndex = 0;
		int totalArtefacts = episode.artefacts.Length;

		// Finds the artefact's position in its episode by comparing the data with ==; with no
		// match the index stays 0 and the count reads as the first, e.g. index 2 of 8 gives
		// arguments 3 and 8.
		for(int i = 0; i < episode.artefacts.Length; i++)
		{
			if (artefact.artefactData == episode.artefacts[i])
			{  
				artefactIndex = i;
				break;
			}
		}

        string text = string.Format(GlobalStrings.AppCopy["ARTEFACT_COUNT"], artefactIndex + 1, totalArtefacts);
        countPortrait.text  = text;
        countLandscape.text = text;
    }

    public void Open()
    {
        if (isOpened) { return; }

        AnalyticsController.instance.TrackScreen("Synopsis");

        // Scrolls the panel back to the top on each open.
        scrollRect.verticalNormalizedPosition = 1.0f;

        // Cancelling first stops a running fade-out, whose OnClose would otherwise hide the
        // content after this fade-in.
        LeanTween.cancel(content);
			
        content.SetActive(true);
        LeanTween.alphaCanvas(canvasGroup, 1f, speed).setEase(ease).setOnComplete(OnOpen);
	}

	void OnOpen()
	{
        // Back-button registration waits for the fade-in, so Back during the fade has nothing to
        // pop here.
        BackButtonController.instance.Push(this);
        isOpened = true;
	}

    public void OnBack()
    {
        Close();
    }

	public void Close()
	{
		// Content stays active from Open until OnClose, so a Close during the fade-in cancels it.
		if (!content.activeSelf) { return; }

		LeanTween.cancel(content);

		LeanTween.alphaCanvas(canvasGroup, 0f, speed).setEase(ease).setOnComplete(OnClose);
	}

	void OnClose()
	{
        // Steps back only if the state is still ArtefactSynopsis; when Close came from a state
        // change, the machine has already left it.
        BackButtonController.instance.Pop(this);
		content.SetActive(false);
		isOpened = false;

        if (StateMachine.Instance.IsCurrentState(StateMachine.State.ArtefactSynopsis))
        {
            StateMachine.Instance.ChangeToPreviousState();
        }
	}

	void Reset()
	{
		// Starts hidden at alpha 0 so the first Open fades in from fully transparent.
		LeanTween.cancel(content);

		canvasGroup.alpha = 0f;

		content.SetActive(false);

		isOpened = false;
	}
}
