/// <summary>
/// Marks the point of the boot after the user is loaded. It finishes at once and stays on the
/// stack, so scene changes and stalls can pop back to it.
/// </summary>
public class PhaseAfterUserInit : Phase
{
	public PhaseAfterUserInit()
		: base()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
	}

	public override void Teardown(BaseApp hostApp)
	{
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		return Phase.PhaseResponse.Finished;
	}
}
