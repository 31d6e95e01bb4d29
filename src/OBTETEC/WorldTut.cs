/*
 * Runs a step-by-step tutorial overlay on the world map. A full-screen darkened canvas blocks
 * input while each step lifts chosen UI objects above it, shows a localized message and waits for
 * a click. Launch starts the RunChapter coroutine, which for every step calls
 * SetupClickListenersAndHighlightObj, shows the message, pointer and bounce, waits for
 * wasClickedSwitch, then calls RestoreObj to undo the sorting changes and listeners. The click
 * flag is shared: onClick and HandleClickSkip set it, and RunChapter clears it after each wait.
 * objData is filled by the setup call and read back by RestoreObj for the same step before the
 * next setup replaces it.
 */
using System.Collections;
using System.Collections.Generic;
using OBTETEC;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using I2.Loc;
using Zenject;

namespace OBTETEC {
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(GraphicRaycaster))]
	[RequireComponent(typeof(Image))]
	[RequireComponent(typeof(Button))]
	public class WorldTut : MonoBehaviour {
		/// <summary>
		/// Indexed by the number passed to Launch; chapter 0 is the one started automatically when
		/// the map state is entered.
		/// </summary>
		[SerializeField]
		Chapter[] Chapters;

		[Header("Local refs")]
		[SerializeField]
		public GameObject MessageBox;
		[SerializeField]
		public Text MessageText;
		[SerializeField]
		public Button MessageNextButton;
		[SerializeField]
		public Button SkipButton;
		[SerializeField]
		public RectTransform Pointer;
		/// <summary>
		/// Message keys are prefix + chapter infix + step index, e.g. infix "A" at step 2 gives
		/// "TutPostcardsA2".
		/// </summary>
		[SerializeField]
		public string MessagesKeyPrefix = "TutPostcards";

		[System.Serializable]
		public struct Chapter {
			public string MessagesKeyInfix;
			public WorldTutStep[] Steps;
		}

		[Inject] TouchLock m_touchLock;
		[Inject] RightMenu m_RightMenu;
		[Inject] HUDCat m_HUDCat;


		/// <summary>
		/// HandleClickOverlay and ShowInstructionMessage read these to find the current step, so
		/// they must match what RunChapter is processing.
		/// </summary>
		int chapterIndex;
		int stepIndex;

		/// <summary>
		/// Set by onClick or by skip; RunChapter waits on it and resets it after every step.
		/// </summary>
		bool wasClickedSwitch;
		/// <summary>
		/// Ends the step loop after the current step's cleanup; reset only when a new chapter
		/// starts.
		/// </summary>
		bool hasSkippedSwitch;

		UnityAction onClick;

		Canvas canvas;
		Image image;
		Button button;

		void OnEnable() {
			canvas = GetComponent<Canvas>();
			image = GetComponent<Image>();
			button = GetComponent<Button>();
			// hackfor aspect-ratio change.
			GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width + 1, Screen.height + 1) * 2;
			// One delegate instance is kept so RemoveListener in RestoreObj matches the exact
			// object added during setup.
			onClick = delegate { wasClickedSwitch = true; };
			SkipButton.onClick.AddListener(HandleClickSkip);
			GameLoop.OnMapState += LaunchFirstChapter;
		}
		void OnDisable() {
			SkipButton.onClick.RemoveListener(HandleClickSkip);
			GameLoop.OnMapState -= LaunchFirstChapter;
		}

		// The first chapter runs when the world map shows until it has ended once, skipped or not.
		void LaunchFirstChapter() {
			if (!GameData.HasDoneWorldTut(0)) {
				Launch(0, () => GameData.SetWorldTutDone(0));
			}
		}

		//------------------------------------------------------
		public void Launch(int chapter, System.Action callback) {
			// The enabled canvas acts as the "running" flag: an out-of-range chapter or a Launch
			// while one is showing does nothing, and that callback is never invoked.
			chapterIndex = chapter;
			if (chapterIndex >= 0 && chapterIndex < Chapters.Length) {
				if (!canvas.enabled) {
					hasSkippedSwitch = false;
					StartCoroutine(RunChapter(callback));
                    m_HUDCat.ActiveHUDCat(false, false);
                }
			}
		}

		//------------------------------------------------------
		IEnumerator RunChapter(System.Action callback) {
			// Input stays locked for the whole chapter and is released when the using block exits,
			// before the callback runs.
			using (m_touchLock.GetDisposableLock("WorldTut.RunChapter")) {
				canvas.enabled = true;
				// Turn to extra overlay to darken
				WorldTutStep[] steps = Chapters[chapterIndex].Steps;
				stepIndex = 0;
				yield return image.DOFade(0.8f, 0.3f).WaitForCompletion();

				do {
					// Before the second step the right menu is opened and given half a second, so
					// later steps can highlight its contents.
					if (stepIndex == 1) {
						m_RightMenu.OpenMenu();
						yield return new WaitForSeconds(0.5f);
					}
					WorldTutStep step = steps[stepIndex];
					MessageNextButton.gameObject.SetActive(step.kind == WorldTutStep.Kind.ClickNext);
					// Get secondary behaviour to handle
					IWorldTutEnabled receiver = step.optionalReceiver && step.optionalReceiver is IWorldTutEnabled ?
												step.optionalReceiver as IWorldTutEnabled : null;
					SetupClickListenersAndHighlightObj(step);
					if (receiver != null) {
						receiver.DoTutorialStep(step.param);
					}

					yield return ShowInstructionMessage(step);
					if (!step.hidePointer && step.kind == WorldTutStep.Kind.ClickObject) {
						ShowPointingFinger(step.objs[0], step.flipPointerX, step.flipPointerY);
					}
					foreach (RectTransform objItem in step.objs) {
						ScaleButtonsUpThenDown(objItem);
					}
					yield return ShowNextButtonMaybe(step);
					// The overlay listener only plays feedback and never sets the flag, so tapping
					// the dark area does not advance; only onClick or skip do.
					button.onClick.AddListener(HandleClickOverlay);
					yield return new WaitUntil(() => wasClickedSwitch);
					button.onClick.RemoveListener(HandleClickOverlay);
					wasClickedSwitch = false;
					foreach (RectTransform objItem in step.objs) {
						objItem.transform.DOComplete();
					}

					if (!step.hidePointer && step.kind == WorldTutStep.Kind.ClickObject) {
						Pointer.DOKill();
						Pointer.DOScale(0, 0.065f).SetEase(Ease.InQuad);
					}

					if (receiver != null) {
						receiver.EndTutorialStep();
					}
					RestoreObj(step);
					// Delays of 0.1 s or less are ignored; longer ones fade the overlay out, wait,
					// and fade it back in.
					if (step.delayBeforeNext > 0.1f) {
						yield return image.DOFade(0, 0.1f).WaitForCompletion();
						yield return new WaitForSeconds(step.delayBeforeNext);
						yield return image.DOFade(0.8f, 0.25f).WaitForCompletion();
					}

					stepIndex++;
				}
				while (stepIndex < steps.Length && !hasSkippedSwitch);
				canvas.enabled = false;
			}
			// Runs after the lock is released and also after a skip, so the first chapter counts
			// as done either way.
			callback();
		}

		//------------------------------------------------------
		struct ObjData {
			public Canvas tempCanvas;
			public GraphicRaycaster tempGraphicRaycaster;
			public int originalSortingLayerID;
			public int originalSortingOrder;
		}
		ObjData[] objData;
		/// <summary>
		/// Each highlighted object without a Canvas gets a temporary override-sorting Canvas plus a
		/// GraphicRaycaster so it still receives clicks. Every object is then moved to the
		/// overlay's sorting layer at order 1, with its original values saved in objData at the
		/// same index.
		/// </summary>
		void SetupClickListenersAndHighlightObj(WorldTutStep step) {
			objData = new ObjData[step.objs.Length];
			for (int i = 0; i < step.objs.Length; i++) {
				RectTransform objItem = step.objs[i];
				Canvas objCanvas = objItem.GetComponent<Canvas>();
				if (!objCanvas) {
					objData[i].tempCanvas = objCanvas = objItem.gameObject.AddComponent<Canvas>();
					objData[i].tempGraphicRaycaster = objItem.gameObject.AddComponent<GraphicRaycaster>();
					objCanvas.overrideSorting = true;
				}

				
				objData[i].originalSortingLayerID = objCanvas.sortingLayerID;
				objData[i].originalSortingOrder = objCanvas.sortingOrder;
				objCanvas.sortingLayerID = canvas.sortingLayerID;
				objCanvas.sortingOrder = 1;
			}

			if (step.kind == WorldTutStep.Kind.ClickObject) {
				for (int k = 0; k < step.objs.Length; k++) {
					RectTransform objItem = step.objs[k];
					
					if (step.kind == WorldTutStep.Kind.ClickObject) {
						Button objButton = objItem.GetComponent<Button>();
						if (objButton) {
							objButton.onClick.AddListener(onClick);
						}
					}
				}
			} else if (step.kind == WorldTutStep.Kind.ClickNext) {
				MessageNextButton.onClick.AddListener(onClick);
			}
		}


		IEnumerator ShowInstructionMessage(WorldTutStep step) {
			string msg = ReplaceTags(ScriptLocalization.Get(MessagesKeyPrefix + Chapters[chapterIndex].MessagesKeyInfix + stepIndex));
			// An empty translation leaves the box hidden, since RestoreObj deactivated it.
			if (msg.Length > 0) {
				MessageBox.gameObject.SetActive(true);
				MessageText.text = msg;
				MessageBox.transform.DOComplete();
				// The box starts 64 units below its target and slides up over 0.2 s.
				MessageBox.transform.localPosition = step.messageBoxPos + Vector2.down * 64;
				yield return null;
				yield return MessageBox.transform.DOLocalMove(step.messageBoxPos, 0.2f, true).SetEase(Ease.OutQuart).WaitForCompletion();
			}
		}
		IEnumerator ShowNextButtonMaybe(WorldTutStep step) {
			if (step.kind == WorldTutStep.Kind.ClickNext) {
				MessageNextButton.transform.localScale = Vector3.zero;
				yield return null;
				yield return MessageNextButton.transform.DOScale(Vector3.one, 0.2f).WaitForCompletion();
			}
		}
		YieldInstruction ShowPointingFinger(RectTransform obj, bool flipX, bool flipY) {
			Pointer.position = obj.position;
			// The finger goes to a corner inset 40 units, scaled by 0.9: for a centered 200x100
			// rect unflipped, (100-40, -50+40)*0.9 = (54, -9).
			Pointer.anchoredPosition += new Vector2(flipX ? obj.rect.xMin + 40 : obj.rect.xMax - 40, flipY ? obj.rect.yMax - 40 : obj.rect.yMin + 40) * 0.9f;
			// A negative scale mirrors the finger image to match the flipped corner.
			return Pointer.DOScale(new Vector3(flipX ? -1 : 1, flipY ? -1 : 1, 1), 0.2f).SetEase(Ease.OutBack).WaitForCompletion();
		}


		//-----------------------------------------
		// Looks like a bouncy button
		YieldInstruction ScaleButtonsUpThenDown(RectTransform obj) {
			if (obj.GetComponent<Button>()) {
				var originalScale = obj.transform.localScale;
				// Grows the width by 30 units: width 150 gives 180/150 = 1.2.
				var scaleIncreaseFactor = (obj.rect.width + 30f) / obj.rect.width;

				obj.transform.DOScale(originalScale * scaleIncreaseFactor, 0.3f).SetEase(Ease.OutQuad);
				// RunChapter discards this instruction, so all bounces play together without being
				// awaited.
				return obj.transform.DOScale(originalScale, 0.3f).SetDelay(0.3f).SetEase(Ease.OutQuad).WaitForCompletion();
			}
			return null;
		}

		void RestoreObj(WorldTutStep step) {
			MessageBox.gameObject.SetActive(false);

			if (step.kind == WorldTutStep.Kind.ClickObject) {
				for (int i = 0; i < step.objs.Length; i++) {
					Button objButton = step.objs[i].GetComponent<Button>();
					if (objButton) {
						objButton.onClick.RemoveListener(onClick);
					}
				}
			} else if (step.kind == WorldTutStep.Kind.ClickNext) {
				MessageNextButton.onClick.RemoveListener(onClick);
			}

			for (int i = 0; i < step.objs.Length; i++) {
				Canvas objCanvas = step.objs[i].GetComponent<Canvas>();
				// Relies on every highlighted object having a Canvas, whether it was already there
				// or added during setup.
				objCanvas.sortingLayerID = objData[i].originalSortingLayerID;
				objCanvas.sortingOrder = objData[i].originalSortingOrder;
				if (objData[i].tempGraphicRaycaster) {
					// The raycaster is removed immediately because it depends on the Canvas that
					// is destroyed next.
					DestroyImmediate(objData[i].tempGraphicRaycaster);
				}
				Destroy(objData[i].tempCanvas);
			}
			objData = null;
		}

		
		void HandleClickOverlay() {
			var step = Chapters[chapterIndex].Steps[stepIndex];
			if (step.kind == WorldTutStep.Kind.ClickObject) {
				Pointer.DOComplete();
				// The punch moves against the corner the finger sits at, away from the object.
				Pointer.DOPunchAnchorPos(new Vector2(step.flipPointerX ? 1 : -1, step.flipPointerY ? -1 : 1) * 15, 0.3f, 2, 0.5f);
				step.objs[0].DOComplete();

				// Width plus 10 gives a factor above 1, so the punch is negative and briefly
				// shrinks the object: width 100 gives -0.1.
				var scaleIncreaseFactor = (step.objs[0].rect.width + 10f) / step.objs[0].rect.width;
				step.objs[0].transform.DOPunchScale(Vector3.one * (1 - scaleIncreaseFactor), 0.3f, 1, 0.2f).SetEase(Ease.OutQuad).WaitForCompletion();
			} else if (step.kind == WorldTutStep.Kind.ClickNext) {
				// The Next button's looping Animation is paused during the punch and restarted
				// when it completes.
				MessageNextButton.GetComponent<Animation>().Stop();
				MessageNextButton.transform.DOComplete();
				MessageNextButton.transform.DOPunchScale(Vector3.one * 0.2f, 0.3f, 2, 0.5f).OnComplete(()=> {
					MessageNextButton.GetComponent<Animation>().Play();
				});
			}
		}
		/// <summary>
		/// Setting both flags releases the current wait and ends the loop after this step, so
		/// restore and callback still run.
		/// </summary>
		void HandleClickSkip() {
			wasClickedSwitch = true;
			hasSkippedSwitch = true;
		}

		string ReplaceTags(string msg) {
			// Converts the message's short color tags into rich-text color tags for the Text
			// component.
			return msg.Replace("<c1>", "<color=#29b1ff>")
			.Replace("</c1>", "</color>");
		}

		[System.Serializable]
		public struct WorldTutStep {
			public enum Kind { ClickObject = 0, ClickNext = 1 }

			public Kind kind;
			/// <summary>
			/// For ClickObject steps, objs[0] is the one the pointer targets and the overlay click
			/// punches, so those steps need at least one entry.
			/// </summary>
			public RectTransform[] objs;
			public Component optionalReceiver;
			public int param;

			public bool hidePointer;
			public bool flipPointerX;
			public bool flipPointerY;
			public Vector2 messageBoxPos;
			/// <summary>
			/// Seconds to wait with the overlay hidden after this step; values up to 0.1 are
			/// ignored.
			/// </summary>
			public float delayBeforeNext;
		}
	}
}
