/// <summary>
/// Lets the data validation build tutorial steps from their JSON the way the game does, through
/// FTUEStepFactory.
/// </summary>
public class FTUEValidationFactoryWrapper : BaseValidationFactory
{
	public override object Create(Json.Value v)
	{
		return FTUEStepFactory.CreateStep(v);
	}
}
