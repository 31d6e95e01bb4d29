/*
 * Plays a chain of tweens on this transform each time it is enabled, then raises onComplete. Each
 * entry moves, scales or rotates by an offset from the values the transform had on enable. A
 * sequence still running on disable is killed and the transform is put back to those values. In
 * the editor, position entries draw their targets when the object is selected.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

public class TweenOnEnable : MonoBehaviour
{
    public enum Option
    {
        position,
        scale,
        rotation
    }

    [System.Serializable]
    public class TweenData
    {
        /// <summary>
        /// Selects which transform property the entry animates.
        /// </summary>
        public Option tweenType;
        public float duration = 1;
        public Ease ease = Ease.InOutCubic;
        /// <summary>
        /// This is added to the current value rather than used as an absolute target.
        /// </summary>
        public Vector3 targetValue;
        /// <summary>
        /// When set, the tween runs from the offset value back to the current one instead.
        /// </summary>
        public bool from;
    }

    [SerializeField] private TweenData[] tweens;
    [SerializeField] private UnityEvent onComplete;

    private Sequence sequence;
    private Vector3 startPosition;
    private Vector3 startScale;
    private Quaternion startRotation;

    #region Unity Methods
    void OnEnable()
    {
        // The starting values are saved so OnDisable can restore them.
        startPosition = transform.position;
        startScale = transform.localScale;
        startRotation = transform.rotation;
        sequence = DOTween.Sequence();
        foreach (var td in tweens)
        {
            Tweener tween = null;
            switch (td.tweenType)
            {
                case Option.position:
                    // Every target is computed from the pose at enable time, not from the end of
                    // the previous tween. For example, two position entries of (0,2,0) both aim at
                    // start + (0,2,0).
                    tween = transform.DOMove(transform.position + td.targetValue, td.duration).SetEase(td.ease);
                    break;

                case Option.scale:
                    tween = transform.DOScale(transform.localScale + td.targetValue, td.duration).SetEase(td.ease);
                    break;

                case Option.rotation:
                    tween = transform.DORotate(transform.rotation.eulerAngles + td.targetValue, td.duration).SetEase(td.ease);
                    break;

                default:
                    break;
            }

            if (td.from && tween != null)
            {
                tween.From();
            }

            // Append runs the tweens one after another in array order.
            sequence.Append(tween);

        }

        if (onComplete != null)
        {
            // The callback fires once, after the last tween of the whole sequence.
            sequence.OnComplete(delegate 
            {
                onComplete.Invoke();
            });
        }
    }

    void OnDisable()
    {
        // An unfinished sequence is stopped and the transform returned to its value when enabled.
        if (sequence != null && sequence.IsActive())
        {
            sequence.Kill();
            transform.position = startPosition;
            transform.localScale = startScale;
            transform.rotation = startRotation;
        }
        sequence = null;
    }

    void OnDrawGizmosSelected()
    {
        foreach (var td in tweens)
        {
            switch (td.tweenType)
            {
                case Option.position:
                    // Each position target is drawn as a sphere of radius 1. The other tween types
                    // draw nothing.
                    Gizmos.DrawWireSphere(transform.position + td.targetValue, 1);
                    break;

                default:
                    break;
            }
        }
    }
    #endregion
}
