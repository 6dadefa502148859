/*
 * Builds a table of parameterless constructors for six IMGUI types and hands it to
 * UnityEngine.TypeManagerV2. Each type has a Create method that returns a new instance as object.
 * Each type also has a Register method that passes RegisterFactory three things: the type's
 * handle, a string key and a function pointer to that Create method. Register opens a registration
 * scope tied to this class, runs the six Register methods inside it, and closes the scope when it
 * returns. RegisterLifecycleMethod is the entry point the module initializer calls.
 */
using System;
using System.Runtime.CompilerServices;
internal unsafe static class UnityEngine__IMGUIModule__SFR
{
  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIContent))]
  private static object CreateGUIContent()
  {
    return new UnityEngine.GUIContent();
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIContent))]
  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  private static void RegisterGUIContentFactory()
  {
    // The key is the module name, four underscores, then the type's full name with dots written as
    // double underscores, as with the other five keys. The method's address goes through
    // delegate*<object> and void* to IntPtr, so the type manager receives a raw pointer, which C#
    // allows only because CreateGUIContent is static.
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.GUIContent).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__GUIContent", (IntPtr)(void*)(delegate*<object>)(&CreateGUIContent), 0);
  }

  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUISettings))]
  private static object CreateGUISettings()
  {
    return new UnityEngine.GUISettings();
  }

  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUISettings))]
  private static void RegisterGUISettingsFactory()
  {
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.GUISettings).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__GUISettings", (IntPtr)(void*)(delegate*<object>)(&CreateGUISettings), 0);
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUISkin))]
  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  private static object CreateGUISkin()
  {
    return new UnityEngine.GUISkin();
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUISkin))]
  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  private static void RegisterGUISkinFactory()
  {
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.GUISkin).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__GUISkin", (IntPtr)(void*)(delegate*<object>)(&CreateGUISkin), 0);
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIStyle))]
  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  private static object CreateGUIStyle()
  {
    return new UnityEngine.GUIStyle();
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIStyle))]
  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  private static void RegisterGUIStyleFactory()
  {
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.GUIStyle).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__GUIStyle", (IntPtr)(void*)(delegate*<object>)(&CreateGUIStyle), 0);
  }

  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIStyleState))]
  private static object CreateGUIStyleState()
  {
    return new UnityEngine.GUIStyleState();
  }

  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.GUIStyleState))]
  private static void RegisterGUIStyleStateFactory()
  {
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.GUIStyleState).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__GUIStyleState", (IntPtr)(void*)(delegate*<object>)(&CreateGUIStyleState), 0);
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.RuntimeTextSettings))]
  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  private static object CreateRuntimeTextSettings()
  {
    return new UnityEngine.RuntimeTextSettings();
  }

  [global::UnityEngine.Scripting.StubBodyIfTypeNotUsedAttribute(typeof(UnityEngine.RuntimeTextSettings))]
  [System.Runtime.CompilerServices.MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
  private static void RegisterRuntimeTextSettingsFactory()
  {
    UnityEngine.TypeManagerV2.RegisterFactory(typeof(UnityEngine.RuntimeTextSettings).TypeHandle, "UnityEngine__IMGUIModule____UnityEngine__RuntimeTextSettings", (IntPtr)(void*)(delegate*<object>)(&CreateRuntimeTextSettings), 0);
  }

  [global::Unity.Scripting.RequiredByAssemblyAttribute]
  internal static void Register()
  {
    // The using declaration keeps the scope from BeginRegistration open until Register returns, so
    // all six RegisterFactory calls below run inside it, and it is disposed even if one of them
    // throws.
    using var _ = UnityEngine.TypeManagerV2.BeginRegistration(typeof(UnityEngine__IMGUIModule__SFR).TypeHandle);
    // This order is the order in which the six factories reach RegisterFactory; the calls share no
    // state with one another.
    RegisterGUIContentFactory();
    RegisterGUISettingsFactory();
    RegisterGUISkinFactory();
    RegisterGUIStyleFactory();
    RegisterGUIStyleStateFactory();
    RegisterRuntimeTextSettingsFactory();
  }

  internal static void RegisterLifecycleMethod()
  {
    // Adds no steps of its own to Register; __UnityModuleInitialization.Initialize reaches the
    // factory registration through this method.
    Register();
  }

}
