/*
 * Quests menu exposing the container and prefab for quest rows.
 */
using UnityEngine;

public class MenuQuests : Menu
{
	public RectTransform QuestsContainer;
	public GameObject QuestItemPrefab;
}
