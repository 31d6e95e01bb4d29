/*
 * Keeps the LoadingCat menu stacked while the WorldMap's initial chunk loads, subscribing to its
 * start and finish events only while enabled; a flag makes sure the menu is closed only after this
 * component opened it.
 */
using UnityEngine;
using UnityEngine.Assertions;

[RequireComponent(typeof(WorldMap))]
public class WorldMapLoadingCat : MonoBehaviour {

    bool loadingCatStacked;

    void OnEnable()
    {
        GetComponent<WorldMap>().OnInitChunkStartLoad += HandleInitChunkStartLoad;
        GetComponent<WorldMap>().OnInitChunkFinishLoad += HandleInitChunkFinishLoad;
    }

    void OnDisable()
    {
        GetComponent<WorldMap>().OnInitChunkStartLoad -= HandleInitChunkStartLoad;
        GetComponent<WorldMap>().OnInitChunkFinishLoad -= HandleInitChunkFinishLoad;

        // Stop if map was unloaded
        HandleInitChunkFinishLoad();
    }

    void HandleInitChunkStartLoad(WorldMap obj)
    {
        MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<LoadingCat>();
        loadingCatStacked = true;
    }

    /// <summary>
    /// The default null lets OnDisable call this directly, so a menu opened for an unfinished load
    /// is closed when this component is disabled.
    /// </summary>
    void HandleInitChunkFinishLoad(WorldMap obj = null)
    {
        if(loadingCatStacked)
            MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<LoadingCat>();
        loadingCatStacked = false;
    }
}
