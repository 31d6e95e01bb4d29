/*
 * Shows a bubble while the player's canvas point is outside the main camera's orthographic view,
 * and hides it when the point returns. Each frame the visibility test is stored in KeepOldVal, and
 * its Current and Previous values mark the transitions. On going off-screen, the bubble pops from
 * the player's spot while the player shrinks. While off-screen, the bubble eases toward its docked
 * spot. On return, the bubble shrinks away and the player scales back.
 */
using UnityEngine;
using DG.Tweening;
using ExtensionMethods;


public class PlayerAvatarBubble : MonoBehaviour {

   [SerializeField] public Transform m_Bubble;
   [SerializeField] private GameObject m_Canvas;
    

   private KeepOldVal<bool> m_IsActive;
   private Vector3 m_initialScale;

   private Vector3 m_CanvasOffset;
   private Vector3 m_DockedPosition;

    void Start () {

	   m_IsActive.Set (false);

	   m_initialScale = m_Bubble.localScale;
	   // The offset and docked position are captured once, so later layout moves of the canvas or
	   // bubble aren't picked up.
	   m_CanvasOffset = m_Canvas.transform.position - transform.position;
	   m_DockedPosition = m_Bubble.position;
    }

	void Update() 
	{
		var playerIsOnScreen = Camera.main.OrthoViewportRectInWorldUnits().Contains(transform.position + m_CanvasOffset);
		
		m_IsActive.Set(playerIsOnScreen == false);
		
		if (m_IsActive.Current == true)
		{
			if (m_IsActive.Previous == false)
			{
				m_Bubble.position = transform.position + m_CanvasOffset;
				m_Bubble.localScale = m_initialScale* 0.3f;
				
				m_Bubble.DOKill ();
				
				m_Bubble.DOScale (m_initialScale, 0.5f).SetEase (Ease.OutExpo);
				transform.DOScale (0, 0.2f);
			}

			// Covers 4 × deltaTime of the remaining gap each frame, e.g. about 6.7% per frame at
			// 60 fps.
			m_Bubble.position += (m_DockedPosition - m_Bubble.position) * Time.deltaTime * 4.0f;
		}
		else if (m_IsActive.Previous == true)
		{
			m_Bubble.DOKill ();
			m_Bubble.DOScale (m_initialScale * 0.3f, 0.2f).SetEase (Ease.InExpo);
			
			var s = DOTween.Sequence ();
			s.Append (m_Bubble.DOScale (Vector3.zero, 0.2f).SetEase (Ease.InExpo));
			s.Append (transform.DOScale (1, 0.3f).SetEase (Ease.InExpo));
			s.Play ();
		}
	}

	public bool IsActive()
	{
		return m_IsActive.Current;
	}
}
