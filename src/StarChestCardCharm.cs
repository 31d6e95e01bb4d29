/*
 * Extends the card flip for charms. After the base flip it subscribes to the charm loot's obtain
 * callback and animates a progress bar from the old fill to the new one. On a level-up the bar
 * runs to full, resets to empty, then fills to the new value.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StarChestCardCharm : StarChestCard
{
    [SerializeField]
    Image _progressBar;

    public override void Turn(Loot loot)
    {
        base.Turn(loot);

        // Any loot that is not a CharmLoot gives null here, and the subscription then throws.
        var charmLoot = loot as CharmLoot;
        charmLoot.OnObtain += HandleObtain;
    }

    void HandleObtain(float previousFillValue, float currentFillValue, bool levelUp)
    {
        _progressBar.transform.parent.gameObject.SetActive(true);

        var rect = _progressBar.GetComponent<RectTransform>();
        rect.sizeDelta = GetSizeDelta(previousFillValue);

        if (levelUp)
        {
            StartCoroutine(LevelUpFill(rect, currentFillValue));
        }
        else
        {
            rect.DOSizeDelta(GetSizeDelta(currentFillValue), 0.25f).SetEase(Ease.OutQuad);
        }
    }

    IEnumerator LevelUpFill(RectTransform rect, float currentFillValue)
    {
        yield return rect.DOSizeDelta(GetSizeDelta(1), 0.25f).SetEase(Ease.OutQuad).WaitForCompletion();
        rect.sizeDelta = GetSizeDelta(0);

        yield return rect.DOSizeDelta(GetSizeDelta(currentFillValue), 0.25f).SetEase(Ease.OutQuad).WaitForCompletion();
    }

    Vector2 GetSizeDelta(float fillValue)
    {
        const float offset = 75;
        // The width offset is (75 - parent width) * (1 - fill). Full fill gives 0; a parent of 400
        // with fill 0.5 gives -162.5.
        return new Vector2(((-(_progressBar.transform.parent as RectTransform).sizeDelta.x + offset) * (1 - fillValue)), 0);
    }
}
