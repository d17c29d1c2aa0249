/*
 * Base for inbox detail rows: Setup reports whether the row has content, Teardown clears it, and
 * OnUpdate is optional.
 */
using UnityEngine;

public abstract class InboxDetailItem : MonoBehaviour
{
    public abstract bool Setup(RalveRen app, InboxDisplayFormatManager.Format format, InboxMessage data);
    public abstract void Teardown();

    public virtual void OnUpdate(RalveRen app) 
    {
    }
}
