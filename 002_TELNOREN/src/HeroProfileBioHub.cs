/*
 * Shows a character's biography popover. The static Show posts a UI URL carrying this element's
 * key, the default popover layer and a character prototype ID, and OnEnter later reads that ID
 * back from the JSON param it receives. OnEnter looks up the prototype and fills every title and
 * body label with text from the localization manager's T, joining the list fields into single
 * strings. OnBack and OnClose leave the popover by posting a go-back URL for the same key.
 */
using System.Text;
using UnityEngine;

public class HeroProfileBioHub : UIElement
{
  /// <summary>
  /// Both URLs built here name this key, so the entry Show opens is the one OnBack goes back past.
  /// </summary>
  public static readonly string UIKey = "hero.profileV2.bio";

  public static void Show(string characterProtoId)
  {
    // The characterProtoID query value is what OnEnter later reads as
    // paramData["characterProtoID"].
    RalveRen.Instance.GetURLHandler().HandleURL(
      string.Format(
        "ui://show?uikey={0}&uirollback=safe&uiflags=Overlay&uilayer={1}&characterProtoID={2}",
        UIKey, UILayerEnums.DefaultPopoverLayer, characterProtoId));
  }

  [SerializeField]
  private UILabel characterName;

  [SerializeField]
  private UILabel characterSubname;

  [SerializeField]
  private UILabel affiliationsTitle;

  [SerializeField]
  private UILabel affiliations;

  [SerializeField]
  private UILabel powersTitle;

  [SerializeField]
  private UILabel powers;

  [SerializeField]
  private UILabel relationshipsTitle;

  [SerializeField]
  private UILabel relationships;

  [SerializeField]
  private UILabel bioHeader;

  [SerializeField]
  private UILabel bioBody;

  private RalveRen _app;

  protected override void OnEnter(int direction, object param)
  {
    Json.Value paramData = param as Json.Value;

    // The data from Show's URL must arrive as a Json.Value; any other param type makes paramData
    // null and fails this assert.
    DebugUtils.Assert(paramData != null, "JSON value must be passed to hero bio.");

    string characterProtoID = paramData["characterProtoID"].AsString;

    _app = RalveRen.Instance;

    CharacterPrototype characterProto = _app.GetProtoDB().GetPrototype<CharacterPrototype>(characterProtoID);
    LocalizationManager localizationManager = _app.GetLocalizationManager();

    characterName.text = localizationManager.T(characterProto.name);
    characterSubname.text = localizationManager.T(characterProto.subname);

    affiliationsTitle.text = localizationManager.T("tf_affiliations");
    StringBuilder affiliationsBuilder = new StringBuilder();

    for (int i = 0; i < characterProto.Affiliations.Count; ++i)
    {
      // A separator is only added once text is present, so two affiliations become "A, B" and an
      // empty list leaves an empty label.
      if (affiliationsBuilder.Length > 0)
      {
        affiliationsBuilder.Append(", ");
      }

      affiliationsBuilder.Append(localizationManager.T(characterProto.Affiliations[i]));
    }
    affiliations.text = affiliationsBuilder.ToString();

    relationshipsTitle.text = localizationManager.T("tf_relationships");
    StringBuilder relationshipsBuilder = new StringBuilder();

    for (int i = 0; i < characterProto.Relationships.Count; ++i)
    {
      if (relationshipsBuilder.Length > 0)
      {
        relationshipsBuilder.Append("\n");
      }

      relationshipsBuilder.Append(localizationManager.T(characterProto.Relationships[i]));
    }
    relationships.text = relationshipsBuilder.ToString();

    powersTitle.text = localizationManager.T("tf_powers");
    // These three fields are optional: a null or empty prototype string leaves the label
    // untouched, so it keeps whatever text it already had.
    if (!string.IsNullOrEmpty(characterProto.powers))
    {
      powers.text = localizationManager.T(characterProto.powers);
    }

    if (!string.IsNullOrEmpty(characterProto.bioHeader))
    {
      bioHeader.text = localizationManager.T(characterProto.bioHeader);
    }

    if (!string.IsNullOrEmpty(characterProto.bioBody))
    {
      bioBody.text = localizationManager.T(characterProto.bioBody);
    }
  }

  protected override void OnExit(int direction)
  {
    _app = null;
  }

  public override void OnBack()
  {
    // Goes back past one entry for this key with destructive rollback, where Show asked for safe
    // rollback when opening it.
    _app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive", UIKey));
  }

  public void OnClose()
  {
    OnBack();
  }
}
