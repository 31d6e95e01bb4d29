/*
 * Turns single-finger drags into vertical scrolling of the WorldMap, with inertia after release,
 * and runs eased scrolls that code elsewhere requests as a coroutine. Each frame Update reads
 * input and converts screen positions to world units through the main camera. It passes clamped
 * per-frame deltas to WorldMap.Scroll. Touch handling, the inertia decay and SmoothScroll share
 * the velocity, the anchor positions and the running coroutine, so a new touch or a new
 * SmoothScroll call stops the current eased scroll. OnScrollChange reports only changes of
 * IsScrolling.
 */
using System;
using UnityEngine;
using Zenject;

namespace OBTETEC
{
    [RequireComponent(typeof(WorldMap))]
    public class WorldMapScrolling : MonoBehaviour
    {
        [Inject]
        TouchLock  _touchLock;

        public bool IsScrolling { get; private set; }
        /// <summary>
        /// Raised by SetIsScrolling only when the value actually changes, with the new value as
        /// argument.
        /// </summary>
        public event Action<bool> OnScrollChange;

        /// <summary>
        /// Bound, in world units, for the per-frame delta from a drag; it is also the argument
        /// given to Utils.ZeroToOne for eased scrolls.
        /// </summary>
        private const float c_MaxSpeed = 0.6f;

        WorldMap m_WorldMap;
        Vector2 m_PrevPosition;
        Vector2 m_TouchStartPosition;
        /// <summary>
        /// Last per-frame scroll delta; after release it is decayed each frame to give inertia.
        /// </summary>
        float m_DeltaV;
        /// <summary>
        /// Set once a drag passes the movement threshold; while it is false and IsScrolling is set,
        /// the inertia branch runs.
        /// </summary>
        bool m_Touched;

        /// <summary>
        /// Handle of the running eased scroll, kept so a later call or a new touch can stop it.
        /// </summary>
        Coroutine m_CurrentSmoothScroll;

        void Awake()
        {
            m_WorldMap = GameObject.FindObjectOfType<WorldMap>();
        }

        void Update()
        {
            HandleTouchInput();
        }

        /// <summary>
        /// Stops any eased scroll already in progress so two never add up, then starts a new one
        /// over y world units; superFast picks the quartic ease-out curve instead of the quadratic
        /// one.
        /// </summary>
        public void SmoothScroll(float y, bool superFast = false)
        {
            if(null != m_CurrentSmoothScroll)
            {
                StopCoroutine(m_CurrentSmoothScroll);
            }
            m_CurrentSmoothScroll = StartCoroutine(SmoothScrollCoroutine(y, superFast));
        }

        void SetIsScrolling(bool value)
        {
            if(value != IsScrolling && OnScrollChange != null)
            {
                OnScrollChange(value);
            }
            IsScrolling = value;
        }

        System.Collections.IEnumerator SmoothScrollCoroutine(float y, bool superFast)
        {
            float oldT = 0.0f;
            SetIsScrolling(true);
            // Each step scrolls by how much the eased value grew since the previous frame, so the
            // steps add up to y times the last eased value; when that value is 1 the map moves
            // exactly y.
            foreach(float t in Utils.ZeroToOne(c_MaxSpeed))
            {
                float t_smooth = superFast ? Utils.Ease.QuartEaseOut(t) : Utils.Ease.QuadEaseOut(t);
                m_WorldMap.Scroll((t_smooth - oldT) * y);
                oldT = t_smooth;
                yield return null;
            }
            SetIsScrolling(false);
        }

