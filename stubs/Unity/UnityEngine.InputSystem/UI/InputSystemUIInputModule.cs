// Part of the Unity stand-in: the Input System UI input module, holding its navigation actions (see README, stubs/).
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
    }
}
