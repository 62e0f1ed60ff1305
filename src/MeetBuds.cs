/*
 * Shows the Map3D page only if the character info screen reports that it closed.
 */
using UnityEngine;

public class MeetBuds : MonoBehaviour
{
    public void CloseMeetTheBuds()
    {
		if(MonoService<CharacterIntoScreenController>.Instance.CloseCharacterInfoUI())
		{
			CloseMe();
		}
    }

    void CloseMe()
    {
        MonoService<UIAssistant>.Instance.ShowPage("Map3D");
    }

}
