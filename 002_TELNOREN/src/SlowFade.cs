/*
 * Fades a renderer's material alpha from From.a to To.a over Duration seconds once Delay has
 * passed, keeping its colour channels unchanged.
 */
using UnityEngine;

public class SlowFade : MonoBehaviour {
		
	public Renderer Target;
	public Color From = Color.white;
	public Color To = Color.white;
	public float Delay;
	public float Duration = 1.0f;
	
	private float _time;
	
	void Start()
	{
		if (Target != null)
		{
			var startColour = Target.material.color;
			startColour.a = From.a;
			Target.material.color = startColour;
		}
	}
	
	void Update()
	{
		_time += Time.deltaTime;
		
		if (Target != null && _time > Delay)
		{
			var fadeColor = Target.material.color;
			// Lerp clamps t to 0..1, so alpha holds at To.a afterwards; with Delay 2 and Duration
			// 1, alpha is halfway at 2.5 seconds.
			fadeColor.a = Mathf.Lerp(From.a, To.a, (_time - Delay) / Duration);
			Target.material.color = fadeColor;
		}
	}
}
