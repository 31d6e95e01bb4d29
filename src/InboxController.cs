/*
 * Keeps the inbox of life requests in step with a remote lives server, and turns taps on its rows
 * into server calls and local life changes. Initialize sets global JSON settings, binds the
 * request list to the menu's rows, and starts a polling loop. The loop refreshes on map-state or
 * menu-open events, then every _refreshRate seconds until the game is entered. Refresh fetches the
 * current user's transmissions through View and either fills the list, when the menu is visible,
 * or only updates the notification chip. Click and EmitLifeTransmissions report actions through
 * Get and Post, which log responses and run optional callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using DG.Tweening;
using Newtonsoft.Json;
using OBTETEC;

public class InboxController : IInitializable
{
  [Inject]
  private InboxMenu _view;

  /// <summary>
  /// Injected by the "Lifes" id; used only for the shake effect shown when lives are already at the
  /// cap.
  /// </summary>
  [Inject(Id = "Lifes")]
  private CanvasLayerModifier i_LivesDisplayModifier;

  private ListBinding<LifeTransmission, LifeRequestView> _requests;

  /// <summary>
  /// Seconds between automatic refreshes while the polling loop is active.
  /// </summary>
  private float _refreshRate = 10f;
  /// <summary>
  /// Base URL of the lives server, taken from LIVES_SERVER_URL when set; action names are appended
  /// directly, so it has to end with a slash.
  /// </summary>
  private string _url = Environment.GetEnvironmentVariable("LIVES_SERVER_URL") ?? "http://127.0.0.1:3005/LifeRequest/";

  /// <summary>
  /// Open pushes onto this subject, so opening the menu triggers an immediate refresh and restarts
  /// the polling timer.
  /// </summary>
  private Subject<Unit> _openMenuStream = new Subject<Unit>();

  public void Initialize()
  {
    // Process-wide default: enums serialize as their names in every JsonConvert call in the
    // program, not only here.
    JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
    {
      Converters = new[] { new Newtonsoft.Json.Converters.StringEnumConverter() }
    };

    // Keeps the list and converter types available for ahead-of-time builds, so the
    // deserialization in View can construct them.
    Newtonsoft.Json.Utilities.AotHelper.EnsureList<List<LifeTransmission>>();
    Newtonsoft.Json.Utilities.AotHelper.EnsureType<Newtonsoft.Json.Converters.StringEnumConverter>();

    // Rows are only initialized while the menu is visible; Click receives the shared collection so
    // it can remove the tapped row.
    this._requests = new ListBinding<LifeTransmission, LifeRequestView>(this._view.CellsRoot, this._view.LifeRequestViewPrefab,
      (data, view, index) => { if (this._view.gameObject.activeInHierarchy) { view.Initialize(data, index); } },
      Click
    );

    // Refresh row colors and notification counter on collection change
    this._requests.Collection.ObserveCountChanged().Subscribe(count =>
     {
       // Re-stripes every row by position after any add, remove or clear; e.g. removing the second
       // of three rows moves the former third from index 2 (even color) to index 1 (odd color).
       int iterationsCount = 0;
       foreach (var item in this._requests.Collection)
       {
         if (this._requests.GetView(item) != null)
           this._requests.GetView(item).RefreshIndex(iterationsCount);

         iterationsCount++;
       }

       // The chip shows the row count, and a count of zero hides it.
       this._view.Chip.UpdateNotificationCounter(count);
     });

    NetworkManager.dataManager.OnDataSynched += Refresh;

    // Auto refresh every x seconds
    IObservable<Unit> openMenuStream = this._openMenuStream;
    IObservable<Unit> openMapStateStream = Observable
        .FromEvent(h => GameLoop.OnMapState += h, h => GameLoop.OnMapState -= h);
    IObservable<Unit> loaded = Observable.FromEvent(h => GameLoop.OnEnterGame += h, h => GameLoop.OnEnterGame -= h);
    // Each map-state or menu-open event refreshes at once, and Switch replaces any running timer
    // with a new interval so only one timer polls. Entering the game completes the inner sequence;
    // Repeat then resubscribes, so polling waits for the next map-state or menu-open event.
    Observable
        .Repeat(Observable
            .Merge(openMapStateStream, openMenuStream)
            .Do(_ =>
            {
              this.Refresh();
            })
            .Select(_ => Observable.Interval(TimeSpan.FromSeconds(this._refreshRate)))
            .Switch()
            .TakeUntil(loaded)
        )
        .Subscribe(iterations =>
        {
          this.Refresh();
        });
  }

  public void Open()
  {
    // The gift shows until a first Facebook connection has ever been made; the connect button
    // shows only while logged out.
    MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<InboxMenu>();

    bool logged = GameData.IsFacebookLogged();

    this._view.FacebookGift.gameObject.SetActive(!GameData.HasEstablishedFirstFBConnection());
    this._view.ConnectButtonWrapper.SetActive(!logged);

    // Old rows are cleared before signalling the open stream, whose immediate Refresh refills them
    // from the server.
    this._requests.Collection.Clear();
    this._openMenuStream.OnNext(Unit.Default);
  }

  /// <summary>
  /// Asked rows are answered by sending a life, with no local life change. Sent and SentBack rows
  /// are consumed only while lives are below the cap: one life is added, then the server is told
  /// through sendBack or accept. At the cap the row stays and the lives display shakes.
  /// </summary>
  private void Click(LifeTransmission data, LifeRequestView view, ReactiveCollection<LifeTransmission> collection)
  {
    if (data.type == LifeTransmissionType.Asked)
    {
      // The row is removed before the request goes out, so it disappears whether or not the call
      // succeeds.
      collection.Remove(data);
      this.Get("send", id: data.id);
    }
    else if (InitScript.Lifes < InitScript.Instance.CapOfLife)
    {
      collection.Remove(data);

      InitScript.Instance.AddLife();

      if (data.type == LifeTransmissionType.Sent)
      {
        this.Get("sendBack", id: data.id);
      }
      else if (data.type == LifeTransmissionType.SentBack)
      {
        this.Get("accept", id: data.id);
      }
    }
    else
    {
      // FX
      this.i_LivesDisplayModifier.transform.DOComplete();
      this.i_LivesDisplayModifier.UpdateLayer(0, "CanvasGlobal");
      this.i_LivesDisplayModifier.transform.GetChild(0).DOShakePosition(0.5f, 30, 100, 90, false, true).OnComplete(() =>
      {
        this.i_LivesDisplayModifier.ResetLayer();
      });
    }
  }

  /// <summary>
  /// The Facebook user id identifies this player as sender or recipient on the server.
  /// </summary>
  private string GetId()
  {
    return FacebookManager.userID;
  }

  public void EmitLifeTransmissions(LifeTransmissionType type, string[] friendIDs)
  {
    // Builds one transmission per selected friend, with the current user as sender; only the Asked
    // and Sent types are posted.
    for (int i = 0, i_Length = friendIDs.Length; i < i_Length; ++i)
    {
      Debug.Log(friendIDs[i]);

      LifeTransmission transmission = new LifeTransmission
      {
        recipient = friendIDs[i],
        sender = this.GetId(),
        type = type
      };

      switch (transmission.type)
      {
        case LifeTransmissionType.Asked:
          this.Post("ask", transmission);
          break;
        case LifeTransmissionType.Sent:
          this.Post("ask", transmission);
          break;
      }
    }
  }

  /// <summary>
  /// Does nothing when not logged into Facebook.
  /// </summary>
  private void Refresh()
  {
    bool logged = GameData.IsFacebookLogged();

    if (logged)
    {
      this.View((List<LifeTransmission> items) =>
      {
        // Clearing first makes each refresh replace the list instead of appending duplicates.
        this._requests.Collection.Clear();
        if (this._view == null) { return; }
        if (this._view.gameObject.activeInHierarchy)
        {
          foreach (var item in items)
          {
            this._requests.Collection.Add(item);
          }
        }
        else
        {
          // With the menu hidden, only the badge count is updated, so no row views are built.
          this._view.Chip.UpdateNotificationCounter(items.Count);
        }
      });
    }
  }

  /// <summary>
  /// Requests view?recipient=&lt;user id&gt; and expects a JSON array; on failure the error is
  /// logged, errorCallback runs and callback does not.
  /// </summary>
  private void View(System.Action<List<LifeTransmission>> callback, System.Action errorCallback = null)
  {
    ObservableWWW.Get(this._url + "view?recipient=" + this.GetId())
        .Subscribe(res =>
        {
          List<LifeTransmission> items = JsonConvert.DeserializeObject<List<LifeTransmission>>(res);

          callback(items);
        }, err =>
        {
          if (errorCallback != null) { errorCallback(); }
          Debug.Log(err);
        });
  }

  private void Post(string action, LifeTransmission data, System.Action callback = null, System.Action errorCallback = null)
  {
    // Sends the transmission as a UTF-8 JSON body to the base URL plus the action name.
    string postData = JsonConvert.SerializeObject(data);

    string url = this._url + action;
    byte[] _data = Encoding.UTF8.GetBytes(postData);
    Dictionary<string, string> dict = new Dictionary<string, string>();
    dict.Add("content-type", "application/json");

    ObservableWWW.Post(url, _data, dict)
        .Subscribe(res =>
        {
          Debug.Log(res);
          if (callback != null) { callback(); }
        }, err =>
        {
          Debug.Log(err);
          if (errorCallback != null) { errorCallback(); }
        });
  }

  private void Get(string action, int id, System.Action callback = null, System.Action errorCallback = null)
  {
    // E.g. action "send" with id 42 requests <base>send?id=42.
    string url = string.Concat(this._url, action, "?id=", id);

    ObservableWWW.Get(url)
        .Subscribe(res =>
        {
          Debug.Log(res);
          if (callback != null) { callback(); }
        }, err =>
        {
          Debug.Log(err);
          if (errorCallback != null) { errorCallback(); }
        });
  }
}
