using UnityEngine;

/// <summary>
/// Rank up star hub.
/// </summary>
public class RankUpStarHUB : MonoBehaviour
{
    public UISprite startOn;
    public UISprite startOff;

    // Use this for initialization
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {

    }

}
