/*
 * Draws a ring of dots that spins and pulses. SpinnerV3.Awake clones the dot template, spaces
 * every SpinnerDot child evenly on a circle of radius pixelSpread, and gives each dot its timing
 * and a staggered start offset. SpinnerV3.Update then rotates the whole ring. Each SpinnerDot
 * loops through growing in, holding and shrinking out, and moves to the next color each cycle.
 * Dots read the spinner's Colors in Start, so SpinnerV3.Awake must set their spinner field first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpinnerDot : MonoBehaviour
{
    /// <summary>
    /// These timing values and the spinner link are set by SpinnerV3.Awake.
    /// </summary>
    [HideInInspector]
    public float dotAnimTime;
    [HideInInspector]
    public float dotHoldTime;
    [HideInInspector]
    public float offset;

    [HideInInspector]
    public UITexture t;
    [HideInInspector]
    public SpinnerV3 spinner;

    private enum DotState
    {
        Wait,
        ScaleUp,
        Pause,
        ScaleDown,
        End,
    };
    private DotState _state;
    private float _t;

    /// <summary>
    /// Starting at 99 makes the first increment give 100 % Colors.Length. For example, 4 colors
    /// start at index 0 and 3 colors start at index 1.
    /// </summary>
    private int nextColorIndex = 99;

    void Start()
    {
        t = gameObject.GetComponent<UITexture>();
        IncrColorIndex();
        t.transform.localScale = Vector3.zero;
    }

    /// <summary>
    /// Colors must be non-empty, since the index is taken modulo its length. Alpha is reset to 0 so
    /// ScaleUp fades the dot in.
    /// </summary>
    public void IncrColorIndex()
    {
        nextColorIndex = (nextColorIndex + 1) % spinner.Colors.Length;
        t.color = spinner.Colors[nextColorIndex];
        t.alpha = 0;
    }

	// Update is called once per frame
    public void Update()
    {
        // Each phase subtracts its own length instead of zeroing _t, so leftover time carries into
        // the next phase. ScaleDown loops back to ScaleUp, not Wait, so the offset delay applies
        // only once.
        _t += Time.deltaTime;
        switch (_state)
        {
            case DotState.Wait:
                if (_t > offset)
                {
                    _t -= offset;
                    _state = DotState.ScaleUp;
                }
                break;
            case DotState.ScaleUp:
                // Lerp clamps its factor to 0..1, so scale and alpha never pass their targets.
                this.gameObject.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, _t/dotAnimTime);
                t.alpha = Mathf.Lerp(0, spinner.Colors[nextColorIndex].a, _t/dotAnimTime);
                if (_t > dotAnimTime)
                {
                    _t -= dotAnimTime;
                    _state = DotState.Pause;
                }
                break;
            case DotState.Pause:
                if (_t > dotHoldTime)
                {
                    _t -= dotHoldTime;
                    _state = DotState.ScaleDown;
                }
                break;
            case DotState.ScaleDown:
                this.gameObject.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, _t / dotAnimTime);
                t.alpha = Mathf.Lerp(spinner.Colors[nextColorIndex].a, 0, _t / dotAnimTime);
                if (_t > dotAnimTime)
                {
                    _t -= dotAnimTime;
                    _state = DotState.ScaleUp;
                    IncrColorIndex();
                }
                break;
        }

    }
}

public class SpinnerV3 : MonoBehaviour
{
    public UITexture dotTemplate;
    public int numDots=12;
    public float spinSpeed;
    public float dotAnimTime = 0.5f;
    public float totalAnimationTime = 2.0f;
    public float dotHoldTime = 1.0f;
    public int pixelSpread = 48;
   
    public Color[] Colors;

    SpinnerDot[] _dotScripts;

    public void CollectGameObjects(List<GameObject> list)
    {
        // Adds the first numDots-1 entries of _dotScripts.
        for (int i = 0; i < numDots - 1; ++i)
        {
            list.Add(_dotScripts[i].gameObject);
        }
    }

     void Awake()
     {
         // Makes numDots-1 clones. GetComponentsInChildren then finds these plus any SpinnerDot
         // already under this object, and the angular spacing uses that found count.
         for (int i = 0; i < numDots-1; ++i)
         {
             GameObject go = GameObject.Instantiate(dotTemplate.gameObject);
             go.transform.parent = gameObject.transform;
             go.transform.localScale = Vector3.zero;
         }
         gameObject.transform.localPosition = Vector3.zero;
         _dotScripts = GetComponentsInChildren<SpinnerDot>();
         // For example, 12 dots give 30 degrees between neighbours.
         float angularOffset = 360f / _dotScripts.Length;
         for (int i = 0; i < _dotScripts.Length; ++i)
         {
             var t = _dotScripts[i];
             t.spinner = this;
             t.dotAnimTime = dotAnimTime;
             t.dotHoldTime = dotHoldTime;
             // With the defaults, the offsets are 2/(12*3), about 0.056 s apart, so the last dot
             // (i = 11) waits about 0.61 s.
             t.offset = i * (totalAnimationTime / (numDots * 3));

             //Set appropriate angle
             t.transform.localPosition = Vector3.up * pixelSpread;
             // Each dot is placed pixelSpread above the centre, then rotated about the spinner's
             // position by its share of the circle.
             t.transform.RotateAround(gameObject.transform.position, Vector3.back, i * angularOffset);
         }


     }

     void Update()
     {
         // Turns the ring by spinSpeed degrees per second.
         gameObject.transform.RotateAround(gameObject.transform.position, Vector3.back, Time.deltaTime * spinSpeed);
     }

}
