using System;
using UnityEngine;

/// <summary>
/// The icon of one item in a reward, store, inventory or recipe list: the item's sprite, its count
/// and level, and corner decorations (size, faction, plus icon) that a DecoratorDisplayMask turns
/// on or off. A tap runs onClick unless the icon is disabled.
/// </summary>
public class ItemRewardIconHub : MonoBehaviour
{
	/// <summary>
	/// Which decorations an icon shows. Flags, so masks combine: e.g. ~Faction is every decoration
	/// but the faction, CommonCornerSet ^ PlusIcon the common corners without the plus icon.
	/// </summary>
	[Flags]
	public enum DecoratorDisplayMask
	{
		None = 0,
		Size = 1 << 0,
		Faction = 1 << 1,
		PlusIcon = 1 << 2,
		COUNT = 1 << 3,
		LEVEL = 1 << 4,
		AFFINITY_AND_LEVEL = Faction | LEVEL,
		COUNT_AND_LEVEL = COUNT | LEVEL,
		CommonCornerSet = Faction | PlusIcon | COUNT | LEVEL,
		ALL = Size | Faction | PlusIcon | COUNT | LEVEL
	}

	/// <summary>
	/// Alpha of a disabled icon.
	/// </summary>
	public static readonly float DisabledAlpha = 0.5f;

	/// <summary>
	/// Seconds of one fade out and back in while fading.
	/// </summary>
	public static readonly float FadePeriod = 1.5f;

	#region Serialized fields

	[SerializeField]
	private UISprite icon;
	[SerializeField]
	private SmartUITexture texture;
	[SerializeField]
	private UILabel countLabel;
	[SerializeField]
	private UILabel levelLabel;
	[SerializeField]
	private GameObject sizeDecorator;
	[SerializeField]
	private GameObject factionDecorator;
	[SerializeField]
	private GameObject plusIcon;
	[SerializeField]
	private GameObject selectedMarker;

	#endregion Serialized fields

	/// <summary>
	/// Runs on a tap while the icon is enabled.
	/// </summary>
	public Action onClick;

	private bool _enabled = true;
	private bool _fading;
	private float _fadeStart;

	#region Properties

	/// <summary>
	/// Proto id of the item shown.
	/// </summary>
	public string ProtoID { get; set; }

	/// <summary>
	/// Whether a shard shown here also shows how many shards the player owns.
	/// </summary>
	public bool ShowShardCount { get; set; }

	public bool IsEnabled { get { return _enabled; } }

	#endregion Properties

	public UILabel GetItemCountLabel()
	{
		return countLabel;
	}

	public UISprite GetIcon()
	{
		return icon;
	}

	/// <summary>
	/// The picture of an item drawn as a texture (gear) rather than a sprite.
	/// </summary>
	public SmartUITexture GetTexture()
	{
		return texture;
	}

	/// <summary>
	/// Hides the count, whatever the decorator mask says.
	/// </summary>
	public void HideItemCount()
	{
		if (countLabel != null)
		{
			countLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the decorations the mask names and hides the others.
	/// </summary>
	public void SetDecoratorMask(DecoratorDisplayMask mask)
	{
		SetShown(sizeDecorator, (mask & DecoratorDisplayMask.Size) != 0);
		SetShown(factionDecorator, (mask & DecoratorDisplayMask.Faction) != 0);
		SetShown(plusIcon, (mask & DecoratorDisplayMask.PlusIcon) != 0);
		if (countLabel != null)
		{
			SetShown(countLabel.gameObject, (mask & DecoratorDisplayMask.COUNT) != 0);
		}
		if (levelLabel != null)
		{
			SetShown(levelLabel.gameObject, (mask & DecoratorDisplayMask.LEVEL) != 0);
		}
	}

	/// <summary>
	/// A disabled icon is dimmed and ignores taps.
	/// </summary>
	public void SetEnableState(bool enabled)
	{
		_enabled = enabled;
		if (icon != null && !_fading)
		{
			icon.alpha = enabled ? 1f : DisabledAlpha;
		}
	}

	public void SelectItem(bool selected)
	{
		SetShown(selectedMarker, selected);
	}

	/// <summary>
	/// Starts or stops the icon fading out and in; when it stops the icon's alpha is restored.
	/// </summary>
	public void SetFadeInOut(bool fade)
	{
		_fading = fade;
		_fadeStart = Time.realtimeSinceStartup;
		if (!fade)
		{
			SetEnableState(_enabled);
		}
	}

	/// <summary>
	/// Plays a one-off UI effect on the icon; it is parented to the given object, or to the icon.
	/// </summary>
	public void TriggerFlashAnimation(string vfxName, GameObject parent = null)
	{
		RalveRen app = RalveRen.Instance;
		if (app == null || string.IsNullOrEmpty(vfxName))
		{
			return;
		}

		app.GetVFXManager().CreateEffect<VFXBase>(vfxName, delegate(VFXBase v, object param)
		{
			if (this == null)
			{
				v.EndEffect();
				return;
			}
			Helpers.MoveVFXToUI(v);
			v.SetAttactmentPoints(null, null);
			v.StartEffect(Vector3.zero, Vector3.zero);
			v.transform.parent = (parent != null ? parent : gameObject).transform;
			v.transform.position = transform.position;
		});
	}

	#region MonoBehaviour

	/// <summary>
	/// Tells the item's own parts on this object (XpItemHub, HeroShardHub) which item it shows, once
	/// the icon is set up and its parts are in place.
	/// </summary>
	void Start()
	{
		SendMessage("OnDataSet", this, SendMessageOptions.DontRequireReceiver);
	}

	void Update()
	{
		if (_fading && icon != null)
		{
			float phase = (Time.realtimeSinceStartup - _fadeStart) / FadePeriod;
			icon.alpha = 0.5f + 0.5f * Mathf.Cos(phase * 2f * Mathf.PI);
		}
	}

	/// <summary>
	/// NGUI sends OnClick on a tap.
	/// </summary>
	void OnClick()
	{
		if (_enabled && onClick != null)
		{
			onClick();
		}
	}

	#endregion MonoBehaviour

	private static void SetShown(GameObject go, bool shown)
	{
		if (go != null)
		{
			go.SetActive(shown);
		}
	}
}
