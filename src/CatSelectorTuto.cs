/*
 * Runs a guided tutorial over the cat selector menu as a chain of coroutines: pick a cat, hold on
 * one, drag to pet it until its gauge fills, then tap the close button. Each step shows a
 * localized message and an animated pointer, then waits on a flag (m_WaitingClick,
 * m_WaitHoldingDone or m_WaitDragDone) that Update clears from mouse input. Each step starts the
 * next with StartCoroutine, and Step2 restarts Step1 if the mouse is released before the gauge is
 * full. The static m_LockCatSelection is set from the hold step onward and cleared when the
 * tutorial ends.
 */
using I2.Loc;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;
using OBTETEC;

public class CatSelectorTuto : MonoBehaviour
{
    [Inject] private TouchLock m_touchLock;

    public static bool m_LockCatSelection = false;
	public static bool m_LockPetting = false;
	[SerializeField] Canvas m_Canvas;
	[SerializeField] Image m_Image;
	[SerializeField] Button m_Button;
	[SerializeField] GameObject m_MessageBox;
	[SerializeField] RectTransform m_Pointer;
	[SerializeField] RectTransform m_CloseButton;
	[SerializeField] RectTransform m_TutoCloseButton;
	[SerializeField] RectTransform m_EndPos;
	RectTransform m_CurrentRectTransform;
	Action m_EndStepAction = null;
	bool m_WaitingClick = false;
	bool m_WaitHoldingDone = false;
	bool m_WaitDragDone = false;
	bool m_NeedStepBack = false;
	float m_StartHolding = 0f;
	/// <summary>
	/// Holds the running pointer animation so Update can stop it once its step's condition is met.
	/// </summary>
	Coroutine m_StepCo = null;

	public void LaunchTuto()
	{
		StartCoroutine(DoTutorial());
	}

	IEnumerator DoTutorial()
	{
		// Quits without starting if some other menu is open on top of the cat selector.
		if(MonoBehaviourSingleton<MenuManager>.Instance.IsMenuOpen() && !MonoBehaviourSingleton<MenuManager>.Instance.IsOnTop<CatSelectorMenu>())
		{
			yield break;
		}

		// Sets the menu's local Z to 500 at once (zero duration); Step3 puts it back to 0.
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().transform.DOLocalMoveZ(500f, 0f);
		m_Canvas.enabled = true;
		yield return m_Image.DOFade(0.8f, 0.3f).WaitForCompletion();
		StartCoroutine(Step0());
	}

	IEnumerator Step0()
	{
		yield return ShowInstructionMessage(0, Vector2.zero);
		SelectableCat _Cat = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().GetUnselectedCat();
		RectTransform rt = _Cat.m_TutoPos.transform as RectTransform;
		// Shifts the cat 5 units along -Z while it is highlighted; the same offset is undone once
		// the step ends.
		_Cat.transform.position += Vector3.back * 5;
		ShowPointingFinger(rt, rt.position.x > 0f, true, -20);
		m_CurrentRectTransform = rt;
		
		// Waits for a full selection cycle: first for the lock to turn on, then for it to turn off
		// again.
		yield return new WaitUntil(() => MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().m_SelectionLocked);
		yield return new WaitUntil(() => { return !MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().m_SelectionLocked;  });

		_Cat.transform.position -= Vector3.back * 5;
		DisableTutoObj();
		// Fetches the unselected cat again, because the selection has just changed.
		_Cat = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().GetUnselectedCat();
		StartCoroutine(Step1(_Cat));
	}

	IEnumerator Step1(SelectableCat _Cat)
	{
		yield return ShowInstructionMessage(2, Vector2.zero);
		RectTransform rt = _Cat.m_TutoPos.transform as RectTransform;
		_Cat.transform.position += Vector3.back * 5;
		ShowPointingFinger(rt, rt.position.x > 0f, true, -20);
		m_CurrentRectTransform = rt;

		m_LockCatSelection = true;
		m_WaitHoldingDone = true;
		m_StepCo = StartCoroutine(StartHoldingPointer());

		yield return new WaitUntil(() => { return !m_WaitHoldingDone; });

		_Cat.transform.position -= Vector3.back * 5;
		DisableTutoObj();

		StartCoroutine(Step2(_Cat));
	}

	IEnumerator Step2(SelectableCat _Cat)
	{
		m_WaitDragDone = true;

		yield return ShowInstructionMessage(3, Vector2.up * 400f);
		ShowPointingFinger(m_EndPos, false, false, -20);

		m_StepCo = StartCoroutine(StartPettingPointer());

		// The step-back flag is checked after each frame's yield, so a release seen by Update is
		// handled on the next frame.
		while(m_WaitDragDone)
		{
			yield return null;

			if(m_NeedStepBack)
			{
				DisableTutoObj();
				m_WaitDragDone = false;
				m_NeedStepBack = false;
				StartCoroutine(Step1(_Cat));
				yield break;
			}

			if(_Cat.m_PettingGauge >= 1f) { m_WaitDragDone = false; }
		}

		DisableTutoObj();
        
        // Waits for the petting release before moving on; with m_WaitDragDone already false, that
        // release does not trigger a step back.
        yield return new WaitUntil(() => Input.GetMouseButtonUp(0));

        StartCoroutine(Step3());
	}

