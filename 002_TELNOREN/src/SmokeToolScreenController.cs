/*
 * Debug menu of profiling and QA actions. Each profile or QA button creates a new strategy object,
 * passes it to ProfileWithStrategy, and then calls OnCloseClick. The strategy types named here
 * include BatteryTestSmokeStrategy, the content profile strategies, the QA hero, campaign, store
 * and live event tests, and the short and long hero challenge tests. OnEnter calls
 * RemoveOverdrawTool before handing control to the base UIElement. OnGCCollect first unloads
 * unused Unity assets and then forces a .NET garbage collection before closing the menu.
 */
using UnityEngine;

public class SmokeToolScreenController : UIElement
{
	private static readonly string UIKey = "smokeToolMenu";
	private bool _highLOD = true;

	public static void Show()
	{
	}

	protected override void OnEnter(int direction, object param)
	{
		RemoveOverdrawTool();
		base.OnEnter(direction, param);
	}
    
    public void OnCloseClick()
    {
      
    }

    public void ProfileWithStrategy(ISmokeStrategy strategy)
	{
     
	}

    public void OnToggleShaderLOD()
	{
	 
	}

	public void OnToggleCharacters()
	{
		
	}

	public void OnToggle3DWorld()
	{
		
	}

	public void OnDisableStaticGeoAnimators()
	{
	  
	}

    public void OnToggleFillrateTool()
	{
		
	}

	public void OnToggleOverdrawTool()
	{
	  
	}

    public void OnToggleOverdrawToolForUI()
	{
	  
	}

	private void RemoveOverdrawTool()
	{
	   
	}

	public void OnGCCollect()
	{
		// Unloading assets first lets objects that only those assets referenced be reclaimed by
		// the following GC.Collect.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		OnCloseClick();
	}

	public void OnNFCSendLastReport()
	{
	  
	}

	public void OnProfileBattery()
	{
		// Each of the following handlers has the same shape: a new strategy instance on every
		// click, then OnCloseClick.
		ProfileWithStrategy(new BatteryTestSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileMemory()
	{
		// The Memory button passes a FillrateMeasureTestSmokeStrategy.
		ProfileWithStrategy(new FillrateMeasureTestSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileSPCampaign()
	{
		ProfileWithStrategy(new GameSceneProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileAllEncounters()
	{
		ProfileWithStrategy(new EnvironmentEncounterProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileAllChoreos()
	{
		ProfileWithStrategy(new ChoreographyProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnQaTestChat()
	{
		ProfileWithStrategy(new ChatTestEvilStringsSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileJan2017Content()
	{
		ProfileWithStrategy(new Jan2017ContentProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileFeb2017Content()
	{
		ProfileWithStrategy(new Feb2017ContentProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileMar2017Content()
	{
		ProfileWithStrategy(new Mar2017ContentProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnProfileMay2017Content()
	{
		ProfileWithStrategy(new May2017ContentProfileSmokeStrategy());
		OnCloseClick();
	}

	public void OnQaProfileHeroProfiles()
	{
		ProfileWithStrategy(new QAFullHeroModelsTest());
		OnCloseClick();
	}
	
	public void OnQaProfileQAFullHeroRankUpTest()
	{
		ProfileWithStrategy(new QAFullHeroRankUpTest());
		OnCloseClick();
	}

	public void OnQaProfileQAFullAbilityLevelUpTest()
	{
		ProfileWithStrategy(new QAFullAbilityLevelUpTest());
		OnCloseClick();
	}
	
	public void OnQaProfileQAFullCampaignTest()
	{
		ProfileWithStrategy(new QAFullCampaignTest());
		OnCloseClick();
	}
	
	public void OnQaProfileQAVoidScaner1000Test()
	{
		ProfileWithStrategy(new QAVoidScaner1000Test());
		OnCloseClick();
	}

	public void OnQaProfileQAPvPRewardTest()
	{
		ProfileWithStrategy(new QAPvPRewardTest());
		OnCloseClick();
	}

	public void OnQaProfileQAVoidScanerProfiling()
	{
		ProfileWithStrategy(new QAVoidScanerProfiling());
		OnCloseClick();
	}

	public void OnQaProfileQAInitialHeroTest()
	{
		ProfileWithStrategy(new QAInitialHeroTest());
		OnCloseClick();
	}

	public void OnQaProfileQAStoreBuyAllTest()
	{
		ProfileWithStrategy(new QAStoreBuyAllTest());
		OnCloseClick();
	}

	public void OnQaProfileQALiveEventsFullTest()
	{
		ProfileWithStrategy(new QALiveEventsFullTest());
		OnCloseClick();
	}

	public void OnQaProfileQATestButton()
	{
		ProfileWithStrategy(new QATestButton());
		OnCloseClick();
	}

	public void OnQAProfileQALiveEventEssentialTest()
	{
		ProfileWithStrategy(new QALiveEventEssentialTest());
		OnCloseClick();
	}

	public void OnQAProfileQALiveEventFearsomeTest()
	{
		ProfileWithStrategy(new QALiveEventFearsomeTest());
		OnCloseClick();
	}

	public void OnQAProfileQALiveEventUnlivingTest()
	{
		ProfileWithStrategy(new QALiveEventUnlivingTest());
		OnCloseClick();
	}

    public void OnQAProfileQALiveEventEnergyTest()
    {
        ProfileWithStrategy(new QALiveEventEnergyTest());
        OnCloseClick();
    }

    public void OnQAProfileQALiveEventMysticalTest()
    {
        ProfileWithStrategy(new QALiveEventMysticalTest());
        OnCloseClick();
    }

    public void OnQAProfileQALiveEventPhysicalTest()
    {
        ProfileWithStrategy(new QALiveEventPhysicalTest());
        OnCloseClick();
    }

	public void OnQaProfileQAInitialShortHeroChallengeTest()
	{
		ProfileWithStrategy(new QAInitialShortHeroChallengeTest());
		OnCloseClick();
	}

	public void OnQaProfileQAInitialLongHeroChallengeTest()
	{
		ProfileWithStrategy(new QAInitialLongHeroChallengeTest());
		OnCloseClick();
	}
}
