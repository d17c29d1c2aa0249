using UnityEngine;

public class FindMaterialHub : MonoBehaviour
{
	public UIWidgetContainer material;
	public UILabel materialName;
	public UILabel materialDesc;

	/// <summary>
	/// Returns true and shows itself only when the find type is "Material"; otherwise it hides and
	/// returns false.
	/// </summary>
	public bool Setup(RalveRen app, FindFrameHubParam param)
	{
		if (param.findType == "Material")
		{
			MaterialPrototype proto = app.GetProtoDB().GetPrototype<MaterialPrototype>(param.findId);
			LocalizationManager locMgr = app.GetLocalizationManager();
			materialName.text = locMgr.T(proto.Name);
			materialDesc.text = locMgr.T(proto.Description);

			// Setup Item Icon
			// this sets up its own decorator layer from the material protoID that it is given.
			Helpers.CreateMaterialItemUIElement(app, material, proto, 0L, param.findRank, Helpers.ElementFragmentSize._200, false,null,
				ItemRewardIconHub.DecoratorDisplayMask.ALL);

			gameObject.SetActive(true);
			return true;
		}
		gameObject.SetActive(false);
		return false;
	}

	public void Teardown()
	{
	
	}
}
