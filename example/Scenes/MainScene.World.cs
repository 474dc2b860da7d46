// Scene 01_Main's world part as the editor holds it (Unity can't be had here): the debug manager and
// its panel with the message text on the canvas. The island is not placed: MundoDelServidor, which
// the project's code adds when the scene loads, builds it from what the server sends.
using UnityEngine;

namespace Renredor.Example
{
    public static partial class MainScene
    {
        static partial void BuildWorld(Roots r)
        {
            GameObject panel = Ui.Panel(r.Canvas.transform, "Debug Panel", false);
            var debug = new GameObject("DebugManager").AddComponent<DebugManager>();
            debug.transform.SetParent(r.Managers, false);
            Ui.Set(debug, "debugPanel", panel);
            Ui.Set(debug, "messageText", Ui.Text(panel.transform, "Debug Message", ""));
        }
    }
}
