using UnityEngine;

/// <summary>
/// Puts the particle renderers under this object just in front of, or just behind, a UI widget,
/// by giving their materials the render queue next to the widget's draw call. With continuous set
/// it follows the widget every frame (its draw call can change as the UI rebuilds).
/// </summary>
public class UIParticleSorter : MonoBehaviour
{
	public enum Position
	{
		InFront,
		Behind,
	}

	#region Fields

	public Position position = Position.InFront;
	/// <summary>The widget whose draw call the particles sort against.</summary>
	public UIWidget targetToSortOn;
	/// <summary>Sort again every frame rather than only on Start.</summary>
	public bool continuous = false;

	private int _lastRenderQueue = int.MinValue;

	#endregion

	void Start()
	{
		SortOnTarget();
	}

	void LateUpdate()
	{
		if (continuous)
		{
			SortOnTarget();
		}
	}

	/// <summary>Sorts against the target's draw call, if the target has one yet.</summary>
	private void SortOnTarget()
	{
		if (targetToSortOn != null && targetToSortOn.drawCall != null)
		{
			ForceParticleSort(targetToSortOn.drawCall.renderQueue);
		}
	}

	/// <summary>
	/// Sets the particle materials' render queue to one after (InFront) or one before (Behind)
	/// the given widget render queue.
	/// </summary>
	public void ForceParticleSort(int widgetRenderQueue)
	{
		int queue = (position == Position.InFront) ? widgetRenderQueue + 1 : widgetRenderQueue - 1;
		if (queue == _lastRenderQueue)
		{
			return;
		}
		_lastRenderQueue = queue;

		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < renderers.Length; i++)
		{
			Material[] materials = renderers[i].materials;
			for (int m = 0; m < materials.Length; m++)
			{
				if (materials[m] != null)
				{
					materials[m].renderQueue = queue;
				}
			}
		}
	}
}
