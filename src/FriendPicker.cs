using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

/// <summary>
/// Represents the friend picker popup.
/// </summary>
public class FriendPicker : Menu
{
    /// <summary>
    /// Cell Prefab.
    /// </summary>
    public FriendPickerCell CellPrefab;

    /// <summary>
    /// Represenstation for root Transform.
    /// </summary>
    public Transform CellsRoot;

    /// <summary>
    /// Represenstation for toggle button.
    /// </summary>
    public Button ToggleButton;

    /// <summary>
    /// Represenstation for Checkmark GameObject.
    /// </summary>
    public GameObject Checkmark;

    /// <summary>
    /// Represenstation for title Text.
    /// </summary>
    public Text Title;

    /// <summary>
    /// Represenstation for description Text.
    /// </summary>
    public Text Description;

    /// <summary>
    /// Represenstation for submit button.
    /// </summary>
    public Button SubmitButton;
}
