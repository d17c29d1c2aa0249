/*
 * Plugs the login bonus content into the inbox tab lifecycle by forwarding activation,
 * deactivation, setup and teardown to it; the tab state is ignored.
 */
using UnityEngine;

public class InboxLoginBonusesHub : InboxTabContentHub
{
    [SerializeField] private LoginBonusesContentHub content;

    protected override void OnBecameActive()
    {
        content.OnBecameActive();
    }

    protected override void OnBecameInactive()
    {
        content.OnBecameInactive();
    }

    public override void Setup(RalveRen app, Json.Value state)
    {
        content.Setup(app);
    }

    public override void Teardown()
    {
        content.Teardown();
    }
}
