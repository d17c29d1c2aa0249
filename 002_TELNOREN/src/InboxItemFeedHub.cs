/*
 * Builds and runs the scrollable list of inbox message cells for one tab and routes the selected
 * cell to the detail view. Setup stores the app, the tab's JSON state, sorting and message types,
 * then asks the inbox manager for messages. The cells are built from that reply, or rebuilt after
 * a claim through the refresh callback given to the detail view. The tab state stores the selected
 * index, an optional start message ID and both scroll positions. Teardown writes the scroll
 * positions back before the cells are destroyed, so a later Setup can restore them. Zero-case
 * objects are toggled by whether any messages were loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InboxItemFeedHub : MonoBehaviour
{
    [SerializeField] private UIGrid grid;
    [SerializeField] private UIScrollView scrollView;
    [SerializeField] private InboxItemCellHub itemTemplate;
    [SerializeField] private InboxItemDetailHub detail;
    [SerializeField, Header("Zero Case")] private GameObject[] activateOnZeroCase;
    [SerializeField] private GameObject[] deactivateOnZeroCase;

    private List<InboxMessage> _messages;
    private InboxItemCellHub _selectedCell;

    private RalveRen _app;
    private Json.Value _state;
    private List<InboxItemCellHub> _items = new List<InboxItemCellHub>();
    private float _yScrollFudge;
    private InboxMessage.MessageType[] _messageTypes;

    private InboxManager.Sorting _sorting;

    /// <summary>
    /// Stored in the tab state so the selection survives teardown. The setter clamps to 0 through
    /// the item count inclusive, so 7 with 5 items is stored as 5 and -1 is stored as 0.
    /// </summary>
    private int SelectedIndex
    {
        get
        {
            return _state["selectedIndex"].AsInt;
        }

        set
        {
            _state["selectedIndex"] = Json.Factory.CreateInt(Mathf.Clamp(value, 0, _items.Count));
        }
    }

    /// <summary>
    /// Works like the detail view's scroll property: the value is measured from the clip offset
    /// saved at the last reset.
    /// </summary>
    public float ScrollPositionY
    {
        get
        {
            return scrollView.panel.clipSoftness.y - (scrollView.panel.clipOffset.y - _yScrollFudge);
        }

        set
        {
            scrollView.ResetPosition();

            _yScrollFudge = (scrollView.panel.clipOffset.y - scrollView.panel.clipSoftness.y);
            scrollView.MoveRelative(new Vector3(0.0f, value, 0.0f));
        }
    }

    public List<InboxMessage> DisplayedMessages { get { return _messages; } }

    public void Setup(RalveRen app, Json.Value state, InboxManager.Sorting sorting, InboxMessage.MessageType[] messageTypes)
    {
        _app = app;
        _state = state;

        _sorting = sorting;
        _messageTypes = messageTypes;
        _selectedCell = null;

        itemTemplate.gameObject.SetActive(false);
        detail.Setup(app, OnRefreshMessages);

        // Zero-case objects are shown until the asynchronous load reports back.
        SetZeroCaseState(true);
        LoadMessages(OnMessagesLoaded);
    }

    private void OnRefreshMessages()
    {
        string originalId = null;
        // Remembers the selected message's ID so the same message can be reselected after
        // reloading.
        int originalIndex = SelectedIndex;
        if (originalIndex >= 0 && originalIndex < _messages.Count)
        {
            originalId = _messages[originalIndex].ID;
        }

        SelectedIndex = -1;
        LoadMessages(
            delegate(List<InboxMessage> messages)
            {
                // The feed may have been torn down before the reload answered.
                if (_app == null)
                {
                    return;
                }

                float detailYPosition = ScrollPositionY;

                OnMessagesLoaded(messages);
                if (_messages.Count > 0)
                {
                    // Clearing the current cell first lets OnItemSelected accept the same cell
                    // object again, since it ignores the cell already selected.
                    if (_selectedCell != null)
                    {
                        _selectedCell.Selected = false;
                        _selectedCell = null;
                    }

                    // Look for the best message to switch to, in priority order.
                    // NOTE: We sort indexes instead of messages so we can find the message's ID in _items.
                    // First, try items after the current one.
                    originalIndex = Mathf.Min(originalIndex, _messages.Count);
                    // Orders indexes from the old selection forward, then backward. With 5
                    // messages and old index 2 this gives 2, 3, 4, 1, 0.
                    int[] selectionSortPreference = new int[_messages.Count];
                    int destinationIndex = 0;
                    for (int i = originalIndex; i < _messages.Count; ++i, ++destinationIndex)
                    {
                        selectionSortPreference[destinationIndex] = i;
                    }

                    // Then, try items before the current one, but looking backwards.
                    for (int i = originalIndex - 1; i >= 0; --i, ++destinationIndex)
                    {
                        selectionSortPreference[destinationIndex] = i;
                    }

                    // First, incase the content changed, select the new message with the same ID.
                    int selectionIndex = -1;
                    for (int i = 0; selectionIndex < 0 && i < selectionSortPreference.Length; ++i)
                    {
                        int index = selectionSortPreference[i];
                        if (_messages[index].ID == originalId)
                        {
                            selectionIndex = index;
                        }
                    }

                    // Then, find the first unread message(including this case, where the same message shows up with different content).
                    for (int i = 0; selectionIndex < 0 && i < selectionSortPreference.Length; ++i)
                    {
                        int index = selectionSortPreference[i];
                        if (!_messages[index].Seen)
                        {
                            selectionIndex = index;
                        }
                    }

                    // Then, find the first collectible message.
                    InboxManager im = _app.GetInboxManager();
                    for (int i = 0; selectionIndex < 0 && i < selectionSortPreference.Length; ++i)
                    {
                        int index = selectionSortPreference[i];
                        if (im.MessageIsCollectible(_messages[index]))
                        {
                            selectionIndex = index;
                        }
                    }

                    // Finally, select the top item if nothing else matches.
                    InboxItemCellHub item = _items[selectionIndex >= 0 ? selectionIndex : 0];
                    // Indexes into _items by message index, since each cell was set up with the
                    // message at its own index.
                    OnItemSelected(item);
                }

                // Restores the list scroll captured before the rebuild, replacing the saved
                // position OnMessagesLoaded applied.
                ScrollPositionY = detailYPosition;
                scrollView.RestrictWithinBounds(true);
            });
    }

    private void ClearMessages()
    {
        if (_messages != null)
        {
            _messages.Clear();
            _messages = null;
        }
    }

    /// <summary>
    /// Drops the previous list before asking for new messages, which arrive through the callback.
    /// </summary>
    private void LoadMessages(System.Action<List<InboxMessage>> onMessagesLoaded)
    {
        ClearMessages();
        _app.GetInboxManager().GetMessages(ServerTime.Now, onMessagesLoaded, _sorting, _messageTypes);
    }

    private void OnMessagesLoaded(List<InboxMessage> messages)
    {
        // Skips replies that arrive after Teardown.
        if (_app != null)
        {
            SetZeroCaseState(false);

            _messages = messages;

            int selectedIndex = SelectedIndex;
            bool autoSelectFirstItem = _app.GetGlobalConfig().inboxSettings.autoSelectFirstItemOnOpen;
            // An empty value means no selection was stored yet for this tab.
            if (_state["selectedIndex"].IsEmpty)
            {
                // Case at the start of a session; the initial auto selection can be prevented with config.
                if (!autoSelectFirstItem)
                {
                    selectedIndex = -1;
                }
            }
            else if (SelectedIndex >= messages.Count)
            {
                // Case where messages are deleted, so start at the previous index, which should not be out of range now.
                selectedIndex = messages.Count - 1;
            }

            // Case where an external message ID is supplied.
            string scrollMessageId = _state["startMessageId"].AsString;
            // The start message ID is consumed here, so it steers selection only on the first load
            // after it was set.
            _state["startMessageId"] = Json.Factory.Null;
            if (!string.IsNullOrEmpty(scrollMessageId))
            {
                for (int i = 0; i < messages.Count; ++i)
                {
                    if (messages[i].ID == scrollMessageId)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }

            // Each cell is set up with its message, and the cell at selectedIndex is flagged
            // selected, which calls OnItemSelected during its Setup.
            Helpers.CreateReusableItemsWithPool(messages.Count, _items, grid.transform, () => Instantiate(itemTemplate),
                (index, item) => { item.Setup(_app, messages[index], index == selectedIndex, OnItemSelected); });

            grid.Reposition();
            ScrollPositionY = _state["itemsScrollPos"].AsFloat;
            SetZeroCaseState(messages.Count == 0);
        }
    }

    private void SetZeroCaseState(bool active)
    {
        for (int i = 0; i < activateOnZeroCase.Length; ++i)
        {
            activateOnZeroCase[i].SetActive(active);
        }

        for (int i = 0; i < deactivateOnZeroCase.Length; ++i)
        {
            deactivateOnZeroCase[i].SetActive(!active);
        }
    }

    public void Teardown()
    {
        // Saves both scroll positions before tearing down, so the next Setup of this tab restores
        // them.
        _state["itemsScrollPos"] = Json.Factory.CreateFloat(ScrollPositionY);
        _state["detailsScrollPos"] = Json.Factory.CreateFloat(detail.ScrollPositionY);

        detail.Teardown();
        for (int i = 0; i < _items.Count; ++i)
        {
            _items[i].Teardown();
            _items[i].gameObject.SetActive(false);
            Destroy(_items[i].gameObject);
        }

        _items.Clear();

        _app = null;
        _state = null;
        _selectedCell = null;

        ClearMessages();
    }

    /// <summary>
    /// Reselecting the current cell does nothing. Otherwise the old cell is cleared, the new one is
    /// marked selected and read, and its message goes to the detail view.
    /// </summary>
    private void OnItemSelected(InboxItemCellHub cell)
    {
        if (cell != _selectedCell)
        {
            if (_selectedCell != null)
            {
                _selectedCell.Selected = false;
            }

            _selectedCell = cell;
            cell.Selected = true;
            cell.MarkRead();

            SelectedIndex = _items.IndexOf(cell);
            detail.SetContent(cell.Data, _state["detailsScrollPos"].AsFloat);

            // The saved detail scroll is used once. Later selections open their message at the
            // top.
            _state["detailsScrollPos"] = Json.Factory.CreateFloat(0.0f);
        }
    }
}