        void HandleTouchInput()
        {
            // While locked, velocity and drag state are reset and both anchors follow the pointer
            // every frame, so a drag that starts after unlocking has no stale offset to jump by.
            if(_touchLock.IsLocked || MonoBehaviourSingleton<MenuManager>.Instance.BlockPanelEnabled || MonoBehaviourSingleton<MenuManager>.Instance.IsMapScrollLockedByMenu())
            {
                m_Touched     = false;
                m_DeltaV      = 0.0f;
                m_PrevPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                m_TouchStartPosition       = m_PrevPosition;

                SetIsScrolling(false);
            }
            else
            {
                // Zero touches or several touches fall through to the inertia branch below.
                if (Input.touchCount == 1)
                {
                    Touch t = Input.GetTouch(0);
                    switch (t.phase)
                    {
                        case TouchPhase.Began:
                            {
                                m_DeltaV = 0.0f;
                                // Both anchors start at the touch point, so the first Moved delta
                                // and the threshold distance are measured from here.
                                m_PrevPosition = m_TouchStartPosition = Camera.main.ScreenToWorldPoint(t.position);

                                // Users touches while already Scrolling means we stop Scrolling
                                if(null != m_CurrentSmoothScroll)
                                {
                                    // This leaves IsScrolling true; if the finger lifts without
                                    // moving, the inertia branch sees a zero delta, scrolls
                                    // nothing and clears it.
                                    StopCoroutine(m_CurrentSmoothScroll);
                                }
                            }
                            break;

                        case TouchPhase.Moved:
                            {
                                Vector2    touchPos;
                                touchPos = Camera.main.ScreenToWorldPoint(t.position);
                                // Previous minus current y, so dragging down gives a positive
                                // delta and the content moves down with the finger; a drop of 0.9
                                // in one frame is clamped to 0.6.
                                m_DeltaV = Mathf.Clamp(m_PrevPosition.y - touchPos.y, -c_MaxSpeed, c_MaxSpeed);
                                m_PrevPosition = touchPos;

                                // Velocity is tracked from the first Moved frame, but the map
                                // moves only once the finger is more than 0.5 world units from
                                // where it started, so taps do not scroll.
                                if (Vector3.Distance(touchPos, m_TouchStartPosition) > 0.5f)
                                {
                                    m_Touched = true;
                                    SetIsScrolling(true);
                                    m_WorldMap.Scroll(m_DeltaV);
                                }
                            }
                            break;

                        case TouchPhase.Ended:
                            m_Touched = false;
                            break;
                    }
                }
                else if (!m_Touched && IsScrolling)
                {
                    // Each frame the velocity loses the fraction 8 × deltaTime; at 60 fps that is
                    // about 13%, so a delta of 0.6 falls below 0.01 after roughly 29 frames, about
                    // half a second, and scrolling ends.
                    m_DeltaV -= m_DeltaV * Time.deltaTime * 8.0f;
                    m_WorldMap.Scroll(m_DeltaV);
                    SetIsScrolling(Mathf.Abs(m_DeltaV) > 0.01f);
                }
            }
        }

        /// <summary>
        /// Mouse counterpart of HandleTouchInput, with the same locking, anchoring, clamping and
        /// inertia but a smaller start threshold of 0.05 world units.
        /// </summary>
        void HandleMouseInput()
        {
            if(_touchLock.IsLocked || MonoBehaviourSingleton<MenuManager>.Instance.BlockPanelEnabled || MonoBehaviourSingleton<MenuManager>.Instance.IsMapScrollLockedByMenu())
            {
                m_Touched      = false;
                m_DeltaV       = 0.0f;
                m_PrevPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                m_TouchStartPosition       = m_PrevPosition;

                SetIsScrolling(false);
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    m_DeltaV = 0.0f;
                    m_PrevPosition = m_TouchStartPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                    // Users touches while already Scrolling means we stop Scrolling
                    if (null != m_CurrentSmoothScroll)
                    {
                        StopCoroutine(m_CurrentSmoothScroll);
                    }
                }
                else if (Input.GetMouseButton(0))
                {
                    Vector2 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    m_DeltaV = Mathf.Clamp(m_PrevPosition.y - mousePos.y, -c_MaxSpeed, c_MaxSpeed);
                    m_PrevPosition = mousePos;

                    if (Vector3.Distance(mousePos, m_TouchStartPosition) > 0.05f)
                    {
                        m_Touched = true;
                        SetIsScrolling(true);
                        m_WorldMap.Scroll(m_DeltaV);
                    }
                }
                else
                {
                    if (IsScrolling)
                    {
                        m_DeltaV -= m_DeltaV * Time.deltaTime * 8.0f;
                        m_WorldMap.Scroll(m_DeltaV);
                        SetIsScrolling(Mathf.Abs(m_DeltaV) > 0.01f);
                    }
                }
            }
        }
    }
}
