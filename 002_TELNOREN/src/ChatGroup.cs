/*
 * A value type describing a chat group by ID, locale, room and channel ID. Its helpers build a
 * localized title, an underscore-joined channel ID and a hash.
 */
using System;
using System.Text;

public struct ChatGroup
{
    public string channelId;
    public string groupId;
    public string locale;
    public int roomNumber;

    public string GetName(LocalizationManager loc)
    {
        return loc.T("tf_chat_group_" + this.groupId.ToLower(), new string[] { "room", this.roomNumber.ToString(), "locale", loc.T(this.locale.ToLower()) });
    }

    /// <summary>
    /// Joins the parts with underscores, so ("global", "en", 3) gives "global_en_3"; the overload
    /// below does the same from a group's fields.
    /// </summary>
    public static string GetChatChannelID(string groupId, string language, int roomNumber)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(groupId).Append('_').Append(language).Append('_').Append(roomNumber);
        return builder.ToString();
    }

    public static string GetChatChannelID(ChatGroup chatGroup)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(chatGroup.groupId).Append('_').Append(chatGroup.locale).Append('_').Append(chatGroup.roomNumber);
        return builder.ToString();
    }

    private static int StringHashCode(string s)
    {
        return (string.IsNullOrEmpty(s) ? 0 : s.GetHashCode());
    }

    /// <summary>
    /// Combines the groupId and locale hashes and roomNumber by XOR; channelId is left out, and
    /// null or empty strings count as 0.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = StringHashCode(this.groupId);
        hash ^= StringHashCode(this.locale);
        return (hash ^= this.roomNumber);
    }
}
