/*
 * Routes social features to Google Play Games. The factory builds the Android manager, the
 * abstract base turns every ISocialPlatformManager member into an abstract method, and the Android
 * class passes each call on to the PlayGamesPlatform singleton. Authentication is checked on each
 * call rather than cached, so a sign-in takes effect on the next call.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public static class SocialPlatformManagerFactory
{
    /// <summary>
    /// This returns a new instance on each call; nothing here keeps or shares it.
    /// </summary>
    public static ISocialPlatformManager CreateSocialPlatformManager()
    {
        return new AndroidSocialPlatformManager();
    }
}

/// <summary>
/// Every member is declared abstract, so a subclass must implement all of them. The base adds no
/// behavior of its own.
/// </summary>
public abstract class AbstractSocialPlatformManager : ISocialPlatformManager
{
    public abstract void Authenticate(ILocalUser user, Action<bool> callback);

    public abstract IAchievement CreateAchievement();

    public abstract ILeaderboard CreateLeaderboard();

    public abstract bool GetLoading(ILeaderboard board);

    public abstract void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback);

    public abstract void LoadAchievements(Action<IAchievement[]> callback);

    public abstract void LoadScores(string leaderboardID, Action<IScore[]> callback);

    public abstract void LoadScores(ILeaderboard board, Action<bool> callback);

    public abstract void LoadUsers(string[] userIds, Action<IUserProfile[]> callback);

    public abstract void LoadFriends(ILocalUser user, Action<bool> callback);

    public abstract void ReportProgress(string itemID, double progress, Action<bool> callback);

    public abstract void ReportScore(long score, string board, Action<bool> callback);

    public abstract void ShowAchievementsUI();

    public abstract void ShowLeaderboardUI();
}



/// <summary>
/// Every call but Authenticate is silently dropped while Play Games is not authenticated, and most
/// callbacks are then never invoked.
/// </summary>
public class AndroidSocialPlatformManager : AbstractSocialPlatformManager
{
    #region Properties

    /// <summary>
    /// This property is not part of the abstract base. It reads the Play Games local user directly,
    /// without the authentication check the other members use.
    /// </summary>
    public ILocalUser localUser
    {
        get { return PlayGamesPlatform.Instance.localUser; }
    }

    #endregion Properties

    #region Interface Implementation

    /// <summary>
    /// When signed out, this returns false, so callers see no load in progress.
    /// </summary>
    public override bool GetLoading(ILeaderboard board)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            return PlayGamesPlatform.Instance.GetLoading(board);
        }

        return false;
    }

    public override void Authenticate(ILocalUser user, Action<bool> callback)
    {
        // Starts the sign-in when the user is not signed in yet; the callback gets its answer.
        PlayGamesPlatform.Instance.Authenticate(user, callback);
    }

    /// <summary>
    /// When signed out, this returns null, and CreateLeaderboard below does the same, so callers
    /// need a null check before use.
    /// </summary>
    public override IAchievement CreateAchievement()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            return PlayGamesPlatform.Instance.CreateAchievement();
        }

        return null;
    }

    public override ILeaderboard CreateLeaderboard()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            return PlayGamesPlatform.Instance.CreateLeaderboard();
        }

        return null;
    }

    public override void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadAchievementDescriptions(callback);
        }
    }

    /// <summary>
    /// Unlike the other loaders, this one still answers when signed out, passing null instead of an
    /// array, so a caller waiting on it can continue.
    /// </summary>
    public override void LoadAchievements(Action<IAchievement[]> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadAchievements(callback);
        }
        else if (callback != null)
        {
            callback(null);
        }
    }

    public override void LoadScores(string leaderboardID, Action<IScore[]> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadScores(leaderboardID, callback);
        }
    }

    public override void LoadScores(ILeaderboard board, Action<bool> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadScores(board, callback);
        }
    }

    public override void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadUsers(userIds, callback);
        }
    }

    public override void LoadFriends(ILocalUser user, Action<bool> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.LoadFriends(user, callback);
        }
    }

    public override void ReportProgress(string itemID, double progress, Action<bool> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.ReportProgress(itemID, progress, callback);
        }
    }

    public override void ReportScore(long score, string board, Action<bool> callback)
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.ReportScore(score, board, callback);
        }
    }

    public override void ShowAchievementsUI()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
    }

    public override void ShowLeaderboardUI()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI();
        }
    }

    #endregion Interface Implementation
}
