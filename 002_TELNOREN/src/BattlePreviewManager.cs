/*
 * Caches battle previews received from the server through the profile, matched by scripted battle,
 * battle id or conquest state id. Each fetch method looks up a cached preview and hands it
 * straight to the callback, or replaces it with a new server request when it is missing or forced.
 * Load reconciles the cache against a JSON object of scripted battle to state, keeping only
 * previews whose state still matches.
 */
using System.Collections.Generic;
using System;

public class BattlePreviewManager
{
  private Profile                         _profile;
  private List<BattlePreviewInstance>     _battlePreviews;
  private RalveRen                          _app;

	public BattlePreviewManager(RalveRen app, Profile profile)
	{
    _profile = profile;
    _battlePreviews = new List<BattlePreviewInstance>();
    _app = app;
	}

  /// <summary>
  /// Tears every preview down before dropping references, so later calls cannot be made on this
  /// manager.
  /// </summary>
  public void Teardown()
  {
    ClearPreviews();
    _battlePreviews = null;
    _profile = null;
    _app = null;
  }

  public void ClearPreviews()
  {
    _battlePreviews.ForEach(x => x.Teardown());
    _battlePreviews.Clear();
  }

  /// <summary>
  /// An empty object clears everything. Given cached A in state s1 and B, the JSON {A: s1} keeps A
  /// and tears down B. If A's state were s2, A would be torn down as well.
  /// </summary>
  public void Load(Json.Value jsonValue)
  {
    if (jsonValue.IsEmpty)
    {
      ClearPreviews();
    }
    else
    {
      List<BattlePreviewInstance> previewsToKeep = new List<BattlePreviewInstance>();
      jsonValue.ForeachObject((key, value) => 
      {
        BattlePreviewInstance matchingPreview = _battlePreviews.Find(x => 
        {
          return x.ScriptedBattle == key;
        });

        if (matchingPreview != null && matchingPreview.BattleState == value.AsString)
        {
          previewsToKeep.Add(matchingPreview);
          // Taking a match out of the list before ClearPreviews keeps it from being torn down. It
          // is then added back below.
          _battlePreviews.Remove(matchingPreview);
        }
      });

      // Delete the old stuff
      ClearPreviews();

      // Copy back what we should keep
      _battlePreviews.AddRange(previewsToKeep);
    }
  }

  /// <summary>
  /// Looks up the cache by scripted battle and sends that id under scriptedBattleID.
  /// </summary>
  public void FetchPvEBattlePreview(string scriptedBattle, Action<BattlePreviewInstance> cb, bool force = false)
  {
    BattlePreviewInstance matchingPreview = _battlePreviews.Find(x => 
    {
      return x.ScriptedBattle == scriptedBattle;
    });

    Json.Builder data = new Json.Builder();
    data["scriptedBattleID"] = scriptedBattle;

    FetchBattlePreview(data, matchingPreview, OutpostManager.ServerPreviewPvEBattle, cb, force);
  }

  public void FetchPvPBattlePreview(string battleId, Action<BattlePreviewInstance> cb, bool force = false)
  {
    BattlePreviewInstance matchingPreview = _battlePreviews.Find(x => 
    {
      return x.BattleId == battleId;
    });

    Json.Builder data = new Json.Builder();
    data["battleID"] = battleId;

    FetchBattlePreview(data, matchingPreview, OutpostManager.ServerPreviewPvPBattle, cb, force);
  }

  public void FetchPvPHarvestRewardsPreview(string conquestStateId, Action<BattlePreviewInstance> cb, bool force = false)
  {
    BattlePreviewInstance matchingPreview = _battlePreviews.Find(x =>
    {
      return x.ConquestStateId == conquestStateId;
    });

    Json.Builder data = new Json.Builder();
    data["conquestStateID"] = conquestStateId;

    FetchBattlePreview(data, matchingPreview, OutpostManager.ServerPreviewPvPHarvestRewards, cb, force);
  }


  /// <summary>
  /// On a cache hit without force, the callback runs at once with the cached preview. Otherwise the
  /// old preview is torn down and removed immediately, and the new one is added and passed to the
  /// callback only when the reply arrives.
  /// </summary>
  private void FetchBattlePreview(Json.Value data, BattlePreviewInstance preview, string action, Action<BattlePreviewInstance> cb, bool force)
  {
    if (preview == null || force)
    {
      if (preview != null)
      {
        preview.Teardown();
        _battlePreviews.Remove(preview);
      }

      _profile.SendProfileTransaction(OutpostManager.ServerBattleController, action, data, (Json.Value result) =>
      {
        BattlePreviewInstance newPreview = new BattlePreviewInstance();
        newPreview.Setup(_app, result);

        _battlePreviews.Add(newPreview);

        if (cb != null)
        {
          cb(newPreview);
        }
      }, null, false);
    }
    else if (cb != null)
    {
      cb(preview);
    }
  }
}
