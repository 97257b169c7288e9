using UnityEngine;

/// <summary>
/// The globe screen: open while the state machine is in Navigation, and the route through which the
/// navigation UI loads an artefact or the globe.
/// </summary>
public class Navigation : Singleton<Navigation>
{
    public delegate void NavigationWillOpen();
    public static event NavigationWillOpen OnNavigationWillOpen;

    public delegate void LoadArtefact(string id, ArtefactData data);
    public static event LoadArtefact OnLoadArtefact;

    public GameObject navigationUI;

    public bool IsOpen { get; private set; }

    private Artefact loaded;

    protected override void Awake()
    {
        base.Awake();
        navigationUI.SetActive(false);

        StateMachine.OnStateChange += OnStateChange;
        ArtefactLoader.OnArtefactLoaded += OnArtefactLoaded;
        ArtefactCarousel.OnLoadArtefact += OnCarouselLoadArtefact;
        DownloadAll.OnReturnToGlobe += LoadGlobe;
    }

    void OnDestroy()
    {
        StateMachine.OnStateChange -= OnStateChange;
        ArtefactLoader.OnArtefactLoaded -= OnArtefactLoaded;
        ArtefactCarousel.OnLoadArtefact -= OnCarouselLoadArtefact;
        DownloadAll.OnReturnToGlobe -= LoadGlobe;
    }

    void OnStateChange()
    {
        bool open = StateMachine.Instance.IsCurrentState(StateMachine.State.Navigation);

        // The UI shows first, so listeners can start coroutines on it; a carousel that has not
        // started yet reads IsOpen in its Start instead.
        IsOpen = open;
        navigationUI.SetActive(open);

        if (open && OnNavigationWillOpen != null)
        {
            OnNavigationWillOpen();
        }
    }

    void OnArtefactLoaded(Artefact artefact)
    {
        loaded = artefact;
    }

    void OnCarouselLoadArtefact(ArtefactData data)
    {
        LoadNewArtefact(data.id, data);
    }

    public void LoadNewArtefact(string id, ArtefactData data)
    {
        if (OnLoadArtefact != null)
        {
            OnLoadArtefact(id, data);
        }
    }

    public void LoadGlobe()
    {
        // The tutorial's last step asks for the globe, so going to it ends the tutorial; the globe
        // then opens the globe screen as it does after the tutorial.
        if (!Settings.Instance.IsTutorialDone() && Tutorial.Instance.IsCurrentState(Tutorial.State.Globe))
        {
            Tutorial.Instance.StopTutorial();
        }

        // The loaded model turns null once it is destroyed, so only a globe still on show is kept.
        if (loaded != null && loaded.isGlobe)
        {
            return;
        }

        LoadNewArtefact("globe", null);
    }
}
