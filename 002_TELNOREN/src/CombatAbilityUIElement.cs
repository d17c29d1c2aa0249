/*
 * Drives one ability button in the combat HUD. Setup loads the icon texture asynchronously, shows
 * the remaining cooldown as a number, desaturates the icon when it is on cooldown or disabled, and
 * starts AnimateCD. AnimateCD waits longer for higher indices, so a row of buttons animates one
 * after another, then drains the cooldown fill. SetSelected swaps the frame sprite, toggles the
 * indicator and raises the depth of every child widget while the button is selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatAbilityUIElement : MonoBehaviour
{

    public float CDAnimateTime = 0.75f;
    public float AbilityReadyPulseTime = 0.1f;
    public float AbilityReadyPulseMax = 1.065f;
    public float OrderingDelayTime = 0.15f;
    public float NoCooldownAbilityVisualCDStartingProgress = 0.2f;
    public UISprite abilityFrame;
    public UITexture abilityIcon;
    public UILabel cooldownCounter;
    public UIProgressBar cooldownFill;
    public UISprite typeSprite;
    public UISprite targetSprite;
    public UISprite availableIndicator;
	public string inactiveSpriteName;
    public string activeSpriteName;
    readonly int SelectedZOrderOffset = 100;

    AssetHandle<Texture2D> _powerIconHandle;

    bool _wasSelected = false;

    void OnDestroy()
    {
        // Releases the texture handle kept by the async load callback, if the load has finished.
        if(_powerIconHandle != null)
        {
            _powerIconHandle.Release();
            _powerIconHandle = null;
        }
    }

    public void Setup(string IconSpriteName, int cooldown, int maxCooldown, int index, bool enabled)
    {
        if(abilityIcon != null && !string.IsNullOrEmpty(IconSpriteName))
        {
            abilityIcon.enabled = true;
            RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(IconSpriteName, (AssetHandle<Texture2D> handle, object p) => {
                _powerIconHandle = handle;
                abilityIcon.mainTexture = _powerIconHandle.asset;
            } );
        }
        else
        {
            abilityIcon.enabled = false;
        }

        availableIndicator.gameObject.SetActive(false);

        if(cooldown > 0)
        {
            cooldownCounter.text = cooldown.ToString();
            DisableButtonSound();
            typeSprite.gameObject.SetActive(false);
            targetSprite.gameObject.SetActive(false);
        }
        else
        {
            cooldownCounter.text = string.Empty;
            typeSprite.gameObject.SetActive(false);
            targetSprite.gameObject.SetActive(false);
        }

        abilityIcon.Desaturated = cooldown > 0 || !enabled;


        // The fill goes from (cooldown+1)/(max+1) down to cooldown/(max+1); with cooldown 2 and
        // max 3 it animates from 0.75 to 0.5.
        StartCoroutine(AnimateCD(index, maxCooldown, 
                (float)(cooldown+1)/(float)(maxCooldown + 1), 
                (float)cooldown/(float)(maxCooldown+1)));
    }

    /// <summary>
    /// Switches the button's click sound to FalseTap, first adding a UIButtonSound to the child
    /// UIButton if no sound component exists.
    /// </summary>
    void DisableButtonSound()
    {
        UIButtonSound buttonSound = gameObject.GetComponentInChildren<UIButtonSound>();

        if(buttonSound == null) 
        {
            UIButton button = gameObject.GetComponentInChildren<UIButton>();
            if(button != null)
            {
                buttonSound = button.gameObject.AddComponent<UIButtonSound>();
            }
        }

        if(buttonSound != null)
        {
            buttonSound.ClickSound = UIButtonSound.Sound.FalseTap;
        }
    }

    IEnumerator AnimateCD(int index, int maxCooldown, float from, float to)
    {
        float startTime = Time.time;
        // A zero cooldown gives a target of 0; the start is also set to 0, so the bar stays empty
        // rather than draining from 1/(max+1).
        if(to < Mathf.Epsilon) 
        {
            from = 0;
        }

        cooldownFill.value = from;

        yield return null;

        // Staggers buttons by their index; for example, index 2 with OrderingDelayTime 0.15 waits
        // 0.3 s.
        while(Time.time - startTime < index * OrderingDelayTime)
            yield return null;
    
		startTime = Time.time;
		while (Time.time - startTime < CDAnimateTime)
        {
            // Cubic ease-out of the drop from `from` to `to` over CDAnimateTime; the line after
            // the loop snaps to the exact target value.
            cooldownFill.value = from - (float)Cubic.EaseOut(Time.time - startTime, 0, from - to, CDAnimateTime);
            yield return null;
        }
        cooldownFill.value = to;
    }

    public bool IsCurrentlySelected(){
        return availableIndicator.gameObject.activeSelf;
    }

    public void SetSelected(bool isSelected)
    {
        // Undoes any earlier depth raise first, so repeated selections do not keep adding 100 to
        // the depths.
        if (_wasSelected) {
            AdjustZOrder (false);
            _wasSelected = false;
        }
        
        UIButton btn = GetComponent<UIButton>();
        if(isSelected){
            btn.SetSpriteName("abilityframe_combat_select");
            availableIndicator.gameObject.SetActive(true);
            AdjustZOrder (true);
            _wasSelected = true;
        }
        else{
            btn.SetSpriteName("abilityframe_combat");
            availableIndicator.gameObject.SetActive(false);
        }
    }

    void AdjustZOrder(bool bringForward) {
        UIWidget[] widgets = this.gameObject.GetComponentsInChildren<UIWidget> ();
        foreach (UIWidget widget in widgets) {
            widget.depth += bringForward ? SelectedZOrderOffset : -SelectedZOrderOffset;
        }
    }
}
