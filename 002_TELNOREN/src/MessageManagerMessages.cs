/*
 * Defines the message types the message list holds. BaseMessage carries the fields shared by every
 * message, marked with Parsable attributes under lowercase JSON keys. Subclasses add their own
 * fields and turn them into localized title and body text. Init reads each field first under a
 * capitalized key and then under a lowercase one, always passing the current value as the
 * fallback. Each subclass Init calls base.Init before reading its own fields the same way.
 */
using Json;
using System;

public abstract class BaseMessage
{
    /// <summary>
    /// Seen has a public setter because MessageManager flips it locally; every other field is set
    /// only through Init or parsing.
    /// </summary>
    [Parsable("seen")]
    public bool Seen
    {
        get; set;
    }

    [Parsable("body")]
    public string Body
    {
        get; private set;
    }

    [Parsable("subject")]
    public string Subject
    {
        get; private set;
    }

    [Parsable("type")]
    public string Type
    {
        get; private set;
    }

    [Parsable("username")]
    public string Username
    {
        get; private set;
    }

    [Parsable("from")]
    public string From
    {
        get; private set;
    }

    [Parsable("to")]
    public string To
    {
        get; private set;
    }

    [Parsable("id")]
    public string ID
    {
        get; private set;
    }

    [Parsable("timestamp")]
    public long Timestamp
    {
        get; private set;
    }

    [Parsable("icon")]
    public string Icon
    {
        get; private set;
    }

    /// <summary>
    /// Subclasses build text for display from their fields. The app argument gives access to
    /// localization and prototype data.
    /// </summary>
    public abstract string ToTitle(RalveRen app);
    public abstract string ToBody(RalveRen app);

    public string ToIcon()
    {
        return Icon;
    }

    public virtual void Init(Value v)
    {
        // Each read passes the field's current value as the fallback. The lowercase pass runs
        // second, so a lowercase key that GetJsonValue resolves overrides the capitalized one.
        Seen = Helpers.GetJsonValue(v, "Seen", Seen);
        Body = Helpers.GetJsonValue(v, "Body", Body);
        Subject = Helpers.GetJsonValue(v, "Subject", Subject);
        Type = Helpers.GetJsonValue(v, "Type", Type);
        Username = Helpers.GetJsonValue(v, "Username", Username);
        From = Helpers.GetJsonValue(v, "From", From);
        To = Helpers.GetJsonValue(v, "To", To);
        ID = Helpers.GetJsonValue(v, "ID", ID);
        Timestamp = Helpers.GetJsonValue(v, "Timestamp", Timestamp);
		Icon = Helpers.GetJsonValue(v, "Icon", Icon);
        Seen = Helpers.GetJsonValue(v, "seen", Seen);
        Body = Helpers.GetJsonValue(v, "body", Body);
        Subject = Helpers.GetJsonValue(v, "subject", Subject);
        Type = Helpers.GetJsonValue(v, "type", Type);
        Username = Helpers.GetJsonValue(v, "username", Username);
        From = Helpers.GetJsonValue(v, "from", From);
        To = Helpers.GetJsonValue(v, "to", To);
        ID = Helpers.GetJsonValue(v, "id", ID);
        Timestamp = Helpers.GetJsonValue(v, "timestamp", Timestamp);
        Icon = Helpers.GetJsonValue(v, "icon", Icon);
    }
}

public class OutpostConqueredMessage : BaseMessage
{
    [Parsable("name")]
    public string Name
    {
        get; private set;
    }   

    [Parsable("land")]
    public string Land
    {
        get; private set;
    }

    public override string ToTitle(RalveRen app)
    {
        // Returns only a fixed localized string with no parameters.
        return app.GetLocalizationManager().T("tf_outpost_conquer_title");
    }

    public override string ToBody(RalveRen app)
    {
        // Localization arguments follow the key as name/value pairs. Here "attacker" takes Name
        // and "landName" takes Land.
        return app.GetLocalizationManager().T("tf_outpost_conquer_body", "attacker", Name, "landName", Land);
    }

    public override void Init(Value v)
    {
        base.Init(v);
        
        // Same two-pass pattern as the base class, run after the shared fields are read.
        Name = Helpers.GetJsonValue(v, "Name", Name);
        Land = Helpers.GetJsonValue(v, "Land", Land);
        
        Name = Helpers.GetJsonValue(v, "name", Name);
        Land = Helpers.GetJsonValue(v, "land", Land);
    }
}

