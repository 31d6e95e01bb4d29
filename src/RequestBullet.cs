/*
 * Notification badge that stays hidden until a positive count arrives. UpdateNotificationCounter
 * stores the count, shows it as text, and shows the badge only when the count is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class RequestBullet : MonoBehaviour
{
  [SerializeField]
  private Text m_CountText;

  private int m_Count;
  public int Count { get { return m_Count; } }

  private void Awake()
  {
    // Starts hidden until the first count arrives.
    this.gameObject.SetActive(false);
  }

  public void UpdateNotificationCounter(int _Count)
  {
    this.m_Count = _Count;

    this.gameObject.SetActive(_Count > 0);
    this.m_CountText.text = _Count.ToString();
  }
}
