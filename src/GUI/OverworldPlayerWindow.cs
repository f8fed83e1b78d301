/*
 * Draws the player, and an optional minion, inside a borderless 3x3 window, with a drop shadow
 * under the player. Update animates the player and slides a horizontal offset. When a minion is
 * present, the player and minion separate by 16 pixels to either side, and the player's mirroring
 * decides which side. A single shared instance is created on first access to Instance.
 */
using Franca;
using RalsaFen.Entities;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class OverworldPlayerWindow : Window
    {
        private static OverworldPlayerWindow _instance;
        public static OverworldPlayerWindow Instance
        {
            get
            {
                return _instance ?? ( _instance = new OverworldPlayerWindow() );
            }
        }
        public Player Player { get; set; }
        public Entity Minion { get; set; }
        private WindowRect Border;
        private AnimState dropshadowAnimState;
        /// <summary>
        /// -32768 marks the offset as unset, so the first update jumps straight to its target
        /// instead of sliding there.
        /// </summary>
        private double playerOffset = -32768;
        public OverworldPlayerWindow()
        {
            Border = new WindowRect(0, 0, 3, 3) { Opaque = false };
            AddChild(Border);
            dropshadowAnimState = new AnimState();
        }
        public override void Update()
        {
            if (Player == null) { return; }
            Player.Animate();
            SetPlayerOffset();
        }
        public override void Reset()
        {
            Border.Reset();
            dropshadowAnimState.Reset();
        }
        public override void Render(SpriteBatch batch, Palette pal, int x, int y)
        {
            if (Player != null)
            {
                Vector2 pos = GetPlayerRenderPos(x, y, true);
                SpriteBatchExtensions.BeginPalette(batch);
                {
                    if (Minion != null)
                    {
                        Vector2 minionPos = GetPlayerRenderPos(x, y, false);
                        // The minion sits at the unshifted position minus the offset, mirroring
                        // the player, so the two move apart from a shared center.
                        minionPos = new Vector2(minionPos.X - playerOffset, minionPos.Y);
                        Minion.Render(batch, minionPos, SpriteDrawOrder.Unspecified);
                    }
                    ISpriteFrame dropShadow = Assets.Get<ISprite>(AssetType.DropshadowSprite)
                        .GetStanding(dropshadowAnimState);
                    Color dropShadowColor = Palette.DefaultPalette.ToColor(0.5);
                    // The shadow is centered on the player's position at half opacity. It is drawn
                    // before the player so the player appears over it.
                    dropShadow.Draw(batch, pos - new Vector2(dropShadow.Width / 2, dropShadow.Height / 2), dropShadowColor);
                    Player.Render(batch, pos, SpriteDrawOrder.Unspecified);
                }
                batch.End();
            }
        }
        private void SetPlayerOffset()
        {
            double destOffset = Minion != null ? ( Player.Mirror ? -16 : 16 ) : 0;
            if (playerOffset == -32768)
            {
                playerOffset = destOffset;
            }
            else
            {
                // Moves toward the target at six times the target's size per second, then clamps.
                // For example, a target of 16 at 1/60 s per frame adds 1.6 per frame and reaches
                // 16 from 0 after 10 frames. Without a minion, the offset snaps to 0.
                playerOffset += destOffset * Time.RealElapsed.TotalSeconds * 6;
                if (destOffset < 0 && playerOffset < destOffset) { playerOffset = destOffset; }
                else if (destOffset > 0 && playerOffset > destOffset) { playerOffset = destOffset; }
                else if (destOffset == 0) { playerOffset = 0; }
            }
        }
        public Vector2 GetPlayerRenderPos(int x, int y, bool withOffset)
        {
            // For example, a border 48 pixels tall puts the player at y + 48 - 8 = y + 40.
            int height = Border.Rect.Height * Core.TileSize;
            Vector2 pos = new Vector2(x, y + height - ((height - 32) / 2));
            if (withOffset)
            {
                pos = new Vector2(pos.X + playerOffset, pos.Y);
            }
            return pos;
        }
    }
}
