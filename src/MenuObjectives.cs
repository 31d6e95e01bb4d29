/*
 * Fills an objectives panel with one entry per goal of the current level, each cloned from a
 * prefab, in three variants: with goal counts, without counts, or with a completed or failed mark
 * taken from LevelManager.GoalStatus. Collect goals are always laid out before toy goals, and the
 * failed variant relies on that order to index the statuses. Entries are only appended. OnDisable
 * destroys every child of the panel, so the panel is emptied each time the menu is disabled, and
 * one Init call per showing keeps it free of duplicates.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MenuObjectives : Menu
{
    //UI
    public Transform[] Stars;

    /// <summary>
    /// Optional: every Init method checks it and does nothing when it is unassigned. The attribute
    /// lets values serialized under the name ObjectivesPanel load into this field.
    /// </summary>
    [FormerlySerializedAs("ObjectivesPanel")]
    public GameObject ObjectivesPanelOptional;
    public GameObject ObjectivePrefab;

    protected int m_CurrentLevel;
    
    /// <summary>
    /// Fixed to true for this menu, overriding the base Menu value.
    /// </summary>
    public override bool HudCatInFrontOfOverlay
    {
        get { return true; }
    }
    
    protected override void OnDisable()
    {
        if (ObjectivesPanelOptional)
        {
            foreach (Transform obj in ObjectivesPanelOptional.transform)
            {
                // Unity's Destroy takes effect at the end of the frame, so the children still
                // exist until then.
                Destroy(obj.gameObject);
            }
        }
        
        base.OnDisable();
    }

    public void PlayStarSounds(int i)
    {
        SFXManagerExtension.PlayStar(_sfxManager,i);
    }

    protected void InitObjectives()
    {
        // Skips quietly when there is no panel, no LevelManager or no loaded level, and then no
        // entries are added.
        if (!ObjectivesPanelOptional || LevelManager.Instance == null || LevelManager.Instance.CurrentLevel == null)
        {
            return;
        }

        foreach (var goal in LevelManager.Instance.CurrentLevel.CollectGoals)
        {
            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // panel instead of preserving its world placement.
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform, false);
            // Bubble goals use a dedicated objective sprite. Any other key maps to the sprite
            // named "Block_" plus the key, so a key Foo looks up Block_Foo.
            if (goal.Key == OBTETEC.CollectGoal.Bubble)
            {
                objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_BubbleObjective");
            }
            else
            {
                objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            }
            // Shows the goal's required amount from the dictionary value.
            objective.GetComponentInChildren<Text>().text = goal.Value.ToString();
            objective.name = goal.Key.ToString();
        }

        foreach (var goal in LevelManager.Instance.CurrentLevel.ToyGoals)
        {
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform, false);
            objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            objective.GetComponentInChildren<Text>().text = goal.Value.ToString();
            objective.name = goal.Key.ToString();
        }
    }
    
    protected void InitObjectivesComplete()
    {
        if (!ObjectivesPanelOptional || LevelManager.Instance == null || LevelManager.Instance.CurrentLevel == null)
        {
            return;
        }

        foreach (var goal in LevelManager.Instance.CurrentLevel.CollectGoals)
        {
            // Without the worldPositionStays argument the clone keeps its world transform, which
            // can alter its local scale under the panel, so the next lines reset the scale to one.
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform);
            // Unlike InitObjectives, Bubble goals get no special sprite here, and no count text is
            // written.
            objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            objective.transform.localScale = Vector3.one;
            objective.name = goal.Key.ToString();
        }

        foreach (var goal in LevelManager.Instance.CurrentLevel.ToyGoals)
        {
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform);
            objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            objective.transform.localScale = Vector3.one;
            objective.name = goal.Key.ToString();
        }
    }
    
    protected void InitObjectivesFailed()
    {
        if (!ObjectivesPanelOptional || LevelManager.Instance == null || LevelManager.Instance.CurrentLevel == null)
        {
            return;
        }

        // Running index into LevelManager.GoalStatus, shared by both loops. With 2 collect goals
        // and 1 toy goal, the collect goals read entries 0 and 1 and the toy goal reads entry 2,
        // so GoalStatus must list collect statuses first and hold at least as many entries as
        // there are goals.
        int i = 0;
        
        foreach (var goal in LevelManager.Instance.CurrentLevel.CollectGoals)
        {
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform);
            objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            objective.transform.localScale = Vector3.one;
            objective.name = goal.Key.ToString();
            // The prefab must have children named Completed and Failed. Exactly one of the two is
            // shown: Completed when the status is true.
            objective.transform.Find("Completed").gameObject.SetActive(LevelManager.GoalStatus[i]);
            objective.transform.Find("Failed").gameObject.SetActive(!LevelManager.GoalStatus[i]);
            i++;
        }

        foreach (var goal in LevelManager.Instance.CurrentLevel.ToyGoals)
        {
            GameObject objective = Instantiate(ObjectivePrefab, ObjectivesPanelOptional.transform);
            objective.GetComponentInChildren<Image>().sprite = BlockManager.Instance.Manager.GetBlockSprite("Block_" + goal.Key.ToString());
            objective.transform.localScale = Vector3.one;
            objective.name = goal.Key.ToString();
            objective.transform.Find("Completed").gameObject.SetActive(LevelManager.GoalStatus[i]);
            objective.transform.Find("Failed").gameObject.SetActive(!LevelManager.GoalStatus[i]);
            i++;
        }
    }
}
