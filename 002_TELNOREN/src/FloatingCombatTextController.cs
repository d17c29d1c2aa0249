/*
 * Drives one floating combat text. Setup sets the label text, gradient colours, offset and scale,
 * and clears any earlier icon. It then adds an animation component chosen by name from the
 * behavior and hands it the container to move. Update hides the label and icon while
 * tempTrackObject is behind the main camera. Both OnAnimationEnd and a failed animation lookup
 * report back through the stored callback.
 */
using System;
using System.Globalization;
using UnityEngine;

public class FloatingCombatTextController : MonoBehaviour
{
	// Inspector Params
	public UITexture icon;
	public UILabel label;
	public GameObject container;

	public int floaterID;

	public delegate void OnAnimationFinishedCB(FloatingCombatTextController controller);

	public GameObject tempTrackObject;

	private IFloater.Animation _anim;
	private OnAnimationFinishedCB _cb;
	private AssetHandle<Texture2D> _iconHandle;

	private void Start()
	{
	}

	public void Setup(OnAnimationFinishedCB cb, string text, Color mainColor, Color subColor, float duration, CombatTextPlayer.CombatTextBehavior behavior, float speed = 1.0f, string spriteName = null, float offset = 0.0f, float scale = 1.0f)
	{
		_cb = cb;

		container.transform.localPosition = Vector3.zero;

		int parsedNumber = 0;
		string output = RalveRen.Instance.GetLocalizationManager().T(text);
		// A translation that starts with "[" is treated as a missing key, so the raw text is used
		// instead.
		if (output.StartsWith("["))
		{
			output = text;
		}
		// Integer strings, thousands separators included (for example "1,250"), are shown as given
		// rather than localized.
		label.text = int.TryParse(text, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber) ? text : output;
		label.gradientTop = new Color(mainColor.r, mainColor.g, mainColor.b, 1f);
		label.gradientBottom = new Color(subColor.r, subColor.g, subColor.b, 1f);
		label.transform.localPosition = new Vector3(0.0f, offset, 0.0f);
		label.transform.localScale = new Vector3(scale, scale, scale);

	
		icon.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		if (_iconHandle != null)
		{
			_iconHandle.Release();
			_iconHandle = null;
		}
		icon.mainTexture = null;
		icon.gameObject.SetActive(false);
		
		string contollerName = behavior.ToString() + "Animation";
		// The component type name is the behavior's name with "Animation" appended.
		Type controllerType = Type.GetType(contollerName);
		_anim = gameObject.AddComponent(controllerType) as IFloater.Animation;
		if (_anim != null)
		{
			_anim.Setup(this, container.gameObject, speed);
		}
		else
		{
			Debug.LogError("Unable to add component of type: " + contollerName);
			// When no IFloater.Animation could be added, the callback fires at once, since
			// OnAnimationEnd will never be called.
			cb(this);
		}
	}
	
	void Update()
	{
		var active = true;

        if (tempTrackObject != null && gameObject.activeInHierarchy)
        {
            // A negative dot product with the camera's forward means the tracked object is behind
            // the camera. For example, an object 5 units behind gives -5, which hides the text.
            float height = Vector3.Dot(tempTrackObject.transform.position - UnityEngine.Camera.main.transform.position, UnityEngine.Camera.main.transform.forward);
            
            if( height < 0 )
				active = false;
        }
		
		// Changes are applied only when visibility flips. The icon comes back only if it has a
		// texture.
		if (active != label.enabled)
		{
			icon.gameObject.SetActive(icon.mainTexture != null && active);
			label.gameObject.SetActive(active);
			label.enabled = active;
		}
	}

	public void OnAnimationEnd()
	{
		_cb(this);
	}
}
