/*
 * Drives the cat's Animator from the game state every frame. On the map it keeps an idle loop
 * going. Any animation other than an idle or petting one falls back to Idle1. Once an idle clip is
 * 90 percent done, Idle1 hands over to a random other idle, and every other idle returns to Idle1.
 * On the board it sets the Inactive and LowMove bools each frame and holds both false during the
 * win states. Boosters use PlayAnim, GetClip and the UpdateZ coroutine to stage their own
 * sequences.
 */
using DG.Tweening;
using OBTETEC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class CatAnimController : MonoBehaviour
{
    [SerializeField] private Animator _anim;
    [SerializeField] private int _numberOfIdles = 5;

    /// <summary>
    /// Name last passed to PlayAnim. Play and the trigger methods leave it unchanged, and
    /// IsCrossFading compares the Animator's state against it.
    /// </summary>
    private string _currentAnim = "Idle1";
    private float _LastActivityTime;
    /// <summary>
    /// Seconds after the last ResetLastActivityTime call before Inactive turns on; with activity
    /// reset at 3 s, it turns on at 13 s.
    /// </summary>
    private float _InactivityMinTime = 10;

    void Update()
    {
        if (GameLoop.State == GameState.Map)
        {
            MapAnim();
            return;
        }

        BoardAnim();
    }

    void MapAnim()
    {
        if(!_currentAnim.StartsWith("Idle")
            && !_currentAnim.StartsWith("Petting"))
        {
            PlayDefaultIdle();
        }

        // Skipped while time is paused, so no idle switch fires then.
        if (Time.timeScale != 0 && _currentAnim.StartsWith("Idle"))
        {
            var state = _anim.GetCurrentAnimatorStateInfo(0);
            // Until the cross-fade lands in the requested state, normalizedTime belongs to the
            // previous state and must not trigger a switch.
            if (!IsCrossFading(state) && state.normalizedTime >= 0.9f)
            {
                if (_currentAnim == "Idle1")
                {
                    // The integer upper bound is exclusive, so with five idles this picks Idle2
                    // through Idle5.
                    int idleNumber = UnityEngine.Random.Range(2, _numberOfIdles + 1);
                    string animName = "Idle" + idleNumber;
                    PlayAnim(animName);
                    return;
                }

                PlayDefaultIdle();
            }
        }
    }

    void BoardAnim()
    {
        bool isStateWin = GameLoop.State == GameState.PreWinAnimations || GameLoop.State == GameState.Win;

        if (Time.time >= _LastActivityTime + _InactivityMinTime && isStateWin == false)
            SetBoardBool("Inactive", true);
        else
            SetBoardBool("Inactive", false);
        
        if (LevelManager.Instance.RemainingMovesLow && isStateWin == false)
            SetBoardBool("LowMove", true);
        else
            SetBoardBool("LowMove", false);
    }

    public void Jump()
    {
        PlayAnim("Jump");
    }

    public void PlayWin()
    {
        PlayAnim("WinStart");
    }

    public void PlayDefaultIdle()
    {
        PlayAnim("Idle1");
    }

    public void SetPetting()
    {
        PlayAnim("PettingStart");
    }

    public void SetPettingState(float _Value)
    {
        _anim.SetFloat("pettingState", _Value);
    }

    public void OnSubmit(TriggerContext context)
    {
        foreach (var link in context.chainLinks)
        {
            foreach (var pair in link.finalActions)
            {
                if (YarnBall.IsYarnball(pair.Key.BlockType))
                {
                    SetBoardTrigger("Happy");
                }
            }
        }
    }

    public AnimationClip GetClip(string name)
    {
        // Returns the first clip with exactly that name, or null when none matches.
        return _anim.runtimeAnimatorController.animationClips.Where(x => x.name == name).FirstOrDefault();
    }

    public void PlayAnim(string name)
    {
        _currentAnim = name;
        _anim.CrossFade(name, .1f);
    }

    public void Play(string name)
    {
        _anim.Play(name);
    }

    bool IsCrossFading(AnimatorStateInfo state)
    {
        return state.IsName(_currentAnim) == false;
    }

    public void StartLevel()
    {
        PlayAnim("StartLevel");
        ResetLastActivityTime();
    }

    public void ResetLastActivityTime()
    {
        _LastActivityTime = Time.time;
    }

    public void SetBoardTrigger(string _TriggerName)
    {
        _anim.SetTrigger(_TriggerName);
    }

    public void PlayCharm()
    {
        SetBoardTrigger("Charm");
    }

    public void SetBoardBool(string _BoolName, bool _Active)
    {
        _anim.SetBool(_BoolName, _Active);
    }

    /// <summary>
    /// Never ends on its own, so the caller must stop it and restore the scale. It scales root by
    /// startZ over the root's current depth, both measured from a plane cameraOffset in front of
    /// the camera. With the camera at z -10 and offset -2, that plane sits at -8, so a root that
    /// starts at 0 and moves to -4 doubles in scale.
    /// </summary>
    public IEnumerator UpdateZ(Transform root, Vector3 startPos, Vector3 startScale, float cameraOffset = 30)
    {
        float camZ = Camera.main.transform.position.z - cameraOffset;
        float startZ = camZ - startPos.z;

        while (true)
        {
            var z = camZ - root.position.z;
            root.localScale = startZ / z * startScale;
            yield return null;
        }
    }
}
