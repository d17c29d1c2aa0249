/*
 * Loops random animations on a character: after loading the sibling CharacterAnimationController
 * it cross-fades to a randomly chosen action, waits 1.5 to 3 seconds and repeats while _isActive
 * holds.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimator : MonoBehaviour
{
    private CharacterAnimationController    _anim;
    private float _clipLength;
    private bool _isActive;

    private AnimationAction[] _availableActions =
    {
        AnimationAction.Move1,
        AnimationAction.Move2,
        AnimationAction.Move3,
        AnimationAction.Move4,
        AnimationAction.Move5,
        AnimationAction.Idle,
        AnimationAction.IdleHeroic,
        AnimationAction.HitReact1,
        AnimationAction.HitReact2,
        AnimationAction.HitReact3
    };


    protected void Start()
    {
        _anim = GetComponent<CharacterAnimationController>();
        // Load runs before the coroutine issues its first TriggerAction.
        _anim.Load();
        _isActive = true;

        StartCoroutine(PlayAnimation());
    }


    protected void OnDestroy()
    {
        _isActive = false;
    }


    IEnumerator PlayAnimation()
    {
        while (_isActive)
        {
            // Integer Random.Range excludes the max, so any of the ten entries can be picked.
            int     index = Random.Range(0, _availableActions.Length);
            var nextAction = _availableActions[index];
            _anim.TriggerAction(new CrossFade(nextAction));

            yield return new WaitForSeconds(Random.Range(1.5f, 3.0f));
        }
    }
}
