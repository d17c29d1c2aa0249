using UnityEngine;

/// <summary>
/// Releases a runtime-created mesh together with its GameObject; assign the mesh to trackedMesh
/// when it is created.
/// </summary>
public class MeshDestroyer : MonoBehaviour
{
    public Mesh trackedMesh;

    // Start is called before the first frame update
    void Start()
    {
        
    }


    private void OnDestroy()
    {
        if (trackedMesh != null)
        {
            Destroy(trackedMesh);
            trackedMesh = null;
        }
    }
}
