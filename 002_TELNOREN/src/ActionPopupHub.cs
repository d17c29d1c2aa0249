/*
 * Runs a caller-supplied action once this popup starts. The action is either a plain callback or a
 * coroutine that can close the popup when it ends. Setup picks the variant by the exact runtime
 * type of the popup data and sets the input-blocking collider from blockInput. It then stores a
 * deferred delegate that Start takes and clears, so the action runs only after setup has finished.
 */
using System.Collections;
using System;
using UnityEngine;

[SelectionBase]
public class ActionPopupHub : PopupBehaviour
{
	public static readonly string UIKey = "popup.ui.action";
	
    [SerializeField] private Collider shimmCollider;
    private Action execute;

    protected override void Setup(IPopupData data, bool permanent)
    {
        base.Setup(data, permanent);

        // The comparison is on the exact type, so a class derived from either data type falls into
        // the error branch.
        if (data.GetType() == typeof(CallbackActionPopupData))
        {
            Setup(data as CallbackActionPopupData);
        }
        else if (data.GetType() == typeof(CoroutineActionPopupData))
        {
            Setup(data as CoroutineActionPopupData);
        }
        else
        {
            Debug.LogError("Invalid data type " + (data == null ? "<null>" : data.GetType().ToString()) + " passed to " + this.GetType().Name);
        }
    }

    private void Setup(CallbackActionPopupData data)
    {
        shimmCollider.enabled = data.blockInput;
        execute = delegate {
            data.actionCallback(this);
        };
    }

    private void Setup(CoroutineActionPopupData data)
    {
        shimmCollider.enabled = data.blockInput;
        execute = delegate {
            StartCoroutine(RunAction(data));
        };
    }

    private IEnumerator RunAction(CoroutineActionPopupData data)
    {
        yield return data.actionCoroutine(this);

        if (data.autoCloseAtEnd)
        {
            Close();
        }
    }
    
    /// <summary>
    /// execute is read and cleared before the call, so the stored action fires at most once per
    /// setup.
    /// </summary>
    private void Start()
    {
        Action exec = execute;
        execute = null;
        
        if (exec != null)
            exec();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops a running action coroutine so it cannot touch or close this destroyed popup.
        StopAllCoroutines();
    }
}
