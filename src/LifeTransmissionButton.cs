/*
 * On tap, opens the friend picker in its send-lives skin and hands the chosen friend IDs, with
 * this button's configured transmission type, to the inbox controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class LifeTransmissionButton : MonoBehaviour, IPointerClickHandler
{
  private FriendPickerController _friendPicker;
  private InboxController _inbox;

  [SerializeField]
  private LifeTransmissionType _typeOfTransmission;

  /// <summary>
  /// Called by Zenject injection, which has to happen before any click is handled.
  /// </summary>
  [Inject]
  public void Construct(FriendPickerController _friendPicker, InboxController _inbox)
  {
    this._friendPicker = _friendPicker;
    this._inbox = _inbox;
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    this._friendPicker.Open(FriendPickerSkin.SendLives, (string[] friendIDs) =>
    {
      this._inbox.EmitLifeTransmissions(this._typeOfTransmission, friendIDs);
    });
  }
}
