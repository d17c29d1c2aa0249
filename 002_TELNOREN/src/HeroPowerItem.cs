/*
 * Holds inspector-assigned icon, title, description and button widgets only.
 */
using UnityEngine;

public class  HeroPowerItem : MonoBehaviour 
{
	public UISprite		icon;
	public UILabel		title;
	public UILabel		description;
	public UIButton		button;
}
