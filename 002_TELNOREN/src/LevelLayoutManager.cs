/*
 * Declares a layout manager whose constructor and LoadArea are empty.
 */
using UnityEngine;

public class LevelLayoutManager
{
    public LevelLayoutManager ()
    {
    }

    public void LoadArea ()
    {
    }
}
