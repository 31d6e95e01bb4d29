/*
 * Drives a score bar whose fill tracks score against the perfect score, with star markers placed
 * and lit at their thresholds. Reset subscribes to score changes, clears the fill, positions the
 * stars and applies the current score. Each later change tweens the fill, and during the tween any
 * star whose threshold is passed is lit.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

#pragma warning disable CS0618 // Type or member is obsolete
public class ProgressBarScript : MonoBehaviour
{
    Image slider;

    public GameObject[] stars;
    private float[] starScore;

    public float widthMultiplicator = 1.1f;
    public float fillDelay = 0.5f;

    public bool includeBonusScore = true;

    public void Reset()
    {
        // Unsubscribing first keeps repeated Reset calls from stacking duplicate handlers.
        LevelManager.Instance.ScoreManager.OnScoreChanged -= OnScoreChanged;
        LevelManager.Instance.ScoreManager.OnScoreChanged += OnScoreChanged;
        
        slider = GetComponent<Image>();
        
        // Finishing any running fill tween stops it from overwriting the zero fill set next.
        slider.DOComplete();
        slider.fillAmount = 0f;
        
        PrepareStars();
        OnScoreChanged(LevelManager.Instance.ScoreManager.CurrentScore, LevelManager.Instance.ScoreManager.StarBonusScore, LevelManager.Instance.ScoreManager.PerfectScore);
    }

    /// <summary>
    /// Polls each frame until LevelManager and its ScoreManager both exist, then invokes the
    /// callback if one was given.
    /// </summary>
    IEnumerator WaitLevelManagerReady(System.Action callback)
    {
        yield return new WaitUntil(() => 
                (LevelManager.Instance != null) && 
                (LevelManager.Instance.ScoreManager != null));
        
        if(callback != null)
        {
            callback();
        }
    }

    void OnDisable()
    {
        // Unity's bool check on LevelManager.Instance skips unsubscribing when the manager is gone
        // or destroyed.
        if (LevelManager.Instance && LevelManager.Instance.ScoreManager != null)
        {
            LevelManager.Instance.ScoreManager.OnScoreChanged -= OnScoreChanged;
        }
    }

    void OnStarUnlock(int starID)
    {
        // Only indices 0 to 2 are handled; each star's child at index 1 is the object switched on.
        if (starID > 2) return;

        if (!stars[starID].transform.GetChild(1).gameObject.activeSelf)
        {
                stars[starID].transform.GetChild(1).gameObject.SetActive(true);
        }
    }

    void OnScoreChanged(int newScore, int starBonus, int maxScore)
    {
        int score = includeBonusScore ? newScore + starBonus : newScore;
        // Dividing by widthMultiplicator keeps a perfect score short of a full bar; with 1.1, a
        // score of 500 out of 1000 fills 0.5 / 1.1 ≈ 0.455.
        float fillAmount = (float)score / (float)maxScore / widthMultiplicator;
        
        slider.DOFillAmount(fillAmount, fillDelay).SetEase(Ease.Linear).OnUpdate(() =>
        {
            for (int i = 0; i < starScore.Length; i++)
            {
                if (!stars[i].transform.GetChild(1).gameObject.activeSelf)
                {
                    if (slider.fillAmount >= GetStarFillAmount(i))
                    {
                        stars[i].transform.GetChild(1).gameObject.SetActive(true);
                    }
                }
            }
        });
    }

    float GetStarFillAmount(int i)
    {
        // Thresholds are relative to the third star, so the last star sits at 1 /
        // widthMultiplicator; e.g. stars at 1000, 2000 and 4000 give 0.227, 0.455 and 0.909.
        return (starScore[i]/starScore[starScore.Length-1])/widthMultiplicator;
    }

    void PrepareStars()
    {
        float width = GetComponent<RectTransform>().rect.width;
        // The star array is built from exactly three level thresholds, so stars must hold at least
        // three entries for the loops to index safely.
        starScore = new float[] { LevelManager.Instance.Star1, LevelManager.Instance.Star2, LevelManager.Instance.Star3 };

        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].transform.localPosition = SetLocalPosX(stars[i].transform.localPosition, GetStarFillAmount(i), width);
            stars[i].transform.GetChild(1).gameObject.SetActive(false);
        }
    }

    static Vector3 SetLocalPosX(Vector3 curPos, float ratio, float width)
    {
        // Maps a ratio to an x offset from the rect's middle: ratio 0 gives −width/2, 0.5 gives 0
        // and 1 gives width/2.
        return new Vector3((width * (ratio - 0.5f)), curPos.y, curPos.z);
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
