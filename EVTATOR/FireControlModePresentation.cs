/*
 * Turns fire control states into display text through an optional text resolver, and falls back to
 * the bracketed key name when no resolver is supplied.
 */
using EVTATOR.UI;

namespace EVTATOR
{
    public static class FireControlModePresentation
    {
        public static string Format(FireControlMode mode, IUiTextResolver resolver)
        {
            // Every mode except Manual shows the automatic text.
            var key = mode == FireControlMode.Manual ?
                UiTextKey.FireControlManual :
                UiTextKey.FireControlAutomatic;
            return Resolve(resolver, key);
        }

        public static string Missing(IUiTextResolver resolver)
        {
            return Resolve(resolver, UiTextKey.FireControlMissing);
        }

        private static string Resolve(IUiTextResolver resolver, UiTextKey key)
        {
            // A null resolver yields the enum name in brackets, so Missing(null) returns
            // "[FireControlMissing]" rather than throwing.
            return resolver != null ?
                resolver.Resolve(key) :
                $"[{key}]";
        }
    }
}
