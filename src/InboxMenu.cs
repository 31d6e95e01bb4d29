/*
 * Scene references for the inbox menu that InboxController fills, toggles and reads; it adds no
 * behaviour of its own to Menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class InboxMenu : Menu
{
  public Transform CellsRoot;
  public LifeRequestView LifeRequestViewPrefab;
  public Button AcceptAllButton;
  public RequestBullet Chip;
  [Header("Facebook")]
  public GameObject ConnectButtonWrapper;
  public GameObject FacebookGift;
}
