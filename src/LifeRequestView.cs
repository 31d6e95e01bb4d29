/*
 * Renders one inbox row over several frames. It waits until the friend list is loaded, then picks
 * the icon and localized message for the transmission type and stripes the background by index.
 * Last, it waits for the sender's picture.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class LifeRequestView : MonoBehaviour
{
  public Image Picture;
  public Text FriendText;
  public GameObject Life;
  public GameObject Envelope;

  [Header("Colors")]
  [SerializeField] private Color m_EvenColor;
  [SerializeField] private Color m_OddColor;

  public void Initialize(LifeTransmission requestData, int index)
  {
    this.StartCoroutine(this.InitializeCoroutine(requestData, index));
  }

  private IEnumerator InitializeCoroutine(LifeTransmission requestData, int index)
  {
    if (FacebookManager.Friends.Count == 0)
    {
      yield return new WaitUntil(() => FacebookManager.Friends.Count > 0);
    }

    // When the sender is not among the friends, the row keeps its text but gets no picture.
    FriendData friendData = FacebookManager.Friends.Find(x => x.FacebookID == requestData.sender);
    string friendText = string.Empty;

    switch (requestData.type)
    {
      case LifeTransmissionType.Sent:
        this.Life.SetActive(true);
        this.Envelope.SetActive(false);
        friendText = I2.Loc.ScriptLocalization.XSentYouALife;
        break;
      case LifeTransmissionType.SentBack:
        this.Life.SetActive(true);
        this.Envelope.SetActive(false);
        friendText = I2.Loc.ScriptLocalization.XSentYouALifeBack;
        break;
      case LifeTransmissionType.Asked:
        this.Life.SetActive(false);
        this.Envelope.SetActive(true);
        friendText = I2.Loc.ScriptLocalization.XIsOutOfLives;
        break;
    }

    this.RefreshIndex(index);

    // The label's existing text is the format template: {0} receives the friend name, or empty
    // when unknown, and {1} the type message.
    this.FriendText.text = string.Format(this.FriendText.text, friendData != null ? friendData.Name : string.Empty, friendText);
    if (friendData == null)
    {
      yield break;
    }
    if (friendData.picture == null)
    {
      yield return new WaitUntil(() => friendData.picture != null);
    }
    this.Picture.sprite = friendData.picture;
  }

  public void RefreshIndex(int newIndex)
  {
    // Odd indices get m_OddColor; even ones, including 0, get m_EvenColor.
    this.GetComponent<Image>().color = newIndex % 2 != 0 ? this.m_OddColor : this.m_EvenColor;
  }
}
