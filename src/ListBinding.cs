/*
 * Mirrors a reactive collection as prefab instances under a parent. Each add creates and
 * initializes a view, each remove destroys its view, and a reset destroys them all. Views are
 * stored per data item, so the items act as dictionary keys and must be distinct.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ListBinding<TData, TPrefab> where TData : class where TPrefab : MonoBehaviour
{
  public delegate void Initializer(TData data, TPrefab view, int index);
  public delegate void ClickHandler(TData data, TPrefab view, ReactiveCollection<TData> collection);

  public readonly ReactiveCollection<TData> Collection;

  private readonly Dictionary<TData, TPrefab> _views;

  public ListBinding(Transform parent, TPrefab prefab, Initializer initialize, ClickHandler onClick = null)
  {
    this.Collection = new ReactiveCollection<TData>();
    this._views = new Dictionary<TData, TPrefab>();

    this.Collection.ObserveAdd().Subscribe(e =>
    {
      TPrefab instance = UnityEngine.Object.Instantiate(prefab, parent);
      // Adding an item that is already present throws here, because the map holds one view per
      // item.
      this._views.Add(e.Value, instance);

      // The index is the new last position, e.g. the third item added gets index 2.
      initialize(e.Value, instance, this.Collection.Count - 1);

      if (onClick != null)
      {
        // Clicks are taken from the first Button found in the prefab's children.
        instance.gameObject.GetComponentInChildren<Button>().OnClickAsObservable().Subscribe(_ => onClick(e.Value, instance, this.Collection));
      }
    });

    this.Collection.ObserveRemove().Subscribe(e =>
    {
      TPrefab instance = this._views[e.Value];
      UnityEngine.Object.Destroy(instance.gameObject);

      this._views.Remove(e.Value);
    });

    this.Collection.ObserveReset().Subscribe(e =>
    {
      foreach (var instance in this._views.Values)
      {
        UnityEngine.Object.Destroy(instance.gameObject);
      }
      this._views.Clear();
    });
  }

  public TPrefab GetView(TData data)
  {
    return this._views[data];
  }

  public IObservable<bool> ObserveChange(Func<TData, IObservable<bool>> getObservable)
  {
    // Takes a snapshot of the current items, so items added later are not observed.
    IObservable<bool>[] observables = new IObservable<bool>[this.Collection.Count];
    for (int i = 0; i < this.Collection.Count; i++)
    {
      observables[i] = getObservable(this.Collection[i]);
    }
    return Observable.Merge(observables);
  }
}
