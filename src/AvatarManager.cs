/*
 * Spawns one avatar object for each friend whose map data arrives from NetworkManager, skipping
 * the local user. Listening runs only between OnEnable and OnDisable. A friend's avatar is built
 * once from the FriendAvatar prefab and stored on its FriendData, and later events just hand it
 * the fresh data.
 */
using System.Collections.Generic;
using UnityEngine;
using PRIRATRO;

public class AvatarManager : MonoBehaviour {
    public List<GameObject> avatars = new List<GameObject>();

	void OnEnable ()
    {
        NetworkManager.OnFriendOnMapLoaded += this.CreateAvatar;
	}

    void OnDisable()
    {
        NetworkManager.OnFriendOnMapLoaded -= this.CreateAvatar;
    }

    void CreateAvatar(FriendData _FriendData)
    {
        if(_FriendData.userID == NetworkManager.UserID)
        {
            return;
        }

        GameObject avatar = _FriendData.avatar;

        if(avatar == null)
        {
            avatar = Instantiate(Resources.Load ("Prefabs/FriendAvatar")) as GameObject;
            avatars.Add(avatar);
            _FriendData.avatar = avatar;
            avatar.transform.SetParent(this.transform);
        }

        avatar.GetComponent<FriendAvatar>().FriendData = _FriendData;       
    }
}
