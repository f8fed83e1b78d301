namespace RalsaFen.MiniGames {
    public partial class SpritePacker {
        /// <summary>
        /// Forgets the named sprite and frees its slot in its row, so the space can be packed
        /// again. An unknown name does nothing.
        /// </summary>
        public void Delete(string name) {
            if(!regions.TryGetValue(name, out var region)) {
                return;
            }
            regions.Remove(name);
            if(rows.TryGetValue(region.Rect.Height, out var row)) {
                row.Rects.Remove(region.Rect);
            }
        }
    }
}
