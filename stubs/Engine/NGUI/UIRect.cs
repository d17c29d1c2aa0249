// Stand-in for the NGUI plug-in: UIRect, the base of widgets and panels (alpha, anchors, corners, life cycle hooks).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>One side's anchor: the target it follows, the relative point on it and the pixel offset.</summary>
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			Set(relative, absolute);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	bool mStarted;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	/// <summary>Corners relative to this object: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] localCorners { get; }

	/// <summary>The local corners placed in the world by this object's transform.</summary>
	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < c.Length; ++i) c[i] = transform.TransformPoint(c[i]);
			return c;
		}
	}

	public void UpdateAnchors() { }

	public void ResetAndUpdateAnchors() { UpdateAnchors(); }

	protected virtual void Awake() { }

	protected virtual void OnEnable() { OnInit(); }

	protected virtual void OnInit() { }

	protected virtual void Start()
	{
		mStarted = true;
		OnStart();
	}

	protected virtual void OnStart() { }

	/// <summary>Runs each frame (the frame loop calls it); widgets do their per-frame work in OnUpdate.</summary>
	public void Update()
	{
		if (!mStarted) return;
		OnUpdate();
	}

	protected virtual void OnUpdate() { }
}
