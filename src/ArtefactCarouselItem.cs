/*
 * One entry of the artefact carousel: it shows the artefact's title and a subtitle built from date
 * and origin, sets its width from the carousel, and shows a "new" marker until UserProgress
 * records a visit. A click on the selected entry loads the artefact, and a click on any other
 * entry scrolls to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArtefactCarouselItem : CarouselItem
{
	public Button button;

	public GameObject subTitle;

	public GameObject newContainer;

	private ArtefactData artefactData;
	
	public void InitWithEpisodeData(ArtefactData data, int position, Carousel c)
	{
        // The button stays off until UpdateStyle enables it for accessibility.
        button.enabled = false;

		artefactData = data;
		carousel = c;

		newContainer.gameObject.SetActive (!UserProgress.instance.HasVisitedArtefact(data.id));
		
		RectTransform rect = this.gameObject.transform.GetComponent<RectTransform>();

		if (carousel != null) 
		{
			rect.sizeDelta = new Vector2(carousel.itemSize, rect.sizeDelta.y);
		}
		
		// Insets the entry 50 units on each side.
		rect.offsetMin = new Vector2 (50, rect.offsetMin.y);
		rect.offsetMax = new Vector2 (-50, rect.offsetMax.y);
		
		if(data != null)
		{
			SetLabelText(data.title.ToUpper());

			// The subtitle joins date and origin; "1850" and "Paris" give "1850, Paris", a lone
			// origin stands alone, and neither leaves it empty.
			string subTitle = string.Empty;

			if(!string.IsNullOrEmpty(data.date))
			{
				subTitle = data.date;
			}
			
			if(!string.IsNullOrEmpty(data.origin))
			{
				if(!string.IsNullOrEmpty(subTitle))
				{
					subTitle += ", ";
				}

				subTitle += data.origin;

			}
			
			SetSubTitleText(subTitle);
		}
		
		// id holds the 1-based position, so the carousel calls below use id - 1.
		id = position;
	}
	
	void SetLabelText(string s)
	{
		Text txt = label.GetComponent<Text>();
		txt.text = s;
	}

	void SetSubTitleText(string s)
	{
		Text txt = subTitle.GetComponent<Text>();
		txt.text = s;
	}
	
	public override void OnItemClick()
	{
        if (carousel.IsItemSelected(id - 1))
        {
            AudioManager.instance.PlaySFX("carouselSelect");

            carousel.ChangeState(Carousel.State.Selected);

            ((ArtefactCarousel)carousel).DispatchOnLoadArtefact(artefactData);
        }
        else
        {
            carousel.ScrollToItem(id - 1, true, true, false);
        }
    }

	public override void UpdateStyle(float scale, float alpha)
	{
		base.UpdateStyle (scale, alpha);

		// The button works only when the accessibility manager is on and this entry is the
		// selected one.
		button.enabled = UAP_AccessibilityManager.IsEnabled () && carousel.IsItemSelected (id - 1);
	}
}
