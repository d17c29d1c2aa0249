using UnityEngine;

/// <summary>
/// Runs Update in the editor so TestRatio and Reset can preview the framing without entering play
/// mode.
/// </summary>
[ExecuteInEditMode]
public class LoadingScreenCameraPositions : MonoBehaviour {

	public Transform normalPosition;		// camera position for normal aspect ratio
	public Transform widePosition;			// camera position for 16:9 aspect ratio
	public Transform Position3by2;		// camera position for 3:2 aspect ratio
	public Camera targetCamera;			// camera to move about

	public MeshRenderer wideMesh;		// loading image for 16:9 aspect ratio
	public string wideMaterial;
	public MeshRenderer normalMesh;		// loading image for normal aspect (i.e. 4:3, 5:4)
	public string normalMaterial;
	public MeshRenderer Mesh3by2;		// loading image for widescreen 3:2
	public string Material3by2;

	// for testing at edit time
	public AspectRatio.Ratio	TestRatio;
	
	// for testing at edit time
	public	bool	Reset;
	
	protected void Start( )
	{
		// Only the real display picks the layout at runtime; in the editor the preview fields
		// drive it.
		if( Application.isPlaying )
		{
			AspectRatio.Ratio	r	= AspectRatio.GetAspectRatio();
			Select(r);
		}
	}
	
	private void Select(AspectRatio.Ratio r)
	{
		switch(r)
		{
		case AspectRatio.Ratio.r_3_2:
			Select3by2();
			break;
		case AspectRatio.Ratio.r_16_9:
		// 16:10 shares the 16:9 framing and image.
		case AspectRatio.Ratio.r_16_10:
			SelectWide();
			break;
		// Any other ratio, including unset, falls back to the normal framing.
		default:
			SelectNormal();
			break;
		}
	}

	private void SelectWide()
	{
		targetCamera.transform.position	= widePosition.position;
		wideMesh.gameObject.SetActive(true);
		wideMesh.material	= Resources.Load(wideMaterial) as Material;
		
		normalMesh.gameObject.SetActive(false);
		Mesh3by2.gameObject.SetActive( false );
	}
	
	private void SelectNormal()
	{
		targetCamera.transform.position	= normalPosition.position;
		normalMesh.gameObject.SetActive(true);
		normalMesh.material	= Resources.Load(normalMaterial) as Material;
		
		wideMesh.gameObject.SetActive(false);
		Mesh3by2.gameObject.SetActive( false );
	}

	private void Select3by2()
	{
		targetCamera.transform.position	= Position3by2.position;
		Mesh3by2.gameObject.SetActive(true);
		Mesh3by2.material	= Resources.Load(Material3by2) as Material;

		normalMesh.gameObject.SetActive(false);
		wideMesh.gameObject.SetActive(false);
	}
	
	private void Unselect()
	{
		wideMesh.material = null;
		normalMesh.material = null;
		wideMesh.gameObject.SetActive(false);
		normalMesh.gameObject.SetActive(false);
	}
	
	private void Update( )
	{
		if( TestRatio != AspectRatio.Ratio.r_unset )
		{
			Select( TestRatio );
			// Cleared after use so the selection and material load happen once, not every frame.
			TestRatio	= AspectRatio.Ratio.r_unset;
		}
		
		if( Reset )
		{
			Reset	= false;
			Unselect( );
		}
	}
}
