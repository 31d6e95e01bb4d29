/*
 * Each icon shows one booster's count, lock and selection, read from GameData and the LevelManager
 * singleton. Pre-level boosters keep their choice in the matching LevelManager flag, while the
 * others count as selected when LevelManager.ActivatedBoost is this icon. OnClick changes that
 * stored state and then calls InitBoost to redraw from it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Booster button. Power-ups (mouse, dynamite, yarn ball) are chosen before the level; the other
/// boosters are armed for the next tap on the board. With none left it opens the shop.
/// </summary>
public class BoostIcon : MonoBehaviour
{
    public BoostType Type;

    [SerializeField] Text m_Count;
    [SerializeField] GameObject m_Lock;
    [SerializeField] GameObject m_Selected;

    bool m_Locked;

    bool IsPreBoost
    {
        get { return Type == BoostType.Mouse || Type == BoostType.Dynamite || Type == BoostType.YarnBall; }
    }

    bool Selected
    {
        get
        {
            LevelManager level = LevelManager.Instance;
            return IsPreBoost ? (Type == BoostType.Mouse ? level.BoostMouse : Type == BoostType.Dynamite ? level.BoostDynamite : level.BoostYarnBall) : level.ActivatedBoost == this;
        }
        // Writes only the three pre-level flags; for other types setting does nothing, and their
        // selection goes through SetActivatedBoost.
        set
        {
            LevelManager level = LevelManager.Instance;
            switch (Type)
            {
                case BoostType.Mouse: level.BoostMouse = value; break;
                case BoostType.Dynamite: level.BoostDynamite = value; break;
                case BoostType.YarnBall: level.BoostYarnBall = value; break;
            }
        }
    }

    public void InitBoost()
    {
        // Recomputed from GameData on each refresh, so a LockBoost lock lasts until InitBoost runs
        // again.
        m_Locked = !GameData.IsBoosterUnlocked(Type);
        Update();
        Show(m_Lock, m_Locked);
        Show(m_Selected, Selected);
    }

    /// <summary>
    /// Unity calls Update every frame, so the count follows GameData between clicks too.
    /// </summary>
    void Update()
    {
        if (m_Count != null)
        {
            m_Count.text = GameData.GetBoosterCount(Type).ToString();
        }
    }

    public void LockBoost()
    {
        m_Locked = true;
        Show(m_Lock, true);
    }

    public void OnClick()
    {
        if (m_Locked)
        {
            return;
        }
        LevelManager level = LevelManager.Instance;
        if (Selected)
        {
            if (IsPreBoost)
            {
                Selected = false;
            }
            else
            {
                level.ActivatedBoost = null;
            }
        }
        else if (GameData.GetBoosterCount(Type) <= 0)
        {
            // With none owned, a click opens the shop for this type instead of selecting it.
            MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<BoostShop>().SetBoost(Type);
        }
        else if (IsPreBoost)
        {
            Selected = true;
        }
        else
        {
            level.SetActivatedBoost(this);
            // The effect plays only if the call left this icon as the active boost.
            if (level.ActivatedBoost == this)
            {
                MonoBehaviourSingleton<FXDatabase>.Instance.PlayBoosterSelection(transform as RectTransform);
            }
        }
        InitBoost();
    }

    static void Show(GameObject _Object, bool _Active)
    {
        if (_Object != null)
        {
            _Object.SetActive(_Active);
        }
    }
}
