// Stand-in for the Unity engine: the engine is not rebuilt; these types let the game code run.
namespace UnityEngine
{
}
