/*
 * Maps each of 32 analytics types, 24 in UnityEditor.Analytics and 8 in UnityEngine.Analytics, to
 * a parameterless creation function registered with TypeManagerV2. Every type has a matching pair
 * of static methods: a Create method that returns a new instance typed as object, and a Register
 * helper that hands the type's handle, a string key and a function pointer to that Create method
 * to TypeManagerV2.RegisterFactory. Register opens a registration scope keyed on this class's own
 * type handle, calls all 32 helpers in declaration order, and closes the scope when it returns.
 * RegisterLifecycleMethod only forwards to Register. The class has no fields, so nothing persists
 * here between calls.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Scripting;
using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
/// Static, internal and without fields, so each member works only from what it is given and what it
/// passes on to TypeManagerV2. Adding a type takes three matching edits: a Create method, a
/// Register helper whose attribute, typeof and key all name that type, and a call inside Register.
/// A helper that Register never calls registers nothing.
/// </summary>
internal static class UnityEngine__UnityAnalyticsCommonModule__SFR
{
    /// <summary>
    /// The attribute names the same type that the body constructs. If that type is renamed or
    /// moved, this typeof, the new expression, and the Register helper's attribute, typeof and key
    /// string must all change together.
    /// </summary>
    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetDatabaseRefreshAnalytic))]
    static unsafe object CreateAssetDatabaseRefreshAnalytic()
    {
        // Typed as object rather than the concrete type so that every Create method shares one
        // signature, matching the delegate*<object> pointer the Register helpers take. Because the
        // method takes no arguments, the type needs an accessible parameterless constructor, and
        // the new expression would not compile if the type were abstract.
        return new UnityEditor.Analytics.AssetDatabaseRefreshAnalytic();
    }

    /// <summary>
    /// AggressiveInlining asks the JIT to fold this one-statement helper into Register. It does not
    /// change what gets registered or in what order.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetDatabaseRefreshAnalytic))]
    static unsafe void RegisterAssetDatabaseRefreshAnalytic()
    {
        // &CreateAssetDatabaseRefreshAnalytic takes the static method's address as an unmanaged
        // function pointer, which needs an unsafe context, and casts it to IntPtr. The key is this
        // class's name without its __SFR suffix, then four underscores, then the full type name
        // with each dot written as two underscores.
        // UnityEditor.Analytics.AssetDatabaseRefreshAnalytic therefore becomes
        // UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__AssetDatabaseRefreshAnalytic.
        // The last argument is 0 in all 32 helpers.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.AssetDatabaseRefreshAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__AssetDatabaseRefreshAnalytic", (IntPtr)(delegate*<object>)(&CreateAssetDatabaseRefreshAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetExportAnalytic))]
    static unsafe object CreateAssetExportAnalytic()
    {
        // Same contract as CreateAssetDatabaseRefreshAnalytic: a new instance on every call,
        // returned as object, with no caching.
        return new UnityEditor.Analytics.AssetExportAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetExportAnalytic))]
    static unsafe void RegisterAssetExportAnalytic()
    {
        // The key follows the same rule: the namespace UnityEditor.Analytics becomes
        // UnityEditor__Analytics, then two underscores and AssetExportAnalytic. Keeping the key in
        // step with the typeof on the same line is what links the two.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.AssetExportAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__AssetExportAnalytic", (IntPtr)(delegate*<object>)(&CreateAssetExportAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetImportAnalytic))]
    static unsafe object CreateAssetImportAnalytic()
    {
        return new UnityEditor.Analytics.AssetImportAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetImportAnalytic))]
    static unsafe void RegisterAssetImportAnalytic()
    {
        // Key for AssetImportAnalytic. It ends right after the type name, so it stays distinct
        // from the AssetImportStatusAnalytic key registered next.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.AssetImportAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__AssetImportAnalytic", (IntPtr)(delegate*<object>)(&CreateAssetImportAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetImportStatusAnalytic))]
    static unsafe object CreateAssetImportStatusAnalytic()
    {
        // AssetImportStatusAnalytic is created and registered separately from AssetImportAnalytic.
        // Neither Create method refers to the other type.
        return new UnityEditor.Analytics.AssetImportStatusAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.AssetImportStatusAnalytic))]
    static unsafe void RegisterAssetImportStatusAnalytic()
    {
        // The key carries the whole type name, so AssetImportStatusAnalytic and
        // AssetImportAnalytic get different keys even though one name starts with the other.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.AssetImportStatusAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__AssetImportStatusAnalytic", (IntPtr)(delegate*<object>)(&CreateAssetImportStatusAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.BuildAssetBundleAnalytic))]
    static unsafe object CreateBuildAssetBundleAnalytic()
    {
        return new UnityEditor.Analytics.BuildAssetBundleAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.BuildAssetBundleAnalytic))]
    static unsafe void RegisterBuildAssetBundleAnalytic()
    {
        // Function pointer to CreateBuildAssetBundleAnalytic. If that method's signature stopped
        // being a parameterless static method returning object, the delegate*<object> cast here
        // would fail to compile.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.BuildAssetBundleAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__BuildAssetBundleAnalytic", (IntPtr)(delegate*<object>)(&CreateBuildAssetBundleAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.CollabOperationAnalytic))]
    static unsafe object CreateCollabOperationAnalytic()
    {
        return new UnityEditor.Analytics.CollabOperationAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.CollabOperationAnalytic))]
    static unsafe void RegisterCollabOperationAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.CollabOperationAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__CollabOperationAnalytic", (IntPtr)(delegate*<object>)(&CreateCollabOperationAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.LicensingErrorAnalytic))]
    static unsafe object CreateLicensingErrorAnalytic()
    {
        // Each Create method constructs only its own type, so LicensingErrorAnalytic and
        // LicensingInitAnalytic instances never come from the same factory.
        return new UnityEditor.Analytics.LicensingErrorAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.LicensingErrorAnalytic))]
    static unsafe void RegisterLicensingErrorAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.LicensingErrorAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__LicensingErrorAnalytic", (IntPtr)(delegate*<object>)(&CreateLicensingErrorAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.LicensingInitAnalytic))]
    static unsafe object CreateLicensingInitAnalytic()
    {
        return new UnityEditor.Analytics.LicensingInitAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.LicensingInitAnalytic))]
    static unsafe void RegisterLicensingInitAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.LicensingInitAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__LicensingInitAnalytic", (IntPtr)(delegate*<object>)(&CreateLicensingInitAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.MetalPatchShaderComputeBufferAnalytic))]
    static unsafe object CreateMetalPatchShaderComputeBufferAnalytic()
    {
        // Constructs MetalPatchShaderComputeBufferAnalytic with its parameterless constructor; any
        // work that constructor does runs on every factory call.
        return new UnityEditor.Analytics.MetalPatchShaderComputeBufferAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.MetalPatchShaderComputeBufferAnalytic))]
    static unsafe void RegisterMetalPatchShaderComputeBufferAnalytic()
    {
        // Even for this long type name the key rule is unchanged:
        // UnityEditor.Analytics.MetalPatchShaderComputeBufferAnalytic becomes
        // UnityEditor__Analytics__MetalPatchShaderComputeBufferAnalytic after the module prefix
        // and four underscores.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.MetalPatchShaderComputeBufferAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__MetalPatchShaderComputeBufferAnalytic", (IntPtr)(delegate*<object>)(&CreateMetalPatchShaderComputeBufferAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.NavmeshBakingAnalytic))]
    static unsafe object CreateNavmeshBakingAnalytic()
    {
        return new UnityEditor.Analytics.NavmeshBakingAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.NavmeshBakingAnalytic))]
    static unsafe void RegisterNavmeshBakingAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.NavmeshBakingAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__NavmeshBakingAnalytic", (IntPtr)(delegate*<object>)(&CreateNavmeshBakingAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerAddPackageAnalytic))]
    static unsafe object CreatePackageManagerAddPackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerAddPackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerAddPackageAnalytic))]
    static unsafe void RegisterPackageManagerAddPackageAnalytic()
    {
        // First of eight PackageManager pairs. Like every other pair, each has its own key and its
        // own Create pointer.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerAddPackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerAddPackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerAddPackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerEmbedPackageAnalytic))]
    static unsafe object CreatePackageManagerEmbedPackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerEmbedPackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerEmbedPackageAnalytic))]
    static unsafe void RegisterPackageManagerEmbedPackageAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerEmbedPackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerEmbedPackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerEmbedPackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerRemovePackageAnalytic))]
    static unsafe object CreatePackageManagerRemovePackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerRemovePackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerRemovePackageAnalytic))]
    static unsafe void RegisterPackageManagerRemovePackageAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerRemovePackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerRemovePackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerRemovePackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResetPackageAnalytic))]
    static unsafe object CreatePackageManagerResetPackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerResetPackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResetPackageAnalytic))]
    static unsafe void RegisterPackageManagerResetPackageAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerResetPackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerResetPackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerResetPackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResolveErrorPackageAnalytic))]
    static unsafe object CreatePackageManagerResolveErrorPackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerResolveErrorPackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResolveErrorPackageAnalytic))]
    static unsafe void RegisterPackageManagerResolveErrorPackageAnalytic()
    {
        // The key for PackageManagerResolveErrorPackageAnalytic sorts before the one for
        // PackageManagerResolvePackageAnalytic, because E comes before P. That ordinal order is
        // the order these pairs appear in and the order Register calls them.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerResolveErrorPackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerResolveErrorPackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerResolveErrorPackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResolvePackageAnalytic))]
    static unsafe object CreatePackageManagerResolvePackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerResolvePackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerResolvePackageAnalytic))]
    static unsafe void RegisterPackageManagerResolvePackageAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerResolvePackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerResolvePackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerResolvePackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerStartServerPackageAnalytic))]
    static unsafe object CreatePackageManagerStartServerPackageAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerStartServerPackageAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerStartServerPackageAnalytic))]
    static unsafe void RegisterPackageManagerStartServerPackageAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerStartServerPackageAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerStartServerPackageAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerStartServerPackageAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerTestAnalytic))]
    static unsafe object CreatePackageManagerTestAnalytic()
    {
        return new UnityEditor.Analytics.PackageManagerTestAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.PackageManagerTestAnalytic))]
    static unsafe void RegisterPackageManagerTestAnalytic()
    {
        // This key contains PackageManagerTestAnalytic in full, so it cannot collide with the
        // plain TestAnalytic key registered later.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.PackageManagerTestAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__PackageManagerTestAnalytic", (IntPtr)(delegate*<object>)(&CreatePackageManagerTestAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.ProjectSettingsInformationAnalytic))]
    static unsafe object CreateProjectSettingsInformationAnalytic()
    {
        return new UnityEditor.Analytics.ProjectSettingsInformationAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.ProjectSettingsInformationAnalytic))]
    static unsafe void RegisterProjectSettingsInformationAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.ProjectSettingsInformationAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__ProjectSettingsInformationAnalytic", (IntPtr)(delegate*<object>)(&CreateProjectSettingsInformationAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.SendGameBuildAnalytic))]
    static unsafe object CreateSendGameBuildAnalytic()
    {
        return new UnityEditor.Analytics.SendGameBuildAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.SendGameBuildAnalytic))]
    static unsafe void RegisterSendGameBuildAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.SendGameBuildAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__SendGameBuildAnalytic", (IntPtr)(delegate*<object>)(&CreateSendGameBuildAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.StallMarkerAnalytic))]
    static unsafe object CreateStallMarkerAnalytic()
    {
        // StallMarkerAnalytic and StallSummaryAnalytic each get their own factory. Creating one
        // never creates the other.
        return new UnityEditor.Analytics.StallMarkerAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.StallMarkerAnalytic))]
    static unsafe void RegisterStallMarkerAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.StallMarkerAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__StallMarkerAnalytic", (IntPtr)(delegate*<object>)(&CreateStallMarkerAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.StallSummaryAnalytic))]
    static unsafe object CreateStallSummaryAnalytic()
    {
        return new UnityEditor.Analytics.StallSummaryAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.StallSummaryAnalytic))]
    static unsafe void RegisterStallSummaryAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.StallSummaryAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__StallSummaryAnalytic", (IntPtr)(delegate*<object>)(&CreateStallSummaryAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.TestAnalytic))]
    static unsafe object CreateTestAnalytic()
    {
        return new UnityEditor.Analytics.TestAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.TestAnalytic))]
    static unsafe void RegisterTestAnalytic()
    {
        // Key ending in __TestAnalytic with no PackageManager part. It is distinct from the
        // PackageManagerTestAnalytic key registered earlier.
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.TestAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__TestAnalytic", (IntPtr)(delegate*<object>)(&CreateTestAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.VCProviderAnalytics))]
    static unsafe object CreateVCProviderAnalytics()
    {
        // The type name VCProviderAnalytics ends in Analytics, unlike the other UnityEditor types
        // here. The key below copies it exactly as written.
        return new UnityEditor.Analytics.VCProviderAnalytics();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEditor.Analytics.VCProviderAnalytics))]
    static unsafe void RegisterVCProviderAnalytics()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEditor.Analytics.VCProviderAnalytics).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEditor__Analytics__VCProviderAnalytics", (IntPtr)(delegate*<object>)(&CreateVCProviderAnalytics), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticInfo))]
    static unsafe object CreateSubsystemsAnalyticInfo()
    {
        // First type from UnityEngine.Analytics rather than UnityEditor.Analytics. The pattern is
        // otherwise the same: a parameterless constructor, with the instance returned as object.
        return new UnityEngine.Analytics.SubsystemsAnalyticInfo();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticInfo))]
    static unsafe void RegisterSubsystemsAnalyticInfo()
    {
        // With the namespace change the key's middle part becomes UnityEngine__Analytics, giving
        // UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__SubsystemsAnalyticInfo.
        // The module prefix stays the same for both namespaces.
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.SubsystemsAnalyticInfo).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__SubsystemsAnalyticInfo", (IntPtr)(delegate*<object>)(&CreateSubsystemsAnalyticInfo), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticStart))]
    static unsafe object CreateSubsystemsAnalyticStart()
    {
        return new UnityEngine.Analytics.SubsystemsAnalyticStart();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticStart))]
    static unsafe void RegisterSubsystemsAnalyticStart()
    {
        // SubsystemsAnalyticStart and SubsystemsAnalyticStop are registered as two separate
        // factories with keys that differ only in their last word.
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.SubsystemsAnalyticStart).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__SubsystemsAnalyticStart", (IntPtr)(delegate*<object>)(&CreateSubsystemsAnalyticStart), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticStop))]
    static unsafe object CreateSubsystemsAnalyticStop()
    {
        return new UnityEngine.Analytics.SubsystemsAnalyticStop();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.SubsystemsAnalyticStop))]
    static unsafe void RegisterSubsystemsAnalyticStop()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.SubsystemsAnalyticStop).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__SubsystemsAnalyticStop", (IntPtr)(delegate*<object>)(&CreateSubsystemsAnalyticStop), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceActiveControllersAnalytic))]
    static unsafe object CreateVRDeviceActiveControllersAnalytic()
    {
        return new UnityEngine.Analytics.VRDeviceActiveControllersAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceActiveControllersAnalytic))]
    static unsafe void RegisterVRDeviceActiveControllersAnalytic()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.VRDeviceActiveControllersAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__VRDeviceActiveControllersAnalytic", (IntPtr)(delegate*<object>)(&CreateVRDeviceActiveControllersAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceAnalyticAspect))]
    static unsafe object CreateVRDeviceAnalyticAspect()
    {
        return new UnityEngine.Analytics.VRDeviceAnalyticAspect();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceAnalyticAspect))]
    static unsafe void RegisterVRDeviceAnalyticAspect()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.VRDeviceAnalyticAspect).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__VRDeviceAnalyticAspect", (IntPtr)(delegate*<object>)(&CreateVRDeviceAnalyticAspect), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceAnalyticBase))]
    static unsafe object CreateVRDeviceAnalyticBase()
    {
        // Since VRDeviceAnalyticBase is built with new, it is a concrete type and gets its own
        // factory like the other VRDevice types.
        return new UnityEngine.Analytics.VRDeviceAnalyticBase();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceAnalyticBase))]
    static unsafe void RegisterVRDeviceAnalyticBase()
    {
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.VRDeviceAnalyticBase).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__VRDeviceAnalyticBase", (IntPtr)(delegate*<object>)(&CreateVRDeviceAnalyticBase), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceMirrorAnalytic))]
    static unsafe object CreateVRDeviceMirrorAnalytic()
    {
        return new UnityEngine.Analytics.VRDeviceMirrorAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceMirrorAnalytic))]
    static unsafe void RegisterVRDeviceMirrorAnalytic()
    {
        // Key for VRDeviceMirrorAnalytic, following the same UnityEngine__Analytics rule as the
        // other types from this namespace.
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.VRDeviceMirrorAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__VRDeviceMirrorAnalytic", (IntPtr)(delegate*<object>)(&CreateVRDeviceMirrorAnalytic), 0);
    }

    [RequiredByAssembly]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceUserAnalytic))]
    static unsafe object CreateVRDeviceUserAnalytic()
    {
        return new UnityEngine.Analytics.VRDeviceUserAnalytic();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [StubBodyIfTypeNotUsed(typeof(UnityEngine.Analytics.VRDeviceUserAnalytic))]
    static unsafe void RegisterVRDeviceUserAnalytic()
    {
        // Last helper declared. Register calls it last too, just before the registration scope
        // closes.
        TypeManagerV2.RegisterFactory(typeof(UnityEngine.Analytics.VRDeviceUserAnalytic).TypeHandle, "UnityEngine__UnityAnalyticsCommonModule____UnityEngine__Analytics__VRDeviceUserAnalytic", (IntPtr)(delegate*<object>)(&CreateVRDeviceUserAnalytic), 0);
    }

    /// <summary>
    /// Register is the single place that decides which of the helpers above actually run.
    /// </summary>
    [RequiredByAssembly]
    internal static void Register()
    {
        // The using declaration keeps the object returned by BeginRegistration alive until
        // Register exits, then disposes it, even if a helper throws partway through. Every
        // RegisterFactory call below therefore happens inside this scope, which is keyed on this
        // class's own type handle.
        using var _ = TypeManagerV2.BeginRegistration(typeof(UnityEngine__UnityAnalyticsCommonModule__SFR).TypeHandle);
        // The calls follow the order in which the pairs are declared, which is ordinal by type
        // name within each namespace: the 24 UnityEditor.Analytics types first, then the 8
        // UnityEngine.Analytics types.
        RegisterAssetDatabaseRefreshAnalytic();
        RegisterAssetExportAnalytic();
        RegisterAssetImportAnalytic();
        RegisterAssetImportStatusAnalytic();
        RegisterBuildAssetBundleAnalytic();
        RegisterCollabOperationAnalytic();
        RegisterLicensingErrorAnalytic();
        RegisterLicensingInitAnalytic();
        RegisterMetalPatchShaderComputeBufferAnalytic();
        RegisterNavmeshBakingAnalytic();
        RegisterPackageManagerAddPackageAnalytic();
        RegisterPackageManagerEmbedPackageAnalytic();
        RegisterPackageManagerRemovePackageAnalytic();
        RegisterPackageManagerResetPackageAnalytic();
        RegisterPackageManagerResolveErrorPackageAnalytic();
        RegisterPackageManagerResolvePackageAnalytic();
        RegisterPackageManagerStartServerPackageAnalytic();
        // PackageManagerTestAnalytic is registered here, well before TestAnalytic, because P sorts
        // before T.
        RegisterPackageManagerTestAnalytic();
        RegisterProjectSettingsInformationAnalytic();
        RegisterSendGameBuildAnalytic();
        RegisterStallMarkerAnalytic();
        RegisterStallSummaryAnalytic();
        RegisterTestAnalytic();
        RegisterVCProviderAnalytics();
        // From here on, the types come from UnityEngine.Analytics. Their keys use
        // UnityEngine__Analytics where the earlier ones used UnityEditor__Analytics.
        RegisterSubsystemsAnalyticInfo();
        RegisterSubsystemsAnalyticStart();
        RegisterSubsystemsAnalyticStop();
        RegisterVRDeviceActiveControllersAnalytic();
        RegisterVRDeviceAnalyticAspect();
        RegisterVRDeviceAnalyticBase();
        RegisterVRDeviceMirrorAnalytic();
        // Last of the 32 calls. The scope opened by BeginRegistration is disposed right after this
        // returns.
        RegisterVRDeviceUserAnalytic();
    }

    /// <summary>
    /// Adds no attributes or logic of its own. Calling it has the same effect as calling Register,
    /// scope and all 32 factories included. Calling both, or either one twice, repeats every
    /// RegisterFactory call; what a repeat does is decided by TypeManagerV2.
    /// </summary>
    internal static void RegisterLifecycleMethod()
    {
        Register();
    }
}
