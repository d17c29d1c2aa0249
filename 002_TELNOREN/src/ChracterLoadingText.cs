/*
 * After the object has existed for more than three seconds under an active parent, it creates a
 * loading label from a prefab and binds it as a floater over this object. OnDestroy unbinds the
 * floater and destroys the label.
 */
using UnityEngine;

public class ChracterLoadingText : MonoBehaviour
{
	public GameObject UILoadingPrefab;

	private GameObject _text;

	private UILabel _label;

	/// <summary>
	/// Time since the first Update, checked against the three-second delay.
	/// </summary>
	private float _timeAlive;

	/// <summary>
	/// -1 means no floater is bound, so OnDestroy skips unbinding.
	/// </summary>
	private int _floaterID = -1;

	private void Start()
	{
	}

	private void Update()
	{
		this._timeAlive += Time.deltaTime;
		// Requiring no existing label stops a second label from being created while one is alive.
		if (this._timeAlive > 3f && this._text == null && base.transform.parent != null && base.transform.parent.gameObject != null && base.transform.parent.gameObject.activeSelf)
		{
			FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
			if (this.UILoadingPrefab != null && floatersUIController != null)
			{
				this._text = (UnityEngine.Object.Instantiate(this.UILoadingPrefab) as GameObject);
				if (this._text != null)
				{
					this._label = this._text.GetComponentInChildren<UILabel>();
					if (this._label != null)
					{
						// The returned ID is kept so OnDestroy can unbind the floater.
						floatersUIController.BindFloaterToObject(base.gameObject.transform, this._text, 3, out this._floaterID, false);
					}
					else
					{
						// A prefab instance without a UILabel is hidden and destroyed instead of
						// being bound.
						this._text.SetActive(false);
						UnityEngine.Object.Destroy(this._text);
					}
				}
			}
		}
	}

	private void OnDestroy()
	{
		// The floater is unbound before its label object is destroyed.
		if (this._floaterID != -1)
		{
			FloatersUIController floatersUIController = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
			if (floatersUIController != null)
			{
				floatersUIController.UnbindFloater(this._floaterID);
				this._floaterID = -1;
			}
		}
		if (this._label != null)
		{
			this._label.enabled = false;
		}
		if (this._text != null)
		{
			this._text.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(this._text);
			this._text = null;
		}
	}
}
