/*
 * Provides Setup, Teardown and Update methods whose bodies are all empty.
 */
using UnityEngine;

public class MapNodeChoreographyManager
{ 
    public void Setup()
    {
    }
    public void Teardown()
    {
    }
    public void Update()
    {
    }
}
