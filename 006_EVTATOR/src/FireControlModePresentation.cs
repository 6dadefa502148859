using EVTATOR.UI;

namespace EVTATOR
{
    public static class FireControlModePresentation
    {
        public static string Format(FireControlMode mode, IUiTextResolver resolver)
        {
            // Every mode except HandheldFire shows the mounted text.
            var key = mode == FireControlMode.HandheldFire ?
                UiTextKey.FireControlHandheld :
                UiTextKey.FireControlMounted;
            return Resolve(resolver, key);
        }

        public static string Missing(IUiTextResolver resolver)
        {
            return Resolve(resolver, UiTextKey.FireControlMissing);
        }

        private static string Resolve(IUiTextResolver resolver, UiTextKey key)
        {
            // A null resolver yields the bracketed key name, such as "[FireControlMissing]".
            return resolver != null ?
                resolver.Resolve(key) :
                $"[{key}]";
        }
    }
}
