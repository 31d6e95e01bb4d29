using UnityEngine;

/// <summary>
/// Funnel events: each name is posted once per install, then remembered through GameData.
/// </summary>
public static class EventsListener
{
    public static void RegisterUniqueUnityEvent(string _Event)
    {
        if (GameData.IsEventAlreadyRegister(_Event))
            return;
        GameData.SetEvent(_Event);

        Elastic elastic = MonoBehaviourSingleton<Elastic>.Instance;
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
        data.AddField("name", _Event);
        elastic.StartCoroutine(elastic.Base.Post(elastic.Base.CreateEvent("unique_event", data).ToString(), "/"));
    }
}
