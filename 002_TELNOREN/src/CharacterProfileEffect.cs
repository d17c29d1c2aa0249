/*
 * Switches a character profile's ground base and VFX between the hero and legendary variants. It
 * checks again whenever a "BecomedALegend" event arrives. Setup registers the listener and applies
 * the first variant, and Teardown detaches the listener.
 */
using UnityEngine;

public class CharacterProfileEffect : MonoBehaviour, IEventListener
{
	public GameObject vfxHeroPrefabs;

	public GameObject vfxLegendaryPrefabs;

	public GameObject heroGroundBase;

	public GameObject legendaryGroundBase;

	private RalveRen _app;

	private string _characterProtoID;

	private HeroLibraryUIController _heroLibraryController;

	public void Setup(string characterProtoID)
	{
		_app = RalveRen.Instance;
		_heroLibraryController = _app.GetHeroLibraryUIController();
		_app.GetEventManager().AddListener(this, "BecomedALegend");
		_characterProtoID = characterProtoID;
		UpdatePrefabs();
	}

	private void UpdatePrefabs()
	{
		// An empty ID always picks the hero variant. Legend status is checked against the profile
		// currently being inspected in the hero library.
		if (_characterProtoID != string.Empty && _app.GetHeroRankUpController().IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
		{
			legendaryGroundBase.SetActive(true);
			vfxLegendaryPrefabs.SetActive(true);
			heroGroundBase.SetActive(false);
			vfxHeroPrefabs.SetActive(false);
		}
		else
		{
			heroGroundBase.SetActive(true);
			vfxHeroPrefabs.SetActive(true);
			legendaryGroundBase.SetActive(false);
			vfxLegendaryPrefabs.SetActive(false);
		}
	}

	public void Teardown()
	{
		// Before Setup, _app is unset and Teardown does nothing.
		if (_app != null)
		{
			_app.GetEventManager().DetachListener(this, "BecomedALegend");
		}
	}

	public bool HandleEvent(IEvent evt)
	{
		switch (evt.GetName())
		{
		case "BecomedALegend":
			UpdatePrefabs();
			break;
		}
		return false;
	}
}
