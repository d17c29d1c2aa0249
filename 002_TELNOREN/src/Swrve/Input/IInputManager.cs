using UnityEngine;

namespace Swrve.Input
{
    // An Interface so that controls can be managed and tested
    public interface IInputManager
    {
        bool GetMouseButtonUp (int buttonId);

        bool GetMouseButtonDown(int buttonId);
    
        /// <summary>
        /// Position is returned as a Vector3, the type Unity uses for mouse position.
        /// </summary>
        Vector3 GetMousePosition();

    }
}
