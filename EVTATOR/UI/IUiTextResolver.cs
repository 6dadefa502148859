namespace EVTATOR.UI
{
    /// <summary>
    /// Turns interface keys and content keys into the text the UI shows.
    /// </summary>
    public interface IUiTextResolver
    {
        string Resolve(UiTextKey key, params object[] arguments);

        string ResolveContent(string key);
    }
}
