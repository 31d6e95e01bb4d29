/*
 * Lets the player pick friends from a list and passes the chosen IDs to a one-shot callback. Open
 * fills the reactive list, each cell's Selected property pushes its changes into a subject, and a
 * one-frame throttle recounts the selected items to enable the submit button and sync the
 * select-all checkmark. The toggle button flips select-all and writes it into every item.
 * Initialize must run before Open, because Open uses the list binding that Initialize builds.
 */
using I2.Loc;
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class FriendPickerController : IInitializable
{
    /// <summary>
    /// Fed by every cell's selection change; the throttle below means a select-all that changes
    /// many items causes only one recount per frame.
    /// </summary>
    private Subject<SelectableFriend> _observeItemChanged = new Subject<SelectableFriend>();
    private ReactiveProperty<bool> _selectAll = new ReactiveProperty<bool>();
    private ListBinding<SelectableFriend, FriendPickerCell> _friends;
    private Action<string[]> _callback;

    [Inject]
    private FriendPicker _view;

    public void Initialize()
    {
        _friends = new ListBinding<SelectableFriend, FriendPickerCell>(
            _view.CellsRoot,
            _view.CellPrefab,
            InitializeCell,
            ClickOnFriend
        );

        _view.SubmitButton
            .OnClickAsObservable()
            .Subscribe(e =>
            {
                // Stops a second submit after the callback has already been used.
                if (_callback == null)
                    return;
                _callback(
                    _friends.Collection.Where(x => x.Selected.Value)
                    .Select(x => x.Data.FacebookID)
                    .ToArray()
                );
                // Cleared so the callback fires at most once per Open.
                _callback = null;
                MonoBehaviourSingleton<MenuManager>.Instance.CloseMenu<FriendPicker>();
            });

        _selectAll
            .Subscribe(active => _view.Checkmark.SetActive(active));

        _view.ToggleButton
            .OnClickAsObservable()
            .Subscribe(e =>
            {
                // The flag is flipped first and then copied to each item; the throttled recount
                // later sets it again from the real count.
                _selectAll.Value = !_selectAll.Value;
                foreach (var friend in _friends.Collection)
                {
                    friend.Selected.Value = _selectAll.Value;
                }
            });

        _observeItemChanged
            .ThrottleFrame(1)
            .Select(x => _friends.Collection.Where(friend => friend.Selected.Value).Count())
            .Subscribe(selectedCount =>
            {
                _view.SubmitButton.interactable = selectedCount > 0;
                
                // An empty list gives 0 == 0, so the checkmark turns on while submit stays
                // disabled.
                if (selectedCount == _friends.Collection.Count)
                {
                    _selectAll.Value = true;
                }
                else
                {
                    _selectAll.Value = false;
                }
            });
    }

    private void InitializeCell(SelectableFriend data, FriendPickerCell view, int index)
    {
        view.Initialize(data);
        // A ReactiveProperty emits its current value on subscribe, so a new cell shows its state
        // at once and queues a recount.
        data.Selected
            .Subscribe(selected => {
                view.SetSelected(selected);
                _observeItemChanged.OnNext(data);
            });
    }

    public void Open(FriendPickerSkin config, Action<string[]> callback)
    {
        _callback = callback;
        // Reset before refilling; the recount corrects it once the new cells report.
        _selectAll.Value = false;

        _view.Title.text = config.Title;
        _view.Description.text = config.Description;

        // Only the child whose name matches the skin is shown, e.g. "SendRequest" for AskForLives.
        foreach (Transform child in _view.SubmitButton.transform)
        {
            child.gameObject.SetActive(child.name == config.ButtonName);
        }

        _friends.Collection.Clear();
        // Opened before the cells are made: their buttons are looked up among active objects.
        MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<FriendPicker>();
        foreach (var friend in FacebookManager.Friends)
        {
            // The player's own entry is left out of the list.
            if (NetworkManager.Instance.IsYou(friend.userID))
                continue;
            _friends.Collection.Add(new SelectableFriend
            {
                Data = friend,
            });
        }
    }

    private void ClickOnFriend(SelectableFriend data, FriendPickerCell view, ReactiveCollection<SelectableFriend> collection)
    {
        // Flipping the property updates the cell and queues a recount through the subscription
        // made in InitializeCell.
        data.Selected.Value = !data.Selected.Value;
    }
}

/// <summary>
/// Pairs one friend with a selection flag that both its cell and the controller observe.
/// </summary>
public class SelectableFriend
{
    public FriendData Data;
    public ReactiveProperty<bool> Selected = new ReactiveProperty<bool>();
}
