/*
 * Decides whether the rate-me popup may show and records the player's responses in profile data.
 * CanShow needs Setup to have stored the app, while GetLoadingCategory takes the app directly.
 * Seen marks both this instance's session flag and the profile, and SetNoMoreRateMe sets the
 * profile's opt-out, which CanShow checks.
 */
using System;


public class RateMeUIController {

	RalveRen _app;
	bool _seenThisSession;
	
	/// <summary>
	/// For example, variant 2 gives "Experiment2". A missing experiment (-1) fires the assert and
	/// returns an empty category.
	/// </summary>
	public string GetLoadingCategory(RalveRen app){
		string loadingCategory = string.Empty;
		int experimentID = app.GetExperimentManager().GetCurrentVariantForExperiment("RateMeCharacters");
		if(experimentID != -1) {
			loadingCategory = "Experiment" + experimentID;
		} else {
			DebugUtils.Assert(false, "User profile is missing the RateMeCharacters experiment");
		}
		return loadingCategory;
	}
	
	public bool CanShow(){
		
		Profile profile = _app.GetProfile();
		
		int lastTimeSeen = profile.ProfileData.RateMeSeen;
		
		DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// The current Unix time in whole seconds, compared below with the profile's RateMeSeen
		// value.
		int now = ((int)(DateTime.UtcNow - Jan1st1970).TotalSeconds);
		
		int timeSpan = now - lastTimeSeen;
		
		int rateMeConfigTime = _app.GetGlobalConfig().rateMePopupDelay;
		
		bool neverShowRateMeAgain = profile.ProfileData.NoMoreRateMe;
		
		FTUEManager fTUEManager = _app.GetFTUEManager();
		bool ftueComplete = fTUEManager.IsFTUEComplete() && !fTUEManager.IsInFTUEExtra();

		// All four conditions must hold: the player has not opted out, strictly more than
		// rateMePopupDelay has passed since RateMeSeen (seen at 1000, now 5000, delay 3600 gives
		// 4000 > 3600), the popup has not been seen this session, and the FTUE is complete and not
		// in its extra part.
		return ((neverShowRateMeAgain == false) & (timeSpan > rateMeConfigTime) & (_seenThisSession == false)) & (ftueComplete == true);
	}
	
	public void Seen(){
		_seenThisSession = true;
		Profile profile = _app.GetProfile();
		profile.ProfileData.SetRateMeSeen();
	}
	
	public void openStore(){
				
		string link = _app.GetGlobalConfig().androidStoreReviewURL;
		
		UnityEngine.Application.OpenURL( link );
	}
	
	public void SetNoMoreRateMe(){
		
		Profile profile = _app.GetProfile();
		
		profile.ProfileData.SetNoMoreRateMe();
		
	}
	
	public void Setup(RalveRen app) {
		_app = app;
	}
	
	public void Teardown() {
		if (_app != null) {
			_app= null;
		}
	}
}
