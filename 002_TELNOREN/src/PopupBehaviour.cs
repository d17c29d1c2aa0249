/*
 * Base for popups. OnEnter unpacks a Param holding the popup data, guid and permanent flag, stores
 * the guid and passes the rest to the subclass Setup. OnExit calls Teardown, and back closes the
 * popup.
 */
using System.Diagnostics;
using UnityEngine;

[SelectionBase]
public abstract class PopupBehaviour : UIElement
{
    public class Param 
    { 
        public IPopupData popupData; 
        public string guid; 
        public bool permanent; 
    }

    public string Guid
    {
        get;
        private set;
    }

    protected override void OnEnter(int direction, object param)
    {
        Param p = param as Param;
		this.Guid = p.guid;
        Setup(p.popupData, p.permanent);
    }

	protected override void OnExit(int direction)
    {
        Teardown();
    }

    protected virtual void Setup(IPopupData _data, bool _permanent) { }
    protected virtual void Teardown() { }

    public override void OnBack()
    {
        Close();
    }

    /// <summary>
    /// Calls are compiled away outside the editor. For example, label "Basic" on "Hub(Clone)" with
    /// guid "g1" becomes "Basic [Hub:g1]".
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    protected void SetNiceNameForGameObject(string label)
    {
        gameObject.name = label + " [" + gameObject.name.Replace("(Clone)", string.Empty) + ":" + Guid + "]";
    }
}
