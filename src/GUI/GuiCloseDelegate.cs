/*
 * Callback for closing a GUI; it receives a GameInput argument.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using RalsaFen.Steam;

namespace RalsaFen.GUI
{
    public delegate void GuiCloseDelegate(GameInput e);
}
