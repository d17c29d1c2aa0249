/*
 * Shows a hero's rank stars, background and level on a profile inspect panel. Setup must run
 * first, because it caches the controllers, the proto ID and the hero grid's scale. It then picks
 * the plain or legendary star layout. The legendary layout first draws the plain one, then shrinks
 * and moves the hero grid and lights legendary stars for ranks above the heroic limit. Ranks are
 * read for the profile the hero library controller is currently inspecting.
 */
using UnityEngine;


public class HeroProfileInspectHub : UIElement 

{
	public UIGrid heroStarsGrid;
	public UIGrid legendaryStarsGrid;
	public RankUpStarHUB[] stars;
	public RankUpStarHUB[] legendaryStars;

	public Transform reducedStarsPlaceHolder;

	public UILabel Level;
	public UISprite backGround;
	public string[] spriteName;

	public UISprite fancyThingOnFrame;

	private string _characterProtoID;
	private static string starSpriteName = "stars_full_heroprofile_001";
	private RalveRen _app;

	private HeroRankUpController _rankupController;
  private HeroLibraryUIController _heroLibraryController;

	/// <summary>
	/// These are indexes into spriteName, so that array needs at least two entries: 1 for legends,
	/// 0 otherwise.
	/// </summary>
	private int _indexLegendBackGroundSprite = 1;
	private int _indexHeroBackGroundSprite = 0;
  private Vector3 _initialScale;

	public void Setup(RalveRen app, CharacterInstance character) 
	{
		_app = app;
		_rankupController = _app.GetHeroRankUpController ();
    _heroLibraryController = _app.GetHeroLibraryUIController();
		_characterProtoID = character.ProtoID;
    _initialScale = heroStarsGrid.gameObject.transform.localScale;

		// Legend status here comes from the given instance, while the star and background code
		// reads the rank again by proto ID from the inspected profile.
		if (_rankupController.IsALegend(character)) 
		{
			UpdateLegendaryBackGround();
			DisplayLegendaryStars();
		}
		else 
		{
			DisplayHeroStars();
		}

		Level.text = _app.GetLocalizationManager().T("tf_herolevel_levelbar", "value", character.Level.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
	}

  public void UpdateLegendaryBackGround()
  {
    bool isLegend = _app.GetHeroRankUpController().IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

    int index = isLegend ? _indexLegendBackGroundSprite : _indexHeroBackGroundSprite;
    backGround.spriteName = spriteName[index];

    if (isLegend) 
		{
			// Only legends get a fixed size; in the other branch the sprite keeps its previous
			// dimensions.
			backGround.SetDimensions(355,230);
		}

		bool is_active = isLegend ? true : false;
		fancyThingOnFrame.gameObject.SetActive(is_active);
  }

	private void DisplayHeroStars()
	{
		heroStarsGrid.gameObject.SetActive(true);
		legendaryStarsGrid.gameObject.SetActive (false);

    int currentRank = _rankupController.GetCurrentRank(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

		// Stars below the rank are lit: rank 3 with five stars shows the on sprite at indexes 0 to
		// 2 and the off sprite at 3 and 4.
		for (int i = 0; i < stars.Length; i++) 
		{
			if (i < currentRank) 
			{
				stars[i].startOn.gameObject.SetActive(true);
				stars[i].startOn.spriteName = starSpriteName;
				stars[i].startOff.gameObject.SetActive(false);
			}
			else 
			{
				stars[i].startOn.gameObject.SetActive(false);
				stars[i].startOff.gameObject.SetActive(true);
			}
		}
	}

	private void DisplayLegendaryStars()
	{
		DisplayHeroStars ();

		legendaryStarsGrid.gameObject.SetActive(true);
		// The hero stars stay fully drawn but move to the placeholder and shrink, so an initial
		// scale of (1,1,1) becomes (0.5,0.5,1).
		heroStarsGrid.gameObject.transform.position = reducedStarsPlaceHolder.transform.position;
		heroStarsGrid.gameObject.transform.localScale = _initialScale + new Vector3(-0.5f, -0.5f, 0);

		int heroRankLimit = _rankupController.GetRankHeroLimit();
    int currentRank = _rankupController.GetCurrentRank(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
		
		for (int i = 0; i < legendaryStars.Length; i++) 
		{
			// Only ranks past the heroic limit count: rank 7 with a limit of 5 lights two
			// legendary stars, and at or below the limit none are lit.
			if (i < (currentRank - heroRankLimit)) {
				legendaryStars [i].startOn.gameObject.SetActive (true);
				legendaryStars [i].startOff.gameObject.SetActive (false);
			} else {
				legendaryStars [i].startOn.gameObject.SetActive (false);
				legendaryStars [i].startOff.gameObject.SetActive (true);
			}
		}
	}

  public void Teardown()
  {

  }
}
