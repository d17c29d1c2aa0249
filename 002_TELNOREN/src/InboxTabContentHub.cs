/*
 * Base class for inbox tab contents, tying visibility to the GameObject's own active flag.
 * SetActive calls the OnBecameActive or OnBecameInactive hook only when the flag actually changes,
 * and subclasses override these hooks plus Setup and Teardown.
 */
using UnityEngine;

public class InboxTabContentHub : MonoBehaviour
{
    public bool Active
    {
        get
        {
            return gameObject.activeSelf;
        }

        private set
        {
            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Hides the content without calling either hook.
    /// </summary>
    public void Intialize()
    {
        Active = false;
    }

    public virtual void Setup(RalveRen app, Json.Value state)
    {
    }

    public virtual void Teardown()
    {
    }

    protected virtual void OnBecameActive()
    {
    }

    protected virtual void OnBecameInactive()
    {
    }

    public void SetActive(bool active)
    {
        if (Active != active)
        {
            Active = active;
            if (Active)
            {
                OnBecameActive();
            }
            else
            {
                OnBecameInactive();
            }
        }
    }
}
