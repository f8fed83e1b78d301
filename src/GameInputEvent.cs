/*
 * Callback signature carrying an input event and the bound action it matched.
 */
using Franca;

namespace RalsaFen;

public delegate void GameInputDelegate(InputEvent e, BindType type);
