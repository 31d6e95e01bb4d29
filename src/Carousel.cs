/*
 * Lays out a ring of cards around a fractional rotation, where each whole unit of rotation is one
 * card step. Input comes in through BeginDrag, Drag, EndDrag, MoveToNext and MoveToPrev, which set
 * the rotation and speed. Each frame, Update yields one position, scale and brightness per card.
 * After the last card it advances rotation by speed, applies inertia and snapping when not
 * dragging, and eases the arc "focus" value. A change in the rounded rotation rebuilds
 * SortingOrder and raises OnChangeSortingOrder. The spinning events fire once per spin.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Carousel
{
    public const int MaxFaceCards = 5;
    public const float MaxRotationSpeed = 10f;
    public const float DragDuration = 0.25f;

    private const float c_radius = 260f;
    private const float c_radius2 = 160f;

    private readonly int c_numCards;
    private readonly int c_numFaceCards;

    private bool m_dragging;
    private float m_focus;
    private float m_rotation;
    private float m_speed;
    private float m_lastDragTime;
    private bool m_startedSpinning;

    public float RadiusMultiplier = 1f;

    public Carousel(int numCards, int focusedIndex)
    {
        c_numCards = numCards;
        c_numFaceCards = c_numCards;
        // Forces an odd number of face cards so one sits in the middle: 4 cards gives 3 and 6
        // gives 5, while odd counts stay as they are, and the result is then capped at
        // MaxFaceCards.
        c_numFaceCards -= 1 - c_numFaceCards % 2;
        c_numFaceCards = Mathf.Min(c_numFaceCards, MaxFaceCards);
        SortingOrder = new int[c_numCards];
        // SetFocused only re-sorts when the rounded rotation changes from its starting 0, so
        // focusing the last card would leave SortingOrder unfilled without this explicit call.
        SetFocused(focusedIndex);
        UpdateSortingOrder();
    }

    public float Rotation { get { return m_rotation; } }
    public float RotationSpeed { get { return m_speed; } }
    public int[] SortingOrder { get; private set; }
    /// <summary>
    /// Inverse of SetFocused: with 5 cards, rotation 1.2 rounds to 1 and gives card 3, and a
    /// rotation rounding to 5 wraps through % to card 4.
    /// </summary>
    public int Focused { get { return c_numCards - 1 - Mathf.RoundToInt(Rotation) % c_numCards; } }
    public bool Spinning { get { return m_startedSpinning;} }
    public event Action OnChangeSortingOrder;
    public event Action OnStartSpinning;
    public event Action OnStopSpinning;

    /// <summary>
    /// Iterator: the rotation, speed and focus updates after the loop only run once the caller has
    /// enumerated every card, so a partly consumed sequence leaves the carousel unchanged.
    /// </summary>
    public IEnumerable<ElementProps> Update(float deltaTime)
    {
        //Compute angles and yield props
        int irotation = (int)Rotation;
        float remainder = Rotation - irotation;
        for (int i = 0; i < c_numCards; i++)
        {
            float prevAngle = GetAngle((irotation + i) % c_numCards);
            float nextAngle = GetAngle((irotation + i + 1) % c_numCards);
            // Blends an eased step between slots with a linear one by speed. At speed 0 the motion
            // is fully eased, and from |speed| 2.5 upward it is linear, because Lerp clamps its
            // parameter to 1.
            float t = Mathf.Lerp(Utils.Ease.QuadEaseInOut(remainder), remainder, Mathf.Abs(m_speed) * 0.4f);
            float angle = Mathf.LerpAngle(prevAngle, nextAngle, t);
            yield return ComputeElementProps(angle);
        }

        //Apply rotation and speed
        float rotation = Rotation + m_speed * Time.deltaTime;
        if (!m_dragging)
            ApplyInertiaAndSnapping(ref rotation, ref m_speed, Time.deltaTime);
        SetRotationAndUpdateSortingOrder(rotation);

        //Compute focus
        float speedRatio = Mathf.Abs(m_speed) / MaxRotationSpeed;
        float speedRatioEasedOut = 1f - (1f - speedRatio) * (1f - speedRatio);
        // Focus reaches 1 while dragging and otherwise follows the eased speed ratio. It can
        // change by at most 1/DragDuration per second, so a full switch takes 0.25 s.
        m_focus = Mathf.MoveTowards(m_focus, m_dragging ? 1f : speedRatioEasedOut, Time.deltaTime / DragDuration);
        if (m_startedSpinning && (m_focus <= Mathf.Epsilon && Mathf.Abs(m_speed) <= Mathf.Epsilon))
        {
            if (OnStopSpinning != null) OnStopSpinning();
            m_startedSpinning = false;
        }
    }

    public void BeginDrag()
    {
        m_dragging = true;
        m_lastDragTime = Time.time;
        // Zeroing speed stops any running spin or inertia as soon as the pointer goes down.
        m_speed = 0f;
    }

    public void EndDrag()
    {
        m_dragging = false;
    }

    public void Drag(float rotationDelta)
    {
        var dt = Time.time - m_lastDragTime;
        m_lastDragTime = Time.time;
        SetRotationAndUpdateSortingOrder(Rotation + rotationDelta);
        // Speed is the rotation delta over the time since the previous drag step. A zero interval turns 0/0
        // into NaN, which the next lines reset to 0.
        m_speed = rotationDelta / dt;
        m_speed = Mathf.Clamp(m_speed, -MaxRotationSpeed, MaxRotationSpeed);
        m_speed = !float.IsNaN(m_speed) ? m_speed : 0f;
        FireStartSpinning();
    }

    public void MoveToNext()
    {
        m_speed = 4.5f;
        FireStartSpinning();
    }

    public void MoveToPrev()
    {
        m_speed = -4.5f;
        FireStartSpinning();
    }

    public void SetFocused(int index)
    {
        SetRotationAndUpdateSortingOrder(c_numCards - 1 - index);
    }

    private void FireStartSpinning()
    {
        if (!m_startedSpinning)
        {
            if (OnStartSpinning != null) OnStartSpinning();
            m_startedSpinning = true;
        }
    }

    /// <summary>
    /// Maps a slot to an angle. After the shift, slots below c_numFaceCards spread evenly from 0 to
    /// 180 degrees, for example 0, 45, 90, 135, 180 with five face cards, and every other slot gets
    /// -90 and is hidden.
    /// </summary>
    private float GetAngle(int i)
    {
        //Shift charms to the left
        i = (i + c_numFaceCards / 2 + 1) % c_numCards;
        float angle = -90f;
        if (i < c_numFaceCards)//front and back
        {
            float t = (float)i / (float)(c_numFaceCards - 1);
            // With a single face card this is 0/0; the 0.5 puts that card at 90 degrees, the front
            // centre.
            t = !float.IsNaN(t) ? t : 0.5f;
            angle = t * 180f; //from 0 (front) to 180 (back)
        }
        return angle;
    }

    private void SetRotationAndUpdateSortingOrder(float value)
    {
        value = Utils.ModulusReparo(value, c_numCards);
        // Compares whole-card positions before and after, so sorting and the event happen only
        // when the focused card changes, not on every fractional move.
        int dr = Mathf.RoundToInt(value) - Mathf.RoundToInt(Rotation);
        m_rotation = value;
        if (dr != 0)
        {
            UpdateSortingOrder();
            if (OnChangeSortingOrder != null) OnChangeSortingOrder();
        }
    }

    private void ApplyInertiaAndSnapping(ref float rotation, ref float speed, float deltaTime)
    {
        //Apply inertia
        speed = Mathf.MoveTowards(speed, 0f, deltaTime * MaxRotationSpeed);
        // Speed falls linearly by MaxRotationSpeed per second. Below 0.5 it is also scaled by 1 -
        // 10·dt each frame, about ×0.83 at 60 fps.
        if (Mathf.Abs(speed) < 0.5f)
        {
            //Brake down dealing with the remaining movement
            speed = speed * Mathf.Clamp01(1f - MaxRotationSpeed * Time.deltaTime);

            //Apply snapping to the nearest center
            float target = Mathf.Round(rotation);//target snap
            float remainder = Mathf.Abs(rotation - target);//how far are we from the snapping direction?
            // The remainder is at most 0.5, so the pull toward the nearest whole rotation runs
            // between 1 and 2 units per second, strongest close to the target.
            rotation = Mathf.MoveTowards(rotation, target, (1f - remainder) * deltaTime * 2f);//de-accelerate approaching the center
        }
    }

    private ElementProps ComputeElementProps(float angle)
    {
        ElementProps props;

        //From circular face to arc
        float focusEased = Utils.Ease.BackEaseOut(m_focus);

        //Position
        float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
        float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
        float r = Mathf.Lerp(c_radius2, c_radius, focusEased);
        // The factor n·0.333 scales the radius to 0.333 for one card and 0.666 for two, and
        // reaches full size at three cards (0.999).
        r *= Mathf.Clamp01(c_numCards * 0.333f);//handle low card counts
        // At 90 degrees a card sits at x 0, z 0; at 0 and 180 degrees it sits r to either side and
        // r further back in z.
        props.position = new Vector3(cos, 0f, 1f - sin) * r * RadiusMultiplier;

        //Visibility threshold
        float visible = (angle < 0f || angle > 180f) ? 0f : 1f;

        //Scale
        float scale = Mathf.Lerp(sin * sin * sin * sin * sin, (0.85f) * sin * sin, focusEased);
        // At 90 degrees the raw scale moves from 1 (sin⁵) to 0.85 (0.85·sin²) as focus grows,
        // giving final scales of 1 and 0.925. Hidden cards always end at 0.5.
        scale = 0.5f + scale * visible * 0.5f;
        props.scale = scale;

        //Brightness
        props.brightness = 0.25f + scale * 0.75f;

        return props;
    }

    private void UpdateSortingOrder()
    {
        // Hidden cards come first, then the face cards from outside to inside. With 5 face cards,
        // t runs 0, 4, 1, 3, 2, so the order is focused−2, +2, −1, +1, focused, and the focused
        // card comes last.
        int f = Focused + c_numCards - c_numFaceCards / 2;
        for (int i = 0; i < c_numCards - c_numFaceCards; i++)//unoccupied
            SortingOrder[i] = (i + c_numFaceCards + f) % c_numCards;
        for (int i = 0; i < c_numFaceCards; i++)//focus behind-out-in
        {
            int t = (i % 2 != 0) ? c_numFaceCards - (i + 1) / 2 : i / 2;
            SortingOrder[i + c_numCards - c_numFaceCards] = (t + f) % c_numCards;
        }
    }

    /// <summary>
    /// One card's layout for a frame, in the carousel's local space.
    /// </summary>
    public struct ElementProps
    {
        public Vector3 position;
        public float scale;
        public float brightness;
    }
}
