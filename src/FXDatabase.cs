/*
 * Plays the visual, sound and haptic effects for board events, driving them with coroutines and
 * DOTween tweens on pooled objects from the injected FX and SFX managers. The finalizer coroutines
 * take a TriggerChainLink, animate its initiator and targets, and erase its finalActions through
 * TriggerChainLink.EraseInstant or EraseAround. A caller that yields on a finalizer waits until
 * the animation is over. Shared state includes the highlights dictionary of fusion halos, one
 * reusable level halo with its last parent and position, the booster selection FX, and goalFinish,
 * which limits the goal-complete effect to one pending run. Pooled objects that were parented to
 * blocks or UI are moved back under their pool's transform before they are returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;
using TapticPlugin;
using Object = UnityEngine.Object;

/// <summary>
/// Almost every method plays through the injected _fxManager or _sfxManager, so injection must be
/// done before any call. Coroutines run on this component, so disabling it stops pending effects
/// and their callbacks.
/// </summary>
public class FXDatabase : MonoBehaviourSingleton<FXDatabase>
{
    [HeaderAttribute("Shared")]
    [SerializeField] string fxLayerName = "FX";
    [SerializeField] float fusionDuration = 0.5f;
    [SerializeField] float powerupCreationDuration = 0.3f;

    [HeaderAttribute("Shake")]
    [SerializeField] float shakeDuration = 0.25f;
    [SerializeField] float shakeStrenght = 0.2f;
    [SerializeField] int shakeVibrato = 15;
    [SerializeField] float shakeRandomness = 90f;
    [SerializeField] bool shakeFadeOut = true;
    
    [HeaderAttribute("Mouse")]
    [SerializeField] float mouseSpeed = 0.07f;

    [HeaderAttribute("Dynamite")]
    [SerializeField] float dynamiteDuration = 0.25f;

    [HeaderAttribute("Goal")]
    [SerializeField] float goalEndscale = 0.33f;
    [SerializeField] float goalDuration = 0.7f;
    /// <summary>
    /// Non-null while PlayCollectGoalFinish is pending. While it is set, more completing goals do
    /// not start a second finish effect.
    /// </summary>
    Coroutine goalFinish;

    [HeaderAttribute("Score Popup")]
    [SerializeField] float scorePopupOffsetY = 0.75f;

    [HeaderAttribute("Ice")]
    [SerializeField] float iceAppearDelay = 0.5f;

    [HeaderAttribute("Yarnball")]
    [SerializeField] float trailFireRate = 0.02f;
    [SerializeField] float trailDuration = 0.5f;
    [SerializeField] float yarnAfterDelay = 0.4f;

    [InjectAttribute]
    BoosterManager _boostManager;

    [SpaceAttribute]
    [SerializeField] int trailSortingOrder;

    [InjectAttribute]
    FXManager _fxManager;
    [InjectAttribute]
    SFXManager _sfxManager;
    
    /// <summary>
    /// Maps each powerup that shows a fusion halo to its pooled halo. Entries are added by
    /// HighlightPowerupFusions and removed only by StopHighligth, which also returns the halo.
    /// </summary>
    Dictionary<Block, PooledObject> highlights = new Dictionary<Block, PooledObject>();
    /// <summary>
    /// Where the level halo was before its latest move. PlaceCurrentLevelHalo saves it and
    /// ResetHalo uses it to undo that one move.
    /// </summary>
    Vector3 previousHaloPosition;
    Transform previousHaloParent;
    /// <summary>
    /// currentLevelHalo is spawned once and reused after that. selectionFx is non-null only while a
    /// booster selection is shown.
    /// </summary>
    PooledObject currentLevelHalo, selectionFx;

    public IEnumerator MouseFinalizer(TriggerChainLink chainLink)
    {
        // Only the Mouse type fires horizontally; any other initiator type fires vertically.
        bool horizontal = chainLink.initiatorType == BlockType.Mouse;

        FireMouse(chainLink.initiatorSpace.WorldPosition, horizontal);
        // EraseAround gets mouseSpeed as its speed argument. This coroutine ends when the erase
        // does, so the caller waits for the whole sweep.
        yield return StartCoroutine(TriggerChainLink.EraseAround(chainLink.initiatorSpace, chainLink.finalActions, mouseSpeed));
    }

    void FireMouse(Vector3 pos, bool horizontal)
    {
        _sfxManager.Play(SFX.mouse);
        PooledObject mouseFxObject = _fxManager.Play(FX.powerupMouseH, pos);
        // Setting transform.right turns the single horizontal mouse FX to point along the chosen
        // axis, so Vector2.up gives a vertical shot.
        mouseFxObject.transform.right = (horizontal) ? Vector2.right : Vector2.up;
    }

    public IEnumerator DynamiteFinalizer(TriggerChainLink chainLink)
    {
        Vector3 pos = chainLink.initiatorSpace.WorldPosition;

        // Targets are erased at once, before the explosion FX starts. The wait for
        // dynamiteDuration then holds the chain while the blast plays.
        TriggerChainLink.EraseInstant(chainLink.finalActions);
        _sfxManager.Play(SFX.dynamite);
        _fxManager.Play(FX.powerupDynamite, pos);

        CamShake(shakeDuration, shakeStrenght, shakeVibrato, shakeRandomness, shakeFadeOut);
        yield return new WaitForSeconds(dynamiteDuration);
    }

    /// <summary>
    /// Shakes with the serialized settings. SharedYarnFinalizer and MouseDynamiteFinalizer call it
    /// this way.
    /// </summary>
    public void CamShake()
    {
        CamShake(shakeDuration, shakeStrenght, shakeVibrato, shakeRandomness, shakeFadeOut);
    }

    void CamShake(float duration, float strength, int vibrato, float randomness, bool fadeOut)
    {
        // Completing the running camera tween first snaps it back to its resting point, so the
        // start position read just below is that point and shakes never drift when stacked.
        Camera.main.DOKill(true);
        // The start position is recorded and restored on completion, so the camera ends exactly
        // where it began despite the random offsets.
        Vector3 camStartPos = Camera.main.transform.position;
        Camera.main.DOShakePosition(duration, strength, vibrato, randomness, true).OnComplete(() => Camera.main.transform.position = camStartPos);

        foreach (Block block in LevelManager.Instance.Board.GetAllBlocks())
        {
            // Falling blocks are skipped because the completion callback would snap them back to a
            // position they have already left.
            if (!block.IsFalling) {
                Vector3 startPos = block.transform.position;
                // Strength 0.05, vibrato 10, randomness 30, no snapping, fade out. Afterwards each
                // block is put back at its recorded position.
                block.transform.DOShakePosition(dynamiteDuration, 0.05f, 10, 30, false, true).OnComplete(() => block.transform.position = startPos);
            }
        }
    }

    public IEnumerator MouseDynamiteFinalizer(TriggerChainLink chainLink)
    {
        Vector3 pos = chainLink.initiatorSpace.WorldPosition;

        _fxManager.Play(FX.fusion_mouse_dynamite, pos);
        // The one-second wait lets the fusion FX play before the mice fire and the board shakes.
        yield return new WaitForSeconds(1);
        CamShake();
        _sfxManager.Play(SFX.doubleMouse);

        // Six mice cover three rows and three columns. With offset 0.75, horizontal shots start at
        // y+0.75, y and y−0.75, and vertical shots start at x+0.75, x and x−0.75.
        float offset = 0.75f;
        FireMouse(pos + offset * Vector3.up, true);
        FireMouse(pos, true);
        FireMouse(pos - offset * Vector3.up, true);
        FireMouse(pos + offset * Vector3.right, false);
        FireMouse(pos, false);
        FireMouse(pos - offset * Vector3.right, false);

        TapticManager.Impact(ImpactFeedback.Midium);

        yield return StartCoroutine(TriggerChainLink.EraseAround(chainLink.initiatorSpace, chainLink.finalActions, mouseSpeed));
    }

    public IEnumerator DoubleMouseFinalizer(TriggerChainLink chainLink)
    {

        Vector3 pos = chainLink.initiatorSpace.WorldPosition;

        _sfxManager.Play(SFX.doubleMouse);
        // Two mouse FX start from the same point, one pointing right and one pointing up, covering
        // the initiator's row and column.
        PooledObject mouseFxObject = _fxManager.Play(FX.powerupMouseH, pos);
        mouseFxObject.transform.right = Vector2.right;

        PooledObject mouseFxObject2 = _fxManager.Play(FX.powerupMouseH, pos);
        mouseFxObject2.transform.right = Vector2.up;

        TapticManager.Impact(ImpactFeedback.Midium);

        yield return StartCoroutine(TriggerChainLink.EraseAround(chainLink.initiatorSpace, chainLink.finalActions, mouseSpeed));
    }

    public IEnumerator DoubleDynamiteFinalizer(TriggerChainLink chainLink)
    {
        _sfxManager.Play(SFX.bigLayer);
        _fxManager.Play(FX.doubleDynamite, chainLink.initiatorSpace.WorldPosition);

        // The FX plays for 0.9 s before the shake and erase, then the coroutine holds 1 s more, so
        // it takes 1.9 s in all.
        yield return new WaitForSeconds(0.9f);

        CamShake(shakeDuration, shakeStrenght, shakeVibrato, shakeRandomness, shakeFadeOut);
        TapticManager.Impact(ImpactFeedback.Midium);

        TriggerChainLink.EraseInstant(chainLink.finalActions);
        yield return new WaitForSeconds(1f);  
    }

    [SpaceAttribute]
    [SerializeField] float doubleYarnDuration = 2f;
    [SerializeField] float doubleYarnDestroyWaveSpeed = 0.1f;

    public IEnumerator DoubleYarnFinalizer(TriggerChainLink chainLink)
    {
        _fxManager.Play(FX.doubleYarn, chainLink.initiatorSpace.WorldPosition);
        TapticManager.Impact(ImpactFeedback.Heavy);

        // The erase wave starts only after doubleYarnDuration (2 s by default) and runs at
        // doubleYarnDestroyWaveSpeed.
        yield return new WaitForSeconds(doubleYarnDuration);

        _sfxManager.Play(SFX.bigLayer);
        yield return StartCoroutine(TriggerChainLink.EraseAround(chainLink.initiatorSpace, chainLink.finalActions, doubleYarnDestroyWaveSpeed));
    }
    
    public IEnumerator PowerupCreation(TriggerChainLink chainLink)
    {
        Vector3 pos = chainLink.initiatorSpace.WorldPosition;

        //make the init powerup disappear
        chainLink.initiatorSpace.Content.Renderer.sprite = null;

        List<PooledObject> blockAuras = new List<PooledObject>();

        foreach (KeyValuePair<Block, EFinalAction> pair in chainLink.finalActions)
        {
            // Raising each merging block's sorting order by 40 keeps it drawn over its neighbours
            // while it slides into the initiator's cell with an InBack ease.
            pair.Key.Renderer.sortingOrder += 40;
            pair.Key.shouldFinalizeItself = false;

            pair.Key.transform.DOMove(pos, powerupCreationDuration).SetEase(Ease.InBack);

            PooledObject fx = _fxManager.Play(FX.powerupCombine, pair.Key.transform.position);
            // Parenting the aura to its block makes it follow the block during the slide.
            fx.transform.SetParent(pair.Key.transform);
            blockAuras.Add(fx);
        }
        
        yield return new WaitForSeconds(powerupCreationDuration);

        foreach (var blockAura in blockAuras)
        {
            // Each aura is moved back under its pool before it is returned, so it no longer hangs
            // under a block that the erase below removes.
            blockAura.transform.SetParent(blockAura.Pool.transform);
            blockAura.ReturnToPool();
        }

        TriggerChainLink.EraseInstant(chainLink.finalActions);
        _fxManager.Play(FX.powerupCreation, pos);
        // The initiator's Content may be gone after the erase. The sprite blanked at the start is
        // refreshed only when content remains.
        if (chainLink.initiatorSpace.Content != null)
        {   
            chainLink.initiatorSpace.Content.RefreshSprite();
        }
    }

    public IEnumerator ComboStart(TriggerChainLink chainLink)
    {
        Vector3 pos = chainLink.initiatorSpace.WorldPosition;

        _sfxManager.Play(SFX.combine);

        foreach (KeyValuePair<Block, EFinalAction> pair in chainLink.finalActions)
        {
            pair.Key.shouldFinalizeItself = false;
            // This is the same slide as in PowerupCreation, but over fusionDuration, with no
            // sorting change and no auras.
            pair.Key.transform.DOMove(pos, fusionDuration).SetEase(Ease.InBack);            
        }

        yield return new WaitForSeconds(fusionDuration);

        foreach (KeyValuePair<Block, EFinalAction> pair in chainLink.finalActions)
        {
            // Fusion halos are returned before the erase so that highlights keeps no entries for
            // erased blocks.
            StopHighligth(pair.Key);
        }

        TriggerChainLink.EraseInstant(chainLink.finalActions);
        _fxManager.Play(FX.powerupCreation, pos);
    }

    public IEnumerator NormalYarnFinalizer(TriggerChainLink chainLink)
    {
        yield return StartCoroutine(SharedYarnFinalizer(chainLink));

        TriggerChainLink.EraseInstant(chainLink.finalActions);
        // The only difference from ComboYarnFinalizer is this trailing yarnAfterDelay wait after
        // the erase.
        yield return new WaitForSeconds(yarnAfterDelay);
    }

    public IEnumerator ComboYarnFinalizer(TriggerChainLink chainLink)
    {
        yield return StartCoroutine(SharedYarnFinalizer(chainLink));

        TriggerChainLink.EraseInstant(chainLink.finalActions);
    }

    public IEnumerator SharedYarnFinalizer(TriggerChainLink chainLink)
    {
        _sfxManager.Play(SFX.yarnBall);
        _sfxManager.Play(SFX.yarnSpin);

        // The color is the second '_'-separated part of the initiator type's name: a type named
        // X_Blue gives "Blue", which builds the FX names "yarnballBlue" and "trailBlue". A name
        // with no underscore throws IndexOutOfRangeException. Enum.Parse throws ArgumentException
        // when no FX member has the built name.
        string color = chainLink.initiatorType.ToString().Split('_')[1];

        FX spinFX  = (FX) Enum.Parse(typeof(FX), "yarnball" + color);
        PooledObject yarnFX = _fxManager.Play(spinFX, chainLink.initiatorSpace.WorldPosition);
        
        // The spin FX plays alone for one second before any trail is fired.
        yield return new WaitForSeconds(1f);

        List<PooledObject> trails = new List<PooledObject>(chainLink.finalActions.Count*2);

        FX trailFX = (FX) Enum.Parse(typeof(FX), "trail" + color);
        Coroutine coroutine = null;
        int i = 0;
        foreach (KeyValuePair<Block, EFinalAction> pair in chainLink.finalActions)
        {
            // Each trail runs as its own coroutine, so trails overlap and are launched
            // trailFireRate seconds apart.
            yield return new WaitForSeconds(trailFireRate);
            coroutine = StartCoroutine(PlayTrailCoroutine(trailFX, chainLink.initiatorSpace.WorldPosition, pair.Key, trails));
            i++;
        }
        // Every trail coroutine waits the same trailDuration, so the last one started also
        // finishes last, and waiting on it covers them all. With no targets, coroutine stays null
        // and this wait is skipped.
        if (coroutine != null)
        {
            yield return coroutine;
        }

        yield return new WaitForSeconds(1f);

        // The spin FX and all trails go back to the pool together, one second after the last trail
        // has hit.
        yarnFX.ReturnToPool();

        for (var i1 = 0; i1 < trails.Count; i1++)
        {
            trails[i1].ReturnToPool();
        }

        // The explosion name uses the lowercased color, with orange sent to the pink explosion:
        // "Orange" becomes "laserball_pink_destroy".
        color = color.ToLower();

        if (color == "orange"){
            color = "pink";
        }

        FX explosionFX = (FX) Enum.Parse(typeof(FX), "laserball_" + color + "_destroy");

        Debug.Log(explosionFX);

        _fxManager.Play(explosionFX, chainLink.initiatorSpace.WorldPosition);

        CamShake();
    }

    IEnumerator PlayTrailCoroutine(FX fxType, Vector3 yarnPos, Block pinnedBlock, List<PooledObject> trails)
    {
        PooledObject trail = _fxManager.Play(fxType, yarnPos);
        trails.Add(trail);

        // The TrailRenderer is read from the FX's first child, so the trail prefab needs it there.
        TrailRenderer rend = trail.transform.GetChild(0).GetComponent<TrailRenderer>();
        // Clearing drops the points kept from the pooled object's previous use, which would
        // otherwise draw a streak from where it last was.
        rend.Clear();
        rend.sortingOrder = trailSortingOrder;
        rend.sortingLayerName = fxLayerName;
        // The trail reaches the block in 0.3 s, but the block is hit only after trailDuration, so
        // with the default 0.5 s the trail rests 0.2 s on arrival.
        trail.transform.DOMove(pinnedBlock.transform.position, 0.3f);

        yield return new WaitForSeconds(trailDuration);
        // The block may be destroyed during the wait. Unity compares destroyed objects equal to
        // null, so the shake and refresh are skipped in that case.
        if (pinnedBlock != null)
        {
            Shake(pinnedBlock); 
            pinnedBlock.RefreshSprite();
        }
    }

    public IEnumerator PlayIceAppearanceFX(Block iceOrigin, BlockSpace icedSpace, Block oldBlock)
    {
        if (icedSpace != null && iceOrigin != null)
        {
            //Remove ice
            if (oldBlock != null)
            {
                // Until the delay ends, the iced space shows the previous block's sprite, or
                // nothing, instead of ice.
                icedSpace.Content.Renderer.sprite = oldBlock.Renderer.sprite;
            }
            else
            {
                icedSpace.Content.Renderer.sprite = null;
            }

            //Chose which vfx to show
            Vector3 newIceDir = (icedSpace.Position - iceOrigin.Space.Position);
            FX iceFX = FX.IceSpreadUp;
            if (newIceDir.normalized == Vector3.down)
            {
                iceFX = FX.IceSpreadDown;
            }
            else if (newIceDir.normalized == Vector3.left)
            {
                iceFX = FX.IceSpreadLeft;
            }
            else if (newIceDir.normalized == Vector3.right)
            {
                iceFX = FX.IceSpreadRight;
            }
            
            // The spread FX plays at the origin block, not at the iced space.
            _fxManager.Play(iceFX, iceOrigin.transform.position);

            //Wait for vfx to show up before SEtting ice
            yield return new WaitForSeconds(iceAppearDelay);

            // The space is checked again because its content may have changed or gone during the
            // wait.
            if (icedSpace != null && icedSpace.Content != null) {
                icedSpace.Content.RefreshSprite();
            }
        }
    }



    public void PlayCollectGoal(Sprite blockSprite, Vector3 blockPosition, float blockScale, Vector3 objectivePos, bool complete, Action callback)
    {
        // The flying copy is a new GameObject, not pooled, drawn on the UI layer at order 2 and
        // destroyed once the flight ends.
        SpriteRenderer copy = new GameObject("Block flying to goal frame").AddComponent<SpriteRenderer>();
        copy.sortingLayerName = "UI";
        copy.sortingOrder = 2;
        copy.sprite = blockSprite;
        copy.transform.localScale = blockScale * Vector3.one;
        copy.transform.position = blockPosition;

        Sequence seq = DOTween.Sequence();
        // A random start delay of 0 to 0.1 s staggers copies launched in the same frame.
        seq.SetDelay(Random.value * 0.1f); //delayed start
        // Only Y uses InBack, while X and scale run linearly. The copy dips before curving into
        // the goal and shrinks to goalEndscale.
        seq.Append(copy.transform.DOMoveY(objectivePos.y, goalDuration).SetEase(Ease.InBack));
        seq.Join(copy.transform.DOMoveX(objectivePos.x, goalDuration));
        seq.Join(copy.transform.DOScale(goalEndscale, goalDuration));
        // The callback runs before the copy is destroyed, when the copy has reached the goal.
        seq.OnComplete(()=> {
            if (callback!=null)
                callback();
            Destroy(copy.gameObject);
        });

        if (complete)
        {
            // If a finish is already pending, this call only flies the copy.
            if (goalFinish == null)
            {
                goalFinish = StartCoroutine(PlayCollectGoalFinish(complete, objectivePos));
            }
        }
    }



    IEnumerator PlayCollectGoalFinish(bool complete, Vector3 objectivePos)
    {
        // Fires just after goalDuration, then clears goalFinish so that a later completion can
        // play it again.
        yield return new WaitForSeconds(goalDuration + 0.01f);
        _sfxManager.Play(SFX.goalCompleteOne);
        _fxManager.Play(FX.powerupCreation, objectivePos);
        goalFinish = null;
    }

    /// <summary>
    /// Flies a sprite copy from a Transform to a point and grows it to scale 1.5. Yielding on this
    /// waits until the flight is over and the copy is destroyed.
    /// </summary>
    public IEnumerator PlayCollect(Sprite sprite, Transform from, Vector3 to)
    {
        SpriteRenderer copy = new GameObject("Life flying to top UI").AddComponent<SpriteRenderer>();
        copy.sortingLayerName = "UI";
        copy.sortingOrder = 2;
        copy.sprite = sprite;
        copy.transform.localScale = from.lossyScale;
        copy.transform.position = from.position;

        Sequence seq = DOTween.Sequence();
        seq.SetDelay(Random.value * 0.1f); //delayed start
        seq.Append(copy.transform.DOMoveY(to.y, goalDuration).SetEase(Ease.InBack));
        seq.Join(copy.transform.DOMoveX(to.x, goalDuration));
        seq.Join(copy.transform.DOScale(1.5f, goalDuration));
        yield return seq.WaitForCompletion();
        Destroy(copy.gameObject);
    }

    public void PlayTap(Block block)
    {
        // Only normal block types make the tap sound.
        if (NormalBlock.IsNormalBlock(block.BlockType))
        {
            _sfxManager.Play(SFX.tapToDestroy);
        }
    }

    public void PlayInvalidTap(Block block)
    {
        _sfxManager.Play(SFX.invalidTap);
        Shake(block);
    }

    public void Shake(Block block) {
        // The shake lasts 0.2 s with strength 0.1 and vibrato 20.
        block.transform.DOShakePosition(0.2f, 0.1f, 20, 90, false, true).OnComplete(() => {
            // On completion the block is reset to its space's position, moved 0.2 along −z, not to
            // where it started, so leftovers from earlier tweens are cleared too. CardDeck blocks
            // get an extra (0.41, −0.41) shift.
            block.transform.localPosition = block.Space.Position + Vector3.back * 0.2f;
            if (block.BlockType == BlockType.CardDeck)
            {
                block.transform.localPosition += new Vector3(0.41f, -0.41f, 0);
            }
        });
    }

    public void TweenToCorrectSpace(Block block, Action onSwapFinish = null)
    {
        float distance = 1;
        // The random salt (0 to 0.2) is both the delay and the amount cut from the duration, so
        // each move ends one second after the call. For example, salt 0.15 gives a 0.15 s delay
        // and a 0.85 s move.
        float salt = 0.2f * Random.value;

        // The target is the space's position in local coordinates, the same spot Shake resets to.
        block.transform.DOLocalMove(block.Space.Position, (distance - salt)).SetEase(Ease.InBack).SetDelay(salt).OnComplete(() => {
            // Sorting is fixed first, then the landing shake starts, then the caller's callback
            // runs.
            block.SortRendererOrder();
            Shake(block);
            if (onSwapFinish != null)
            {
                onSwapFinish();
            }
        });
    }

    public void PlaySquish(Block block, float distance)
    {
        // The hop runs only when the transform has no tweens at all, playing or not, so it never
        // competes with a move or shake on that block. It jumps 0.1 high in place over 0.2 s.
        if (DOTween.TweensByTarget(block.transform, false) == null)
        {
            block.transform.DOJump(block.transform.position, 0.1f, 1, 0.2f).SetEase(Ease.Linear).SetRecyclable(true);
        }
    }

    #region -------score popup-------
    public void PlayPopupScore(int score, Vector2 pos, float delay = 0f)
    {
        // The popup is spawned only after the delay, not at call time.
        WaitThenLaunch(delay, () => {
            PooledObject popObj = _fxManager.Play(FX.ScorePopup, pos);
            Text text = popObj.transform.Find("Canvas/Text").GetComponent<Text>();
            text.text = score.ToString();
            // The alpha is reset to 1 because the pooled text was faded to zero on its previous
            // use.
            text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
            //fade it
            text.DOFade(0f, 0.5f).SetEase(Ease.InExpo);
            // pos up and destroy;
            popObj.transform.DOMoveY(pos.y + scorePopupOffsetY, 0.5f).OnComplete(popObj.ReturnToPool);
        });
    }

    #endregion

    #region ---------level selection halo-------

    public void PlaceCurrentLevelHalo(Transform parent, Vector2 position, int sortingOrder = -1)
    {
        if (currentLevelHalo == null)
        {
            // On the first call the halo is spawned and parented. Later calls move the same
            // object.
            currentLevelHalo = _fxManager.Play(FX.selectLevel, position);
            currentLevelHalo.transform.SetParent(parent);
        }
        else
        {
            // The halo's parent and position are saved before the move, so ResetHalo can undo only
            // this latest placement.
            previousHaloParent = currentLevelHalo.transform.parent;
            previousHaloPosition = currentLevelHalo.transform.position;
            currentLevelHalo.gameObject.SetActive(true);
            currentLevelHalo.transform.SetParent(parent);
            currentLevelHalo.transform.position = position;
        }
    }

    public void ResetHalo()
    {
        // Before a second placement there is nothing saved, so nothing is restored. The active
        // state is left as it is.
        if(previousHaloParent != null)
        {
            currentLevelHalo.transform.SetParent(previousHaloParent);
            currentLevelHalo.transform.position = previousHaloPosition;
        }
    }

    public void HideCurrentLevelHalo()
    {
        if (currentLevelHalo != null)
            currentLevelHalo.gameObject.SetActive(false);
    }
    #endregion

    public void PlayBoosterSelection(RectTransform booster)
    {
        AbstractBooster boost;
        // Nothing happens unless the booster manager has a boost for the activated type.
        if (_boostManager.GetBoost(LevelManager.Instance.ActivatedBoost.Type, out boost))
        {
            BoosterPanel.Instance.DisplayHelp(LevelManager.Instance.ActivatedBoost.Type);
            // boost.CanTarget selects which blocks are raised above the tutorial mask.
            TutorialUIManager.MakeBlocksAppearBeforeMask(boost.CanTarget);

            selectionFx = _fxManager.Play(FX.boosterSelection, Vector2.zero);
            // Parenting with worldPositionStays false and a zero local position centres the FX on
            // the booster.
            selectionFx.transform.SetParent(booster, false);
            selectionFx.transform.localPosition = Vector2.zero;

            _sfxManager.Play(SFX.select);
        }
    }
    public void HideBoosterSelection()
    {
        // The guard makes repeated hides do nothing. The b => true predicate sends every block
        // back behind the mask.
        if (selectionFx != null)
        {
            BoosterPanel.Instance.HideHelp();
            TutorialUIManager.MakeBlocksAppearBehindMask(b => true);
            selectionFx.transform.SetParent(selectionFx.Pool.transform, false);
            selectionFx.ReturnToPool();
            selectionFx = null;
            _sfxManager.Play(SFX.deselect);
        }
    }
    public void HighlightPowerupFusions(Board board)
    {
        // Powerups under a cage effect are never highlighted and never counted as neighbours.
        List<Block> powerups = board.FindBlocks(T => T.IsPowerUp() && !T.IsUnderCageEffect());
        List<BlockSpace> neigboords = new List<BlockSpace>();

        foreach (var block in powerups)
        {
            // The neighbour list is reused, so it is cleared for each powerup.
            neigboords.Clear();
            block.Space.FindInNeighboors(ref neigboords, T => T.Content != null && T.Content.IsPowerUp() && !T.Content.IsUnderCageEffect());
            bool hasHighlight = highlights.ContainsKey(block);
            int numberOfFuableNeighboors = neigboords.Count;

            // A halo needs at least two fusable neighbours: two or more add one if it is missing,
            // and one or none remove an existing one.
            if (!hasHighlight && numberOfFuableNeighboors > 1)
            {
                highlights[block] = Hightlight(block);
            }
            else if (hasHighlight && numberOfFuableNeighboors <= 1)
            {
                StopHighligth(block);
            }
        }
    }
    PooledObject Hightlight(Block blockToHighlight)
    {
        PooledObject obj = _fxManager.Play(FX.powerupHighlight, blockToHighlight.transform.position);
        // worldPositionStays true keeps the halo at the block's position, and it follows the block
        // from then on.
        obj.transform.SetParent(blockToHighlight.transform, true);
        return obj;
    }

    void StopHighligth(Block block)
    {
        if (highlights.TryGetValue(block, out PooledObject fx))
        {
            // The halo is moved under its pool before it is returned. Removing the key keeps
            // HighlightPowerupFusions' hasHighlight check in step.
            highlights[block].transform.SetParent(highlights[block].Pool.transform, false);
            highlights[block].ReturnToPool();
            highlights.Remove(block);
        }
    }

    static Predicate<Block> rb = b => b.IsStuck && b.HasBeenFilled;
    static Predicate<Block> rd = b => b.CanBeRemovedByScoop();
    static Predicate<BlockSpace> re = s => s.Content == null;
    public void PlayEndgamePowerup(Vector2 objectivePosition, Block powerup, BlockType replacedBlockType)
    {
        Vector3 offset = -10 * Vector3.forward;

        // The start is objectivePosition at z 0 plus the offset, which is z −10. The destination's
        // z is zeroed and offset the same way, so the jump stays at z −10.
        PooledObject ps = _fxManager.Play(FX.endGamePowerup, (Vector3)objectivePosition + offset);
        
        TrailRenderer trail = ps.GetComponentInChildren<TrailRenderer>();
        // Clearing removes trail points left from the pooled object's last use.
        trail.Clear();
        trail.sortingOrder = 10; // over the objectives
        trail.sortingLayerName = "UI";

        _sfxManager.PlayShootPowerup();

        Vector3 destination = powerup.transform.position;
        destination.z = 0;

        destination += offset;
        // The FX jumps 3 units high, once, over 1 s.
        ps.transform.DOJump(destination, 3f, 1, 1f).OnComplete(() => {
            ps.ReturnToPool();
            // The powerup may be destroyed during the flight. The place sound still plays in that
            // case.
            if (powerup != null)
            {
                powerup.RefreshSprite();
                powerup.SortRendererOrder();
                powerup.transform.DOPunchScale(Vector3.one * 0.7f, 0.5f, 10, 1);
                _fxManager.Play(FX.powerupCreation, powerup.transform.position);
            }
            _sfxManager.PlayPlacePowerup();
        });
    }

    public void PlayLuggageSpreading(Vector2 _LuggagePosition, Block _Catnip, Action _Callback)
    {
        Vector3 offset = -10 * Vector3.forward;
        
        PooledObject luggageTrail = _fxManager.Play(FX.trailLuggage, (Vector3)_LuggagePosition + offset);

        _sfxManager.PlayShootPowerup();
        // The catnip reveal runs on its own clock at 0.8 s, before the 1 s jump lands and the
        // callback runs.
        StartCoroutine(MakeCatnipAppear(_Catnip));
        
        
        // The cast to Vector2 drops z, so the trail flies from z −10 to z 0.
        luggageTrail.transform.DOJump((Vector2)_Catnip.transform.position, 1f, 1, 1f).OnComplete(() => {
            _Callback();
        });
    }
    
    IEnumerator MakeCatnipAppear(Block _Catnip)
    {
        yield return new WaitForSeconds(0.8f);
        _Catnip.RefreshSprite();
        _Catnip.SortRendererOrder();
        _Catnip.transform.DOPunchScale(Vector3.one * 0.7f, 0.5f, 10, 1);
        _sfxManager.PlayPlacePowerup();
        _fxManager.Play(FX.spawnLuggage, _Catnip.transform.position);
        
        // After the reveal, the space is turned into the Catnip type and the block returned by
        // TransformInto is destroyed.
        Block replacedCatnip = _Catnip.Space.TransformInto(BlockType.Catnip);
        replacedCatnip.Destroy();
    }

    #region -----FX utils-----―
    void WaitWhile(float refreshRate, Func<bool> test, Action callback)
    {
        StartCoroutine(WaitWhileCoroutine(refreshRate, test, callback));
    }

    IEnumerator WaitWhileCoroutine(float refreshRate, Func<bool> test, Action callback)
    {
        // The test runs before the first wait. Because StartCoroutine runs up to the first yield
        // at once, a test that is already false makes the callback run inside the WaitWhile call.
        // A refreshRate of 0 or less polls every frame.
        while (test())
        {
            if(refreshRate > 0)
                yield return new WaitForSeconds(refreshRate);
            else 
                yield return null;
        }

        callback();
    }

    public void WaitThenLaunch(float duration, Action callback)
    {
        StartCoroutine(WaitThenLaunchCoroutine(duration, callback));
    }

    IEnumerator WaitThenLaunchCoroutine(float duration, Action callback)
    {
        yield return new WaitForSeconds(duration);
        // The callback runs on this component's coroutine, so it is skipped if the component is
        // disabled first.
        callback();
    }
    #endregion

    public IEnumerator FinalizeWithFall(KeyValuePair<Block, EFinalAction> pair, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (CanBeErased(pair.Key))
        {
            // A block with an effect drops its effect renderer and that renderer's transform
            // instead of the block itself.
            SpriteRenderer rend = (pair.Key.Effect != BlockEffect.None) ? pair.Key.RendererEffect : pair.Key.Renderer;
            Transform t = (pair.Key.Effect != BlockEffect.None) ? pair.Key.RendererEffect.transform : pair.Key.transform;
            rend.sortingLayerName = "Default";
            rend.sortingOrder = 20;
            // SetRelative makes −30 an offset: a block at y 2 falls to y −28 over 1 s.
            t.transform.DOMoveY(-30, 1f).SetRelative().SetEase(Ease.InCubic);

            yield return new WaitForSeconds(1f);

            TriggerChainLink.FinalizeBlock(pair);
        }
        else
        {
            // A block that is not erasable is finalized at once but still waits 1 s, so both
            // branches take the delay plus one second.
            TriggerChainLink.FinalizeBlock(pair);
            yield return new WaitForSeconds(1f);
        }
    }

    public IEnumerator FinalizeWithBrushingAside(KeyValuePair<Block, EFinalAction> pair, float delay)
    {
        yield return new WaitForSeconds(delay);
        float dir = 1f;
        // Blocks are thrown 1 to 2 units to the right, since dir is fixed at 1.
        float amplitude = UnityEngine.Random.Range(1f, 2f);
        float time = 1f;
        if (CanBeErased(pair.Key))
        {
            SpriteRenderer rend = (pair.Key.Effect != BlockEffect.None) ? pair.Key.RendererEffect : pair.Key.Renderer;
            Transform t = (pair.Key.Effect != BlockEffect.None) ? pair.Key.RendererEffect.transform : pair.Key.transform;
            rend.sortingLayerName = fxLayerName;
            // Sorting order follows the row: row 4 gives order 7.
            rend.sortingOrder = 3 + pair.Key.Space.Row;
            t.transform.DOJump(pair.Key.transform.position + Vector3.right * dir * amplitude, 2f, 1, time).SetEase(Ease.OutCubic);
            // Every 0.2 s (time/5) the transform turns another −180 degrees about z, looping
            // without end, so it keeps spinning until it is finalized.
            t.transform.DORotate(Vector3.forward * 180 * -dir, time / 5f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
            yield return new WaitForSeconds(time);
            TriggerChainLink.FinalizeBlock(pair);
        }
        else
        {
            TriggerChainLink.FinalizeBlock(pair);
            yield return new WaitForSeconds(time);
        }
    }

    bool CanBeErased(Block b)
    {
        // The Bubble check reads the space's effect, while the Cage and Pumpkin checks read the
        // block's own effect.
        return b.CanBeRemovedByScoop()
                && NormalBlock.IsNormalBlock(b.BlockType)
                && b.Effect != BlockEffect.Cage
                && b.Space.Effect != BlockEffect.Bubble
                && b.Effect != BlockEffect.Pumpkin
                && b.Effect != BlockEffect.Pumpkin1;
    }
}
