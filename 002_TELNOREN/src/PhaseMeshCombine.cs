/*
 * Combines the scene's static meshes over several frames and shows progress on the boot status
 * line. Setup resets the result to Normal and starts CombineStep on the app's coroutine runner.
 * The coroutine steps MeshCombiner.Combine by hand so it can read each yielded value, and it sets
 * Finished once that enumerator is exhausted, which Update then returns.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A boot phase that combines the static meshes of the scene.
/// </summary>
public class PhaseMeshCombine : Phase
{
    private Phase.PhaseResponse result;
    private RalveRen _app;

    public PhaseMeshCombine() : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        _app = (hostApp as RalveRen);
        _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Combining Meshes..."));
        result = PhaseResponse.Normal;
        _app.CoroutineRunner.StartCoroutine(CombineStep());
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return result;
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    private IEnumerator CombineStep()
    {
        // Waits one frame before combining starts.
        yield return null;
        IEnumerator combines = MeshCombiner.Combine(MeshCombinerOption.OnlyStaticMeshes | MeshCombinerOption.DestroyOldMeshes | MeshCombinerOption.CombineNearObjects, Tags.staticGeo);
        while (combines.MoveNext())
        {
            object c = combines.Current;
            // Only float values are read as progress. For example, 0.456 shows as 45%, since 100 *
            // 0.456 = 45.6 is floored.
            if (c is float)
            {
                float percent = (float)c;
                _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Combining Meshes... " + Mathf.FloorToInt(100 * percent) + "%"));
            }

            yield return null; // Return each frame so garbage collection has a chance to occur.
        }

        _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Meshes Combined"));
        result = PhaseResponse.Finished;
    }
}
