/*
 * Base class for windows opened and closed by MenuManager. OpenWindow and CloseWindow handle the
 * shared steps: the dimming overlay, open and close sounds, the touch lock and the open clip
 * (Animation clip 0) and close clip (clip 1). They then hand off to OpenWindowInternal and
 * CloseWindowInternal for subclass work. Virtual queries such as BlockAction, BlockMapScrolling
 * and ShouldBlockInput default to true and are combined by MenuManager over all opened menus.
 */
using System;
using System.Collections;
using All;
using All.Txt;
using I2.Loc;
using OBTETEC;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Zenject;
using StaffMenus;

[RequireComponent(typeof(Animation))]
public class Menu : MonoBehaviour
{
	[Inject] protected TouchLock _touchLock;

    [Inject] protected SFXManager _sfxManager;
    [Inject] protected MusicManager _musicManager;

	/// <summary>
	/// Token from TouchLock held while the window is open; it is released on close or when opening
	/// fails.
	/// </summary>
	private object _lock;

	[FormerlySerializedAs("closeButton")]
        [SerializeField] protected Button m_closeButton;
    [SerializeField] Animation m_animation;
    /// <summary>
    /// Clip names in the order the Animation component enumerates them; index 0 is the open clip
    /// and index 1 the close clip. It stays null when there are no clips.
    /// </summary>
    string[] m_animationNames;
    /// <summary>
    /// Set only by OpenWindow and CloseWindow, so a second OpenWindow skips the setup but still
    /// calls OpenWindowInternal.
    /// </summary>
    protected bool m_open { get; private set; }
    [FormerlySerializedAs("hasOverlayWhenEnabled")]
        [SerializeField] bool m_hasOverlayWhenEnabled = true;

	public void Stack()
	{
		MonoBehaviourSingleton<MenuManager>.Instance.StackMenu(this);
	}

	/// <summary>
	/// Gets a value indicating whether this instance can be close by return.
	/// </summary>
	/// <returns><c>true</c> if this instance can be close by return; otherwise, <c>false</c>.</returns>
	public virtual bool CanBeCloseByReturn()
	{
		return m_closeButton != null;
	}

	protected virtual void Awake()
	{
		if(m_closeButton != null)
		{
			m_closeButton.onClick.AddListener(OnCloseButtonOrOverlayClicked);
		}
		SetupAnimations();
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}

	public void OpenWindow()
	{
		try
		{
			if(!m_open)
			{
				if(!gameObject.activeInHierarchy)
				{
					gameObject.SetActive(true);
				}

				// Menus without an overlay open silently and do not count toward MenuManager's
				// overlay stack.
				if(m_hasOverlayWhenEnabled)
				{
					_sfxManager.Play(SFX.menuOpen);
					MonoBehaviourSingleton<MenuManager>.Instance.SetOverlay(true, this);
				}

                if(HasAnimation(0)){
                    PlayAnimation(0);
                }

				m_open = true;

                if (ShouldBlockInput())
                {
                    // The lock name includes the GameObject name, which tells locks from different
                    // menus apart.
                    _lock = _touchLock.Lock(name + ".Menu.OpenWindow");
                }
				MonoBehaviourSingleton<MenuManager>.Instance.HideBlockPanel();
			}
			OpenWindowInternal();
		}
		catch
		{
			gameObject.SetActive(false);
			MonoBehaviourSingleton<MenuManager>.Instance.SetOverlay(false, this);
			m_open = false;
			if (_lock != null)
			{
				_touchLock.Unlock(_lock);
				_lock = null;
			}
			throw;
		}
	}

	protected virtual void OpenWindowInternal()
	{
	}

	public void CloseWindow(bool skipAnimation = false)
	{
		try
		{
			// The subclass hook runs before the m_open check, so it also runs for a window that is
			// already closed.
			CloseWindowInternal();

			if(m_open)
			{
				//desactivate overlay
				if(m_hasOverlayWhenEnabled)
				{
                    PlayClick();

					_sfxManager.Play(SFX.menuClose);

					MonoBehaviourSingleton<MenuManager>.Instance.SetOverlay(false, this);
				}

                if(!skipAnimation && HasAnimation(1)){
                    // The coroutine runs on MenuManager rather than on this object, so it can keep
                    // going no matter what state this object is in, and it deactivates the window
                    // once the close clip ends.
                    MonoBehaviourSingleton<MenuManager>.Instance.StartCoroutine(PlayThenDisable(1));
                }else{
					// Subclasses that return true from HasTweenAnimation stay active here and are
					// expected to call OnTweenAnimationEnd to hide themselves.
					if(!skipAnimation && HasTweenAnimation())
						//Wait until animation ends to hide.
					{
					}
					else
					{
						if(gameObject.activeInHierarchy)
						{
							gameObject.SetActive(false);
						}
					}
                }

				MonoBehaviourSingleton<MenuManager>.Instance.StartCoroutine(WaitAndActiveInput());
				m_open = false;
			}
		}
		catch
		{
			gameObject.SetActive(false);
			MonoBehaviourSingleton<MenuManager>.Instance.SetOverlay(false, this);
			m_open = false;
			throw;
		}
		finally
		{
			// Runs on success and on failure alike, so the touch lock taken in OpenWindow never
			// outlives a CloseWindow call.
			if (_lock != null)
			{
				_touchLock.Unlock(_lock);
				_lock = null;
			}
		}
	}

