using UnityEngine;

/// <summary>
/// Plain data holder for one friend's IDs, name, picture and progress.
/// </summary>
public class FriendData
{
	public int StarCount;
	public string userID;
	public string FacebookID;
	public string Name;
	public Sprite picture;
	public GameObject avatar;
	public int lastUnlockedLevel = -1;
}