	IEnumerator Step3()
	{
		yield return ShowInstructionMessage(4, Vector2.zero);
        // The added Canvas overrides sorting on the overlay's layer with order 1, drawing the
        // close button above the tutorial canvas; it is destroyed at the end.
        Canvas canvas = m_CloseButton.gameObject.AddComponent<Canvas>();
		ShowPointingFinger(m_TutoCloseButton, true, true, 40);
		m_CurrentRectTransform = m_CloseButton;
        canvas.overrideSorting = true;
        canvas.sortingLayerID = m_Canvas.sortingLayerID;
        canvas.sortingOrder = 1;
        m_WaitingClick = true;

		yield return new WaitUntil(() => { return !m_WaitingClick; });

		DisableTutoObj();
        Destroy(canvas);
        m_Canvas.enabled = false;
		m_LockCatSelection = false;
		GameData.SetCatSelectorTutorialDone(true);
		MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().transform.DOLocalMoveZ(0, 0f);
		MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<CatSelectorMenu>();
	}

	IEnumerator ShowInstructionMessage(int _Index, Vector2 _MessagePos)
	{
		// Keys are built from the index, e.g. 3 gives "CatSelector3"; an empty result skips the
		// message entirely.
		string msg = ScriptLocalization.Get("CatSelector" + _Index);
		
		if(msg.Length > 0)
		{
			m_MessageBox.gameObject.SetActive(true);
			m_MessageBox.GetComponentInChildren<Text>().text = msg;
			m_MessageBox.transform.DOComplete();
			// The box starts 64 units below its target and slides up into place over 0.2 seconds.
			m_MessageBox.transform.localPosition = _MessagePos + Vector2.down * 64;

			yield return null;

			yield return m_MessageBox.transform.DOLocalMove(_MessagePos, 0.2f, true).SetEase(Ease.OutQuart).WaitForCompletion();
		}
	}

	IEnumerator StartHoldingPointer()
	{
		RectTransform rt = MonoBehaviourSingleton<MenuManager>.Instance.GetMenu<CatSelectorMenu>().GetUnselectedCat().m_TutoPos.transform as RectTransform;
		bool flipX = rt.position.x > 0f;

		while(m_WaitHoldingDone)
		{
			// Nudges the pointer 15 units diagonally, e.g. (+15,-15) when flipX is true, then
			// back; DOComplete snaps any leftover tween before the next loop.
			m_Pointer.DOAnchorPos(m_Pointer.anchoredPosition + new Vector2(flipX ? 1 : -1, -1) * 15, 0.3f);
			yield return new WaitForSeconds(1.5f);
			m_Pointer.DOAnchorPos(m_Pointer.anchoredPosition + new Vector2(flipX ? -1 : 1, 1) * 15, 0.3f);
			yield return new WaitForSeconds(0.2f);
			m_Pointer.DOComplete();
		}
	}

	IEnumerator StartPettingPointer()
	{
		while(m_WaitDragDone)
		{
			// Swings the pointer 100 units up-right and back, once per second, to show the drag
			// motion.
			m_Pointer.DOAnchorPos(m_Pointer.anchoredPosition + new Vector2(1, 1) * 100, 0.5f);
			yield return new WaitForSeconds(0.5f);
			m_Pointer.DOAnchorPos(m_Pointer.anchoredPosition + new Vector2(1, 1) * -100, 0.5f);
			yield return new WaitForSeconds(0.5f);
			m_Pointer.DOComplete();
		}
	}

	YieldInstruction ShowPointingFinger(RectTransform obj, bool flipX, bool flipY, float _Offset)
	{
		m_Pointer.gameObject.SetActive(true);
		m_Pointer.transform.position = obj.transform.position;
		// Moves the pointer to a corner of the target rect; e.g. flipX true, xMin -50, offset -20
		// gives (-50 + -20) × 0.9 = -63 on x.
		m_Pointer.anchoredPosition += new Vector2(flipX ? obj.rect.xMin + _Offset : obj.rect.xMax - _Offset, flipY ? obj.rect.yMax - _Offset : obj.rect.yMin + _Offset) * 0.9f;
		// Negative scale on an axis mirrors the pointer graphic so it faces the target.
		return m_Pointer.DOScale(new Vector3(flipX ? -1 : 1, flipY ? -1 : 1, 1), 0.2f).SetEase(Ease.OutBack).WaitForCompletion();
	}

	bool IsOnButton(Vector3 _MousePosition)
	{
		return RectTransformUtility.RectangleContainsScreenPoint(m_CurrentRectTransform, _MousePosition, Camera.main);
	}

	void Update()
	{
		// The else-if chain means only one waiting flag is handled per frame, with click checked
		// first.
		if(m_WaitingClick && Input.GetMouseButtonUp(0) && IsOnButton(Input.mousePosition))
		{
			m_Pointer.gameObject.SetActive(false);
			m_WaitingClick = false;
		}
		else if(m_WaitHoldingDone && Input.GetMouseButton(0) && IsOnButton(Input.mousePosition))
		{
			// The hold timer restarts on each press inside the rect; holding there for more than
			// one second completes the step.
			if(Input.GetMouseButtonDown(0)) { m_StartHolding = Time.time; }
			if(m_StartHolding + 1f < Time.time) { m_WaitHoldingDone = false; StopCoroutine(m_StepCo); }
		}
		else if(m_WaitDragDone && Input.GetMouseButtonUp(0))
		{
			// Any release during the drag step, wherever it happens, makes Step2 go back to Step1.
			m_NeedStepBack = true;
			StopCoroutine(m_StepCo);
		}
	}

	void DisableTutoObj()
	{
		m_MessageBox.gameObject.SetActive(false);
		m_Pointer.gameObject.SetActive(false);
	}
}
