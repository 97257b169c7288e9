/*
 * Plays a keyed sound on each click of the Button, from its own library if one is set, otherwise
 * from AudioManager's default library; a key that is not found plays nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ButtonAudio : MonoBehaviour
{
	[SerializeField]
	private string _audioKey;

	[SerializeField]
	private AudioLibrary _audioLibrary;
	
	protected void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}
	
	private void OnClick()
	{
		if (_audioLibrary != null)
		{
			AudioManager.instance.PlaySFX(_audioKey, _audioLibrary);
		}
		else
		{
			AudioManager.instance.PlaySFX(_audioKey);
		}
	}
}
