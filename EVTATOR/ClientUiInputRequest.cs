using Unity.Entities;

namespace EVTATOR
{
    /// <summary>
    /// Requests from the UI to the input gathering: keyboard blocked while a text field has focus,
    /// and a fire-control toggle asked for by a button.
    /// </summary>
    public struct ClientUiInputRequest : IComponentData
    {
        public bool BlocksGameplayKeyboard;
        public bool ToggleFireControlMode;
    }
}
