/*
 * Item view for one episode entry that shows the title in upper case and keeps a 1-based id set
 * directly from position, without InitWithData. Clicking the item already centred marks the
 * carousel Selected and, if the episode has artefacts, asks the carousel to expand it. Clicking
 * any other item scrolls to it with animation and sound.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable
public class EpisodesCarouselItem : CarouselItem
{
    private EpisodeData episodeData;

    public void InitWithEpisodeData(EpisodeData data, int position, Carousel c)
    {
        this.episodeData = data;
        this.carousel = c;
        RectTransform rectTransform = transform.gameObject.transform.GetComponent<RectTransform>();

        if (carousel != null)
        {
            rectTransform.sizeDelta = new Vector2(carousel.itemSize, rectTransform.sizeDelta.y);
        }

        if (data != null)
        {
            SetLabelText(data.title.ToUpper());
        }

        id = position;
    }

    private void SetLabelText(string s)
    {
        Text text = label.GetComponent<Text>();
        text.text = s;
    }

    public override void OnItemClick()
    {
        if (carousel.IsItemSelected(id - 1))
        {
            carousel.ChangeState(Carousel.State.Selected);

            // The expand call casts the owner to EpisodesCarousel, so items of this type must
            // belong to one.
            if (episodeData.artefacts.Length > 0)
            {
                ((EpisodesCarousel)carousel).DispatchOnEpisodeExpanded();
            }
        }
        else
        {
            carousel.ScrollToItem(id - 1, true, true, false);
        }
    }
}
