/// <summary>
/// Factory creation for character controllers. 
/// </summary>
public static class CharacterControllerFactory 
{

	// Builder
	public static ICharacterController CreateController(CharacterControllerType type)
	{
		// Each call builds a fresh controller for the given type; no instance is shared between
		// calls.
		ICharacterController controller = null;
		switch(type)
		{
			case CharacterControllerType.PlayerCharacterController:
				controller = new PlayerCharacterController();
				break;
			case CharacterControllerType.AICharacterController:
				controller = new AICharacterController();
				break;
			case CharacterControllerType.PlayerAICharacterController:
				controller = new PlayerAICharacterController();
				break;
			case CharacterControllerType.EnrageCharacterController:
				controller = new EnrageCharacterController();
				break;
			case CharacterControllerType.FTUEAICharacterController:
				controller = new FTUEAICharacterController();
				break;
			case CharacterControllerType.AICharacterControllerV2:
				controller = new AICharacterControllerV2();
				break;
			default:
				// For any type not listed, only a debug assert fires and null is returned, so
				// callers must handle a null controller.
				DebugUtils.Assert(false, "Unknown CharacterControllerType ", type);
				break;
		}
		return controller;
	}

}
