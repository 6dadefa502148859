/*
 * Initialization entry point that only forwards to
 * UnityEngine__UnityAnalyticsCommonModule__SFR.RegisterLifecycleMethod.
 */
using Unity.Scripting;

internal static class __UnityModuleInitialization
{
    [RequiredByAssembly]
    internal static void Initialize()
    {
        UnityEngine__UnityAnalyticsCommonModule__SFR.RegisterLifecycleMethod();
    }
}
