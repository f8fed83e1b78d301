/*
 * Pairs the shop list with an info rect that reads from the list, and forwards input to the list.
 * If no shop owner has been set, Render uses the merchant and draws the children with that
 * character's dialog box palette. Closing pops the music.
 */
using Franca;
using RalsaFen.Dialogue;
using RalsaFen.Sprites;

namespace RalsaFen.GUI
{
    public class ShopWindow : Window
    {
        private ShopRectMain main;
        private ShopRectInfo info;
        public Scenes.Character ShopOwner;
        
        public ShopWindow()
        {
            AddChild(main = new ShopRectMain() );
            AddChild(info = new ShopRectInfo(main) );
        }
        public override void Reset()
        {
            main.Reset();
            info.Reset();
        }
        public override void Move(InputDirection dir, GameInput e)
        {
            main.Move(dir, e);
        }
        public override void Accept(GameInput e)
        {
            main.Accept(e);
        }
        // hijack base.Render to get palette for dialogbox
        public override void Render(SpriteBatch batch, Palette pal, int x, int y)
        {
            // The owner is passed to the list every frame because the list's Render draws the
            // owner's portrait.
            ShopOwner = ShopOwner ?? Scenes.Character.GetCharacter("merchant");
            main.ShopOwner = ShopOwner;
            base.Render(batch, ShopOwner.DialogBoxPal, x, y);
        }
        public override bool TryClose(GameInput e)
        {
            Audio.PopMusicTo(MusicTag.Super);
            return base.TryClose(e);
        }
    }
}