public class SuperteamFightMessage : BaseMessage
{
    [Parsable("attackerTeamName")]
    public string AttackerTeamName
    {
        get; private set;
    }

    [Parsable("defenderTeamName")]
    public string DefenderTeamName
    {
        get; private set;
    }

    [Parsable("attackerName")]
    public string AttackerName
    {
        get; private set;
    }

    public override string ToTitle(RalveRen app)
    {
        return app.GetLocalizationManager().T("tf_superteam_fight_title");
    }

    public override string ToBody(RalveRen app)
    {
        // The defender team, attacker name and attacker team fill the named placeholders in the
        // body string.
        return app.GetLocalizationManager().T("tf_superteam_fight_body", "defenderTeam", DefenderTeamName, "attackerName", AttackerName, "attackerTeam", AttackerTeamName);
    }

    public override void Init(Value v)
    {
        base.Init(v);

        AttackerTeamName = Helpers.GetJsonValue(v, "AttackerTeamName", AttackerTeamName);
        DefenderTeamName = Helpers.GetJsonValue(v, "DefenderTeamName", DefenderTeamName);
        AttackerName = Helpers.GetJsonValue(v, "AttackerName", AttackerName); 
        
        AttackerTeamName = Helpers.GetJsonValue(v, "attackerTeamName", AttackerTeamName);
        DefenderTeamName = Helpers.GetJsonValue(v, "defenderTeamName", DefenderTeamName);
        AttackerName = Helpers.GetJsonValue(v, "attackerName", AttackerName);
    }
}

public class OutpostRaidedMessage : BaseMessage
{
    [Parsable("amount")]
    public string Amount
    {
        get; private set;
    }

    [Parsable("result")]
    public string Result
    {
        get; private set;
    }

    [Parsable("land")]
    public string Land
    {
        get; private set;
    }

    public override string ToTitle(RalveRen app)
    {
        return app.GetLocalizationManager().T("tf_outpost_raided_title");
    }

    public override string ToBody(RalveRen app)
    {
        // Amount and Result are kept as strings and passed to the localizer unchanged.
        return app.GetLocalizationManager().T("tf_outpost_raided_body", "landName", Land, "result", Result, "amount", Amount);
    }

    public override void Init(Value v)
    {
        base.Init(v);
        
        Amount = Helpers.GetJsonValue(v, "Amount", Amount);
        Result = Helpers.GetJsonValue(v, "Result", Result);
        Land = Helpers.GetJsonValue(v, "Land", Land);
        
        Amount = Helpers.GetJsonValue(v, "amount", Amount);
        Result = Helpers.GetJsonValue(v, "result", Result);
        Land = Helpers.GetJsonValue(v, "land", Land);
    }
}


/// <summary>
/// Fallback type whose title and body are empty strings.
/// </summary>
public class DefaultMessage : BaseMessage
{
    public string MessageID {
        get; set;
    }
    
    public override string ToTitle(RalveRen app)
    {
        return string.Empty;
    }

    public override string ToBody(RalveRen app)
    {
        return string.Empty;
    }

    public override void Init(Value v)
    {
        base.Init(v);
        // MessageID is read only under its capitalized key, and it has no Parsable attribute.
        MessageID = Helpers.GetJsonValue(v, "MessageID", MessageID);
    }

}

public class AvailableHeroClaimMessage : BaseMessage
{
    [Parsable("hero")]
    public string Hero
    {
        get; private set;
    }

    public override string ToTitle(RalveRen app)
    {
        return app.GetLocalizationManager().T("tf_hero_claimable");
    }

    public override string ToBody(RalveRen app)
    {
        // Hero holds a prototype id. Its display name comes from the character prototype database
        // before it is inserted into the localized body.
        string name = app.GetProtoDB().GetPrototype<CharacterPrototype>(Hero).name;
        return app.GetLocalizationManager().T("tf_hero_now_claimed", "heroName", name);
    }

    public override void Init(Value v)
    {
        base.Init(v);

        // The lowercase "hero" key is read second and so takes precedence when it resolves.
        Hero = Helpers.GetJsonValue(v, "Hero", Hero);        
        Hero = Helpers.GetJsonValue(v, "hero", Hero);   
    }
}
