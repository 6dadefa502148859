namespace EVTATOR.UI
{
    /// <summary>
    /// How the game leaves: quit the player or stop play mode in the editor.
    /// </summary>
    public enum ApplicationExitAction
    {
        QuitPlayer,
        StopEditorPlayMode
    }
}
