/*
 * Loads survival mode reward tiers and reward buckets from a JSON text asset and picks each tier's
 * rewards for a given day. Setup loads the asset asynchronously, and IsReady turns true once the
 * load callback runs, whether or not anything was parsed. Teardown clears both tables. A tier
 * lists bucket ids, and GetRewardsForTier takes one reward from each known, non-empty bucket,
 * rotating through that bucket's rewards by a day number counted from the configured rollover
 * offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalRewardsManager
{
  /// <summary>
  /// Keyed by tier number as a string, so the lookups convert the int tier with ToString.
  /// </summary>
  private Dictionary<string, RewardTier> _rewardTiers = new Dictionary<string, RewardTier>();
  private Dictionary<string, RewardBucket> _rewardBuckets = new Dictionary<string, RewardBucket>();

  public bool IsReady { get; private set; }

  public SurvivalRewardsManager()
  {
  }

  public void Setup(AssetManager assetManager)
  {
    IsReady = false;
    assetManager.LoadAssetAsync<TextAsset>(Files.textSurvivalModeRewards,
      (AssetHandle<TextAsset> handle, object _param) =>
      {
        // When the asset didn't load, the empty tables from construction or Teardown stay in place
        // and the manager still becomes ready.
        if(handle != null && handle.asset != null)
        {
					Json.Value json = Json.Parser.Parse(handle.asset.text);
          
          _rewardBuckets = json["buckets"].AsObjectDictionary(RewardBucket.FromJson);
          _rewardTiers = json["tiers"].AsObjectDictionary(RewardTier.FromJson);
        }

        handle.Release();
        IsReady = true;
      }
    );
  }

  public void Teardown()
  {
    IsReady = false;
    _rewardTiers.Clear();
    _rewardBuckets.Clear();
  }

  public bool IsTierSpecial(int tierNumber)
  {
    RewardTier tier;
    if (_rewardTiers.TryGetValue(tierNumber.ToString(), out tier))
    {
      return tier.IsSpecial;
    }

    return false;
  }

  public List<Reward> GetTodaysRewardsForTier(int tierNumber)
  {
    var survivalModeManager = RalveRen.Instance.GetSurvivalModeManager();
    // One second before the next rollover still falls inside the current survival day, so this
    // picks today's rewards.
    return GetRewardsForTier(tierNumber, survivalModeManager.NextRolloverTime - 1);
  }

  public List<Reward> GetRewardsForTier(int tierNumber, long now)
  {
    long tierOffset = RalveRen.Instance.GetSurvivalModeConfig().RolloverTimeOffset;
    // Whole days after shifting by the rollover offset. Example: for a bucket of 3 rewards, day 10
    // picks index 1 and day 11 picks index 2.
    long today = (now - tierOffset) / DateTimeSpanUtils.SecondsInDay;

    var results = new List<Reward>();

    RewardTier tier;
    if (_rewardTiers.TryGetValue(tierNumber.ToString(), out tier))
    {
      RewardBucket bucket;
      string id;
      for (int i = 0; i < tier.Buckets.Count; ++i)
      {
        id = tier.Buckets[i];
        // Unknown bucket ids and empty buckets are skipped, so the result can have fewer entries
        // than the tier has buckets.
        if (_rewardBuckets.TryGetValue(id, out bucket) && bucket.Rewards.Count > 0)
        {
          if (bucket.Rewards.Count == 1)
          {
            results.Add(bucket.Rewards[0]);
          }
          else
          {
            int index = (int)(today % bucket.Rewards.Count);
            results.Add(bucket.Rewards[index]);
          }
        }
      }
    }

    return results;
  }

  private class RewardTier
  {
    private RewardTier() { }

    public bool IsSpecial { get; private set; }
    public List<string> Buckets { get; private set; }

    public static RewardTier FromJson(Json.Value v)
    {
      return new RewardTier
      {
        IsSpecial = v["IsSpecial"].AsBoolean,
        Buckets = v["Buckets"].AsStringList(null) ?? new List<string>()
      };
    }
  }

  private class RewardBucket
  {
    private RewardBucket() { }

    public List<Reward> Rewards { get; private set; }

    public static RewardBucket FromJson(Json.Value v)
    {
      return new RewardBucket
      {
        Rewards = v.AsObjectList(RewardFactory.CreateFromJson) ?? new List<Reward>()
      };
    }
  }
}
