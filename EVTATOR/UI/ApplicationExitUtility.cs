/*
 * Quits a player build on request. In the editor the resolved action is StopEditorPlayMode, and
 * Request takes no action for it.
 */
using UnityEngine;

namespace EVTATOR.UI
{
    public static class ApplicationExitPolicy
    {
        public static ApplicationExitAction Resolve(bool isEditor) =>
            isEditor ? ApplicationExitAction.StopEditorPlayMode : ApplicationExitAction.QuitPlayer;
    }

    public static class ApplicationExitUtility
    {
        public static void Request()
        {
            if (ApplicationExitPolicy.Resolve(Application.isEditor) == ApplicationExitAction.QuitPlayer)
                Application.Quit();
        }
    }
}
