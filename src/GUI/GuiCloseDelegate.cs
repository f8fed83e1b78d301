using Franca;
using RalsaFen.Backend;
using RalsaFen.Config;
using RalsaFen.Entities;
using RalsaFen.Particles;
using RalsaFen.Scripting;
using RalsaFen.Sprites;
using RalsaFen.Steam;
using RalsaFen.Village;

namespace RalsaFen.GUI
{
    /// <summary>
    /// Raised with the input that closed the GUI.
    /// </summary>
    public delegate void GuiCloseDelegate(GameInput e);
}
