/*
 * Supplies a badge's displayed inbox messages through a delegate that its owner assigns to the
 * public field.
 */
using System.Collections.Generic;

public class UnreadInboxItemsBadgeContext : IBadgeContext
{
    public DisplayedMessagesDelegate displayedMessagesDelegate;
    public delegate List<InboxMessage> DisplayedMessagesDelegate();

    public List<InboxMessage> GetDisplayedMessages()
    {
        // Yields null, not an empty list, while no delegate is assigned.
        return displayedMessagesDelegate == null ? null : displayedMessagesDelegate.Invoke();
    }
}
