/// <summary>
/// Names which character controller implementation is in use, as reported by
/// ICharacterController.Type.
/// </summary>
public enum CharacterControllerType
{
	PlayerCharacterController,
	AICharacterController,
	PlayerAICharacterController,
	EnrageCharacterController,
	FTUEAICharacterController,
	AICharacterControllerV2
}
