/*
 * Optional focus targets and a map-selection callback; all start null.
 */
using System;

public class CampaignUIControllerParams
{
	public string mapToFocusOn = null;
	public Action< MapPrototype > onMapSelected = null;
	public string campaignToFocusOn = null;
}
