/*
 * Keeps touch input locked while this object is enabled, and releases the lock at the end of the
 * frame after it is disabled. The lock handle is stored in _lock between OnEnable and the release.
 * CloseMenu plays the close sounds and deactivates the object, which leads to the release in
 * OnDisable.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class BlockMouseWhileEnabled : MonoBehaviour
{
    [Inject] private OBTETEC.TouchLock _touchLock;
    [Inject] private SFXManager _sfxManager;
    private object _lock = null;

    void OnEnable ()
    {
        // The null check keeps a re-enable from taking a second lock while a deferred release is
        // still pending.
        if (_lock == null)
        {
            _lock = _touchLock.Lock(gameObject.name + ".BlockMouseWhileEnabled.OnEnable");
        }
    }

    void OnDisable ()
    {

        // The coroutine runs on LevelManager because this object is being disabled. Waiting until
        // the end of the frame keeps the click that closed it from reaching anything underneath.
        if(LevelManager.Instance != null)
            LevelManager.Instance.StartCoroutine(WaitUntilClickEventEndAndUnlock());
        else
        {
            // With no LevelManager there is nothing to host the coroutine, so the lock is released
            // at once.
            _touchLock.Unlock(_lock);
            _lock = null;
        }
    }

    private IEnumerator WaitUntilClickEventEndAndUnlock()
    {
        yield return new WaitForEndOfFrame();

        _touchLock.Unlock(_lock);
        _lock = null;
    }

    public void CloseMenu()
    {
        _sfxManager.PlayClick();
        _sfxManager.Play(SFX.menuClose);

        gameObject.SetActive(false);
    }
}
