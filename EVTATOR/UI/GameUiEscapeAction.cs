namespace EVTATOR.UI
{
    /// <summary>
    /// What the Escape key does in the current UI state.
    /// </summary>
    public enum GameUiEscapeAction
    {
        None,
        CloseDevelopmentDrawer,
        CloseUpgradesPanel,
        CloseSystemMenu,
        OpenSystemMenu
    }
}
