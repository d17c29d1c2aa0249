/*
 * Draws and animates a beam between two map nodes. Setup builds a line mesh between the nodes'
 * local positions, colors it by each node's type and places the head marker at the end node; the
 * beam stays hidden until ConnectMapNodes or ConnectLockedMapNodes changes its state.
 * ConnectMapNodes either snaps the link to fully connected or starts the connect effect, whose
 * load callback switches to Connecting so that Update moves the head from start to end and then
 * plays the tail effect and the finish callback. In every state except Hidden, Update draws the
 * mesh each frame with a property block that carries the drawn fraction, and Teardown ends all
 * tracked effects and destroys the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNodeLink : MonoBehaviour
{
    public float connectSpeed = 1;
    public float connectDuration = 1;
    public float beamWidth = 1;
    public Color pveLinkColor;
    public Color pvpLinkColor;
    public Color eventLinkColor;
    public Transform linkHead;
    public Transform linkTail;
    public Material linkMaterial;
    public Material lockedMaterial;
    public string connectVFXAssetName;
    public string linkHeadVFXAssetName;
    public string linkTailVFXAssetName;
    public string linkHeadPvPVFXAssetName;
    public string linkTailPvPVFXAssetName;
    public string linkHeadEventVFXAssetName;
    public string linkTailEventVFXAssetName;

    private MapNodeItem _linkStart;
    private MapNodeItem _linkEnd;
    private Mesh _linkMesh;
    private MaterialPropertyBlock _propertyBlock;
    /// <summary>
    /// Distance in units that the beam has grown from the start node, kept between 0 and
    /// _totalLength; divided by _totalLength it gives the _Length shader value.
    /// </summary>
    private float _position;
    private float _totalLength;
    private Vector3 _direction;
    private MapNodeLinkState _state;

    /// <summary>
    /// Shader property IDs are looked up once in Setup so Update can set the values without string
    /// lookups.
    /// </summary>
    private int _Length;
    private int _MainTex_ST;
    private System.Action _finishedCallback;
    private VFXManager _vfxManager;
    /// <summary>
    /// Effects created by this link; Teardown sets this to null, after which the load callbacks
    /// neither start nor track effects that arrive late.
    /// </summary>
    private List<VFXBase> _trackedVFX;
    private Vector4 _beamTiling;

    public MapNodeItem LinkStart
    {
        get { return _linkStart; }
    }

    public MapNodeItem LinkEnd
    {
        get { return _linkEnd; }
    }

    public MapNodeLinkState LinkState
    {
        get { return _state; }
    }

    public void Setup(MapNodeItem start, MapNodeItem end)
    {
        _linkMesh = new Mesh();
        _linkStart = start;
        _linkEnd = end;
        _trackedVFX = new List<VFXBase>();

        Vector3 startPosition = start.transform.localPosition;
        Vector3 endPosition = end.transform.localPosition;

        _position = 0.0f;
        _direction = endPosition - startPosition;
        _totalLength = _direction.magnitude;
        // The direction is divided by the length, so it is a unit vector pointing from start
        // to end. For nodes 10 units apart along +x, _direction is (1,0,0).
        _direction = _direction / _totalLength;

        // The vertices use the nodes' local positions, and Update places the mesh in the world
        // with this object's localToWorldMatrix.
        GenerateMesh.Line(ref _linkMesh, startPosition, endPosition, beamWidth, planeCount: 1, planeDirection: Vector3.up);

        Color32 startColor = GetColorForNode(_linkStart);
        Color32 endColor = GetColorForNode(_linkEnd);

        // startColor comes from the start node's type and endColor from the end node's type.
        GenerateMesh.SetPlaneColor(_linkMesh, 1, 1, startColor, endColor, startColor, endColor);

        _propertyBlock = new MaterialPropertyBlock();
        _state = MapNodeLinkState.Hidden;

        _Length = Shader.PropertyToID("_Length");
        _MainTex_ST = Shader.PropertyToID("_MainTex_ST");
        // Texture tiling along the beam is one repeat per 10 units, so a 25-unit link tiles 2.5
        // times.
        _beamTiling = new Vector4(_totalLength / 10f, 1f, 0f, 0f);

        // Because _direction points toward the end, this puts the head at start + direction
        // * length, which is the end node.
        linkHead.position = _linkStart.transform.position + (_direction * _totalLength);
        linkHead.forward = _direction;
        linkTail.forward = _direction;

        _propertyBlock.SetVector(_MainTex_ST, _beamTiling);
    }

    public void Teardown()
    {
        if (_linkMesh != null)
        {
            GameObject.Destroy(_linkMesh);
            _linkMesh = null;
        }

        // Every created effect is ended before the list is dropped.
        if (_trackedVFX != null)
        {
            _trackedVFX.ForEach(x => 
                {
                    x.EndEffect();
                });
            _trackedVFX.Clear();
            _trackedVFX = null;
        }

        _vfxManager = null;
        _propertyBlock = null;
        _linkStart = null;
        _linkEnd = null;
    }

    /// <summary>
    /// PvP and LiveEvent nodes get their own color, and every other type falls back to
    /// pveLinkColor.
    /// </summary>
    private Color GetColorForNode(MapNodeItem node)
    {
        switch (node.Node.Type)
        {
            case MapNodeType.PvP:
                return pvpLinkColor;
            case MapNodeType.LiveEvent:
                return eventLinkColor;
        }

        return pveLinkColor;
    }

    /// <summary>
    /// Uses the same type-to-asset mapping as GetColorForNode; PlayTailVFX picks the tail effect
    /// from the end node's type and PlayHeadVFX picks the head effect from the start node's type.
    /// </summary>
    private string GetTailVFXForNode(MapNodeItem node)
    {
        switch (node.Node.Type)
        {
            case MapNodeType.PvP:
                return linkTailPvPVFXAssetName;
            case MapNodeType.LiveEvent:
                return linkTailEventVFXAssetName;
        }

        return linkTailVFXAssetName;
    }

    private string GetHeadVFXForNode(MapNodeItem node)
    {
        switch (node.Node.Type)
        {
            case MapNodeType.PvP:
                return linkHeadPvPVFXAssetName;
            case MapNodeType.LiveEvent:
                return linkHeadEventVFXAssetName;
        }

        return linkHeadVFXAssetName;
    }

    private void PlayHeadVFX(VFXManager vfxManager)
    {
        //link head VFX
        string headVFXName = GetHeadVFXForNode(_linkStart);
        vfxManager.CreateEffect<VFXBase>(headVFXName, OnHeadVFXLoaded);
    }

    private void OnHeadVFXLoaded(VFXBase v, object param)
    {
        if (_trackedVFX != null)
        {
            // The effect is attached to linkTail and started at its position, but only while the
            // link is still set up.
            v.SetAttactmentPoints(linkTail, null);
            v.StartEffect(linkTail.position, Vector3.zero);
            _trackedVFX.Add(v);
        }
    }

    private void PlayTailVFX(VFXManager vfxManager)
    {
        //link tail VFX
        string tailVFXName = GetTailVFXForNode(_linkEnd);
        vfxManager.CreateEffect<VFXBase>(tailVFXName, OnTailVFXLoaded);
    }

    private void OnTailVFXLoaded(VFXBase v, object param)
    {
        if (_trackedVFX != null)
        {
            v.SetAttactmentPoints(linkHead, null);
            v.StartEffect(linkHead.position, Vector3.zero);
            _trackedVFX.Add(v);
        }
    }

    private void PlayConnectVFX(VFXManager vfxManager)
    {
        //link head connect VFX
        vfxManager.CreateEffect<VFXBase>(connectVFXAssetName, OnConnectVFXLoaded);
    }

    private void OnConnectVFXLoaded(VFXBase v, object param)
    {
        if (_trackedVFX != null)
        {
            // Connecting begins only once the connect effect has loaded, so the head does not move
            // before then.
            _state = MapNodeLinkState.Connecting;
            v.SetAttactmentPoints(linkHead, null);
            v.StartEffect(linkHead.position, Vector3.zero);
            _trackedVFX.Add(v);
        }
    }

    /// <summary>
    /// Skips the animation: the beam is drawn at full length with lockedMaterial, no effects are
    /// played and no callback runs.
    /// </summary>
    public void ConnectLockedMapNodes()
    {
        _position = _totalLength;
        _state = MapNodeLinkState.Locked;
    }

    /// <summary>
    /// The head effect plays in both branches. With force, or if the link is already Connected, the
    /// beam jumps to full length and finishCallback runs before this returns; otherwise the beam
    /// restarts at 0 and the callback is kept for Update to call when the head reaches the end
    /// node.
    /// </summary>
    public void ConnectMapNodes(VFXManager vfxManager, Action finishCallback = null, bool force = false)
    {
        // Kept so Update can start the tail effect when the animation completes.
        _vfxManager = vfxManager;
        PlayHeadVFX(vfxManager);

        if (force || _state == MapNodeLinkState.Connected)
        {
            _position = _totalLength;
            _state = MapNodeLinkState.Connected;

            PlayTailVFX(vfxManager);

            if (finishCallback != null)
                finishCallback();
        }
        else
        {
            _finishedCallback = finishCallback;
            _position = 0;
            PlayConnectVFX(vfxManager);
        }
    }

    protected void Update()
    {
        if (_state == MapNodeLinkState.Connecting)
        {
            // The rate is _totalLength/connectDuration scaled by connectSpeed: a 10-unit link with
            // duration 1 and speed 1 grows 10 units per second and connects after about 1 second,
            // and speed 2 halves that time.
            _position += (connectSpeed * (_totalLength/connectDuration) * Time.deltaTime);
            if (_position > _totalLength)
            {
                _position = _totalLength;
                _state = MapNodeLinkState.Connected;
                PlayTailVFX(_vfxManager);

                if (_finishedCallback != null)
                    _finishedCallback();
                
                // Cleared so the callback runs only once per connect.
                _finishedCallback = null;
            }
            else
            {
                _position = Mathf.Clamp(_position, 0.0f, _totalLength);
                linkHead.position = _linkStart.transform.position + (_direction * _position);
                linkHead.forward = _direction;
            }
        }

        if (_linkMesh != null && _state != MapNodeLinkState.Hidden)
        {
            // Fraction of the beam to draw; 5 of 10 units gives 0.5 for the shader's _Length.
            float nLength = _position / _totalLength;
            _propertyBlock.SetFloat(_Length, nLength);

            Material mat = _state == MapNodeLinkState.Locked ? lockedMaterial : linkMaterial;
            // Graphics.DrawMesh draws for the current frame only, so it has to be called every
            // Update for the beam to stay visible.
            Graphics.DrawMesh(_linkMesh, transform.localToWorldMatrix, mat, gameObject.layer, null, 0, _propertyBlock);
        }
    }

    private void OnDestroy()
    {
        Teardown();
    }
}
