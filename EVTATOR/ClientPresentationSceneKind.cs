namespace EVTATOR
{
    /// <summary>
    /// Kind of presentation scene a ClientPresentationSceneRoot marks.
    /// </summary>
    public enum ClientPresentationSceneKind
    {
        Hub
    }
}
