/*
 * Callback for opening a GUI; it receives a Menu argument.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Particles;
using RalsaFen.Sprites;
using RalsaFen.Steam;

namespace RalsaFen.GUI
{
    public delegate void GuiOpenDelegate(Menu menu);
}
