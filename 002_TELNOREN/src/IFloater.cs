using UnityEngine;

/// <summary>
/// Floating texts over characters (damage and heal numbers).
/// </summary>
public class IFloater
{
	/// <summary>
	/// Moves a floating text's container and reports to its controller when done. The controller
	/// adds the component named after the text's behaviour ("FloatUpAnimation", ...); this base
	/// rises and fades the container over one second (shortened by speed).
	/// </summary>
	public class Animation : MonoBehaviour
	{
		public float duration = 1f;
		public float distance = 60f;

		protected FloatingCombatTextController _owner;
		protected GameObject _target;
		protected float _speed = 1f;
		protected float _elapsed;

		public virtual void Setup(FloatingCombatTextController owner, GameObject target, float speed)
		{
			_owner = owner;
			_target = target;
			_speed = speed > 0f ? speed : 1f;
			_elapsed = 0f;
		}

		void Update()
		{
			if (_owner == null || _target == null)
			{
				return;
			}
			_elapsed += Time.deltaTime * _speed;
			float t = Mathf.Clamp01(_elapsed / duration);
			Animate(t);
			if (t >= 1f)
			{
				FloatingCombatTextController owner = _owner;
				_owner = null;
				owner.OnAnimationEnd();
				Destroy(this);
			}
		}

		/// <summary>Puts the container where it is at progress t (0 to 1).</summary>
		protected virtual void Animate(float t)
		{
			_target.transform.localPosition = new Vector3(0f, distance * t, 0f);
		}
	}
}
