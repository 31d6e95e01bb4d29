/*
 * Friend-picker row that shows a friend's name, waits for the picture if it is not loaded yet, and
 * toggles its check mark through SetSelected.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FriendPickerCell : MonoBehaviour 
{
	public Image Picture;
	public Text Name;
	public Button CheckBox;
	public GameObject CheckMark;
	
	public void Initialize(SelectableFriend friend)
	{
		Name.text = friend.Data.Name;
		
		if(friend.Data.picture == null)
		{
            StartCoroutine(WaitPictureLoaded(friend.Data.FacebookID));
		}
		else
		{
			Picture.sprite = friend.Data.picture;
		}
	}
	
	public void SetSelected(bool selected)
	{
		CheckMark.SetActive(selected);
    }

    /// <summary>
    /// Checks FacebookManager.Friends each frame for this FacebookID, then waits until that
    /// friend's picture is set. It keeps running until then, or until the object is disabled.
    /// </summary>
    IEnumerator WaitPictureLoaded(string _FriendID)
    {
        FriendData _FriendData = null;
        while (_FriendData == null) {
            _FriendData = FacebookManager.Friends.Find((T) => {
                return T.FacebookID == _FriendID;
            });
            yield return null;
        }

        yield return new WaitUntil(() => _FriendData.picture != null);

        Picture.sprite = _FriendData.picture;
    }
}
