/// <summary>
/// Module start-up: runs IMGUITextHandle's lifecycle registration first, then this module's six
/// type factory registrations.
/// </summary>
internal static class __UnityModuleInitialization
{
  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  internal static void Initialize()
  {
    UnityEngine.IMGUITextHandle.UnityEngine_IMGUITextHandle_ReleaseCacheOnUnloading_RegisterLifecycleMethod();
    UnityEngine__IMGUIModule__SFR.RegisterLifecycleMethod();
  }

}
