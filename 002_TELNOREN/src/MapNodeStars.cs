/*
 * Holds references to a star base, the stars and the star centers; it has no behavior of its own.
 */
using UnityEngine;

public class MapNodeStars : MonoBehaviour
{
    public Transform starBase;
    public Transform[] stars;
    public Transform[] starCenters;
}
