/*
 * Plays the shared button-click sound through the sound controller whenever the attached UI object
 * receives a pointer click.
 */
using MELLAFEN;
using UnityEngine.EventSystems;

namespace MELLAFEN {
	public class OnClickSfx : UnityEngine.MonoBehaviour, IPointerClickHandler
	{
	    public void OnPointerClick(PointerEventData eventData) {
	        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
	    }
	}
}
