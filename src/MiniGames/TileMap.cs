/*
 * Wraps a map so a mini game can draw it at an offset and read or edit its tiles. The MapInstance
 * and its renderer are created on first use, once the parent map reports Loaded. Until then, reads
 * give zero or null and tile edits do nothing. Clone shares the parent map but starts with no
 * instance of its own.
 */
using Franca;
using RalsaFen.Maps;

namespace RalsaFen.MiniGames {
    public class TileMap {
        private Map parent;
        private MapInstance instance;
        /// <summary>
        /// Returns null while the parent is not loaded and retries on each access; the renderer is
        /// created together with the instance.
        /// </summary>
        private MapInstance map {
            get {
                if(instance == null) {
                    if(!parent.Loaded) {
                        return null;
                    }
                    instance = parent.MakeInstance(PlayerType.Yuzu);
                    renderer = new GameRenderer() {
                        Map = instance
                    };
                }
                return instance;
            }
        }

        private GameRenderer renderer;

        public TileMap(Map map) {
            parent = map;
        }

        public TileMap Clone() {
            return new TileMap(parent);
        }

        public void Draw(MiniGame game, int x, int y) {
            if(map == null) {
                return;
            }

            // Clamping is disabled first so the negated offset is applied to the camera as given.
            renderer.Camera.Clamp = false;
            renderer.UpdateCamera(-x, -y);
            renderer.Render(game.GetBatch(SpriteBatchState.Inactive), null, null, false, false, false, false);
            // Requested again after rendering so that the batch is left in its Inactive state.
            game.GetBatch(SpriteBatchState.Inactive);
        }

        public void GetTile(int x, int y, string layerName, out string tilesetName, out int tileID) {
            var m = map;
            if(m == null) {
                tilesetName = null;
                tileID = 0;
                return;
            }
            m.GetTile(x, y, layerName, out tilesetName, out tileID);
        }

        public void SetTile(int x, int y, string layerName, string tilesetName, int tileID) {
            var m = map;
            if(m == null) {
                return;
            }
            m.SetTile(x, y, layerName, tilesetName, tileID);
        }

        public void RemoveTile(int x, int y, string layerName = null) {
            var m = map;
            if(m == null) {
                return;
            }
            // Removing a tile writes a tile with the default TileID, through the overload that
            // takes the layer name first.
            m.SetTile(layerName, x, y, new MapTile(default(TileID)));
        }

        public void ShowLayer(string layerName) {
            map.MakeActiveLayer(layerName);
        }

        public void HideLayer(string layerName) {
            map.RemoveActiveLayer(layerName);
        }

        /// <summary>
        /// When no instance exists yet, reading map tries to create one, so this returns 0 only
        /// while the parent is unloaded.
        /// </summary>
        public int Width {
            get {
                if(instance == null) {
                    if(map == null) {
                        return 0;
                    }
                    return map.Width;
                }
                return instance.Width;
            }
        }

        public int Height {
            get {
                if(instance == null) {
                    if(map == null) {
                        return 0;
                    }
                    return map.Height;
                }
                return instance.Height;
            }
        }
    }
}
