using System;
using UnityEngine;
using UISystem;

/// <summary>
/// Base of every screen, popup and HUD piece that the UIManager puts on a layer. The layer calls
/// InvokeOnEnterWithLayer when the element is added and InvokeOnExit when it is dismissed; the
/// tendril that opened it hooks in with HookToUISystem, so Close goes back through that tendril.
/// Subclasses override OnEnter/OnExit/OnBack.
/// </summary>
public class UIElement : MonoBehaviour
{
	#region Fields

	/// <summary>When set, the 3D scene is hidden while this element is open.</summary>
	[SerializeField]
	protected bool isFullScreen = false;

	private string _panelId;
	private TendrilFlag _flags = TendrilFlag.None;
	private Tendril _tendril;
	private Action _onClose;
	private int _resurrectionCount;
	private int _layerIndex = -1;
	private int _layerDepth;
	private bool _closed;

	private GameObject _highlightObject;
	private int _highlightLayer = -1;

	#endregion

	#region Properties

	/// <summary>The UI key the element was opened with; the object's name when no tendril opened it.</summary>
	public string PanelId { get { return string.IsNullOrEmpty(_panelId) ? gameObject.name : _panelId; } }

	public TendrilFlag Flags { get { return _flags; } }

	/// <summary>How many times the elements manager built this element before (0 the first time).</summary>
	public int ResurrectionCount { get { return _resurrectionCount; } }

	/// <summary>True between OnEnter and OnExit.</summary>
	public bool IsEntered { get; private set; }

	public bool IsFullScreen { get { return isFullScreen; } }

	/// <summary>
	/// The highest panel depth under the element, or its layer's first depth when it has no
	/// panel; elements with a higher depth take input first.
	/// </summary>
	public int Depth
	{
		get
		{
			int depth = _layerDepth;
			UIPanel[] panels = GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; i++)
			{
				depth = Mathf.Max(depth, panels[i].depth);
			}
			return depth;
		}
	}

	/// <summary>The group of tendrils the element was opened in, or null when no tendril opened it.</summary>
	protected TendrilCollection TendrilCollection { get { return _tendril == null ? null : _tendril.TendrilCollection; } }

	/// <summary>The layer index the element was entered on (-1 before it was).</summary>
	public int LayerIndex { get { return _layerIndex; } }

	#endregion

	#region Lifecycle hooks for subclasses

	protected virtual void OnEnter(int direction, object param) { }

	/// <summary>By default the layer index is only kept and OnEnter runs.</summary>
	protected virtual void OnEnterWithLayer(int direction, object param, int layerIndex)
	{
		OnEnter(direction, param);
	}

	/// <summary>Runs after the element was entered and its panels were moved into their layer.</summary>
	public virtual void OnEntered() { }

	protected virtual void OnExit(int direction) { }

	/// <summary>terminating is true when the whole UI is being torn down.</summary>
	protected virtual void OnExit(int direction, bool terminating)
	{
		OnExit(direction);
	}

	/// <summary>The back key: closes the element unless a subclass does otherwise.</summary>
	public virtual void OnBack()
	{
		Close();
	}

	protected virtual void OnDestroy()
	{
		_RemoveHighlight();
	}

	#endregion

	#region Called by the UI system

	public void InvokeOnEnter(int direction, object param)
	{
		IsEntered = true;
		OnEnter(direction, param);
	}

	public void InvokeOnEnterWithLayer(int direction, object param, int layerIndex)
	{
		_layerIndex = layerIndex;
		IsEntered = true;
		OnEnterWithLayer(direction, param, layerIndex);
	}

	public void InvokeOnExit(int direction = 0, bool terminating = false)
	{
		IsEntered = false;
		OnExit(direction, terminating);
	}

	public void SetLayerDepth(int depth)
	{
		_layerDepth = depth;
	}

	public void SetupByElementsManager(int resurrectionCount)
	{
		_resurrectionCount = resurrectionCount;
	}

	/// <summary>
	/// Called by the tendril that opened the element; onClose is what Close runs (the tendril then
	/// removes the element from its layer).
	/// </summary>
	public void HookToUISystem(string panelId, TendrilFlag flags, Tendril tendril, Action onClose)
	{
		_panelId = panelId;
		_flags = flags;
		_tendril = tendril;
		_onClose = onClose;
		_closed = false;
	}

	/// <summary>
	/// Closes the element: through the tendril that opened it, or else by removing it from the
	/// layer it was appended to. A second call does nothing.
	/// </summary>
	public virtual void Close()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;

		if (_onClose != null)
		{
			Action onClose = _onClose;
			_onClose = null;
			onClose();
		}
		else if (_layerIndex >= 0 && RalveRen.Instance != null && RalveRen.Instance.GetUIManager() != null)
		{
			RalveRen.Instance.GetUIManager().RemoveFromLayer(_layerIndex, gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	#endregion

	#region Highlight

	/// <summary>Opens the highlight UI (ui) on the given layer, pointing at param.highlight.</summary>
	public void _SetHighlight(int layer, string ui, UIHighlightControllerParams param)
	{
		_RemoveHighlight();
		if (RalveRen.Instance == null || RalveRen.Instance.GetUIManager() == null)
		{
			return;
		}
		_highlightLayer = layer;
		_highlightObject = RalveRen.Instance.GetUIManager().AppendToLayer(layer, ui, param);
	}

	public void _RemoveHighlight()
	{
		if (_highlightObject != null && RalveRen.Instance != null && RalveRen.Instance.GetUIManager() != null)
		{
			RalveRen.Instance.GetUIManager().RemoveFromLayer(_highlightLayer, _highlightObject);
		}
		_highlightObject = null;
		_highlightLayer = -1;
	}

	#endregion

	#region Helpers

	/// <summary>The hub state when it is the current game state, otherwise null.</summary>
	public static WatchtowerState GetWatchtowerState()
	{
		if (RalveRen.Instance == null || RalveRen.Instance.GetGameStateManager() == null)
		{
			return null;
		}
		return RalveRen.Instance.GetGameStateManager().GetCurrentState() as WatchtowerState;
	}

	#endregion
}
