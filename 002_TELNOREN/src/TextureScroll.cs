/*
 * Scrolls two diffuse and normal texture pairs and spins two rotation matrices on the renderer's
 * material every frame, each driven by a per-second rate times Time.time. The error-level Obsolete
 * attribute makes any code that references this class fail to compile.
 */
using System;
using UnityEngine;

[Obsolete("Do not use this!", true)]
public class TextureScroll : MonoBehaviour 
{
	public Renderer rend;
	public float diffuse1ScrollX;
	public float diffuse1ScrollY;
	public float diffuse2ScrollX;
	public float diffuse2ScrollY;
	public float normal1ScrollX;
	public float normal1ScrollY;
	public float normal2ScrollX;
	public float normal2ScrollY;
	public float rotate1;
	public float rotate2;
	
	Vector2 diffuse1;
	Vector2 diffuse2;
	Vector2 normal1;
	Vector2 normal2;
	        
    private void Start()
	{
		// Start overwrites any renderer assigned to rend beforehand.
		rend = GetComponent<Renderer>();
	}
	
	private void Update()
	{
		diffuse1.x = diffuse1ScrollX * Time.time;
		diffuse1.y = diffuse1ScrollY * Time.time;
		
		diffuse2.x = diffuse2ScrollX * Time.time;
		diffuse2.y = diffuse2ScrollY * Time.time;
		
		normal1.x = normal1ScrollX * Time.time; 
		normal1.y = normal1ScrollY * Time.time;
		
		normal2.x = normal2ScrollX * Time.time; 
		normal2.y = normal2ScrollY * Time.time;
		
		rend.material.SetTextureOffset ("_MainTex", diffuse1);
		rend.material.SetTextureOffset ("_BumpMap", normal1);
		// The Z rotation angle is in degrees and grows without wrapping, so rotate1 = 10 gives 30
		// degrees after 3 seconds.
		rend.material.SetMatrix ("_Rotation", Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, rotate1 * Time.time), Vector3.one));
		
		rend.material.SetTextureOffset ("_MainTex1", diffuse2);
		rend.material.SetTextureOffset ("_BumpMap1", normal2);
		rend.material.SetMatrix ("_Rotation1", Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, rotate2 * Time.time), Vector3.one));
	}
}
