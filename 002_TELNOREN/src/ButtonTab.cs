/*
 * A store category tab that shows a clickable button while off and a static selected sprite while
 * on; clicking asks the StoreHub to switch to this tab's product type. Its label is localized from
 * the visibleName key at Start, and the badge appears only when given text.
 */
using UnityEngine;

public class ButtonTab : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    StoreProductType storeProductType;
    public StoreProductType ProductType
    {
        get
        {
            return storeProductType;
        }
    }

    [SerializeField]
    string visibleName;

    [SerializeField]
    StoreHub store;

    [Header("Unselected (Button)")]
    [SerializeField]
    UIButton button;

    [SerializeField]
    UILabel label;

    [Header("Selected (Static Sprite)")]
    [SerializeField]
    UISprite selectedBackground;

    [Header("Badge")]
    [SerializeField]
    UIWidget badgeTexture;

    [SerializeField]
    UILabel badgeLabel;

    bool _on;
    public bool On
    {
        get
        {
            return _on;
        }
        set
        {
            // Setting On refreshes the visuals immediately, so callers need no separate refresh.
            _on = value;
            SetObjectStates();
        }
    }

    void Start()
    {
        RalveRen app = RalveRen.Instance;
        label.text = app.GetLocalizationManager().T(visibleName);
        SetObjectStates();
    }

    public void HandleClick()
    {
        if (store != null)
        {
            store.SwitchCategory(storeProductType);
        }
    }

    public void SetBadge(string name)
    {
        // Null or empty text hides both the badge background and its label.
        if (string.IsNullOrEmpty(name))
        {
            badgeTexture.enabled = false;
            badgeLabel.enabled = false;
        }
        else
        {
            badgeTexture.enabled = true;
            badgeLabel.enabled = true;
            badgeLabel.text = name;
        }
    }

    /// <summary>
    /// Off shows and enables the button and hides the selected background; on does the reverse.
    /// </summary>
    protected virtual void SetObjectStates()
    {
        button.gameObject.SetActive(!On);
        button.isClickEnabled = !On;

        selectedBackground.gameObject.SetActive(On);
    }
}