	protected virtual void CloseWindowInternal()
	{
	}

	protected void OnTweenAnimationEnd()
	{
		gameObject.SetActive(false);
	}

	public virtual void OnCloseButtonOrOverlayClicked()
	{
        if (!IsPlayingAnimation(0) && m_closeButton != null && m_closeButton.enabled && m_closeButton.IsInteractable())
		{
			MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu(this);
		}
	}
	public bool IsPlayingAnimation(int _AnimIndex = -1)
	{
        // With the default -1 it reports whether any clip is playing. With an index it also
        // requires that the clip count is greater than that index.
        return _AnimIndex == -1?m_animation.isPlaying:(HasAnimation(_AnimIndex) && m_animation.isPlaying);
	}

    /// <summary>
    /// Dispatches by GameObject name: names containing "gratzWord" and the name "CompleteLabel"
    /// both run CloseWindowInternal, and any other name does nothing.
    /// </summary>
    public virtual void OnFinished()  //used by animation events
    {
        if (name.Contains("gratzWord"))
        {
            OnFinishedGratzWord();

        }
        else if (name == "CompleteLabel")
        {
            OnFinishedCompleteLabel();
        }
    }
	private void PlayClick()
	{

        _sfxManager.PlayClick();
	}

    IEnumerator WaitAndActiveInput()
    {
        yield return new WaitForEndOfFrame();
		if (_lock != null)
        {
			_touchLock.Unlock(_lock);
			_lock = null;
		}
    }

    public void HideOverlayPrematurely(){
            MonoBehaviourSingleton<MenuManager>.Instance.SetOverlay(false, this);
    }

    private void OnFinishedCompleteLabel()
    {
        CloseWindowInternal();

    }
    private void OnFinishedGratzWord()
    {
        CloseWindowInternal();
    }

	public virtual void BackToMap()
    {
        // Resets timeScale to 1 after starting the map transition, so a paused game resumes normal
        // time.
        FakeLoadingScreenManager fakeLoading = MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<FakeLoadingScreenManager>();
        fakeLoading.GoToMap();
		Time.timeScale = 1f;
	}

    #region Animation
    void SetupAnimations()
    {
        // Components with no clips leave m_animationNames null; HasAnimation checks the clip count
        // before any index is used.
        if (m_animation != null && m_animation.GetClipCount() > 0)
        {
            m_animationNames = new string[m_animation.GetClipCount()];
            int i = 0;
            foreach (AnimationState anim in m_animation)
            {
                m_animationNames[i] = anim.name;
                i++;
            }
        }
    }

    string PlayAnimation(int id)
    {
        // While another clip is playing, the new one blends in over 0.5 seconds instead of cutting
        // over.
        if (m_animation.isPlaying)
        {
            m_animation.CrossFade(m_animationNames[id], 0.5f);
        }
        else
        {
            m_animation.Play(m_animationNames[id]);
        }
        return m_animationNames[id];
    }

    bool HasAnimation(int id)
    {
            return m_animation != null && m_animation.GetClipCount() > id;
    }

    public AnimationClip GetOpenAnimation()
    {
        return HasAnimation(0) ? m_animation.GetClip(m_animationNames[0]) : null;
    }

    public AnimationClip GetCloseAnimation()
    {
        return HasAnimation(1) ? m_animation.GetClip(m_animationNames[1]) : null;
    }

	protected virtual bool HasTweenAnimation()
	{
		return false;
	}

    IEnumerator PlayThenDisable(int id)
    {
        string state = PlayAnimation(id);
        // Waits the full length of the clip, not counting any crossfade.
        yield return new WaitForSeconds(m_animation[state].length);
        gameObject.SetActive(false);
    }

	public virtual bool BlockMapScrolling()
	{
		return true;
	}

	public virtual bool BlockAction()
	{
		return true;
	}
	public virtual void OnAction()
	{

	}

	public virtual bool ShouldBlockInput()
	{
		return true;
	}

	#endregion

	public virtual bool HudCatInFrontOfOverlay
	{
		get
		{
			return false;
		}
	}
}
