/*
 * Carries one tile's data as read from a tileset: its ID, image file and size, property and
 * animation JSON, and type name. The constructors differ only in whether the image name and size
 * are supplied.
 */
namespace RalsaFen.Maps
{
    public readonly struct TiledTileEntry
    {
        public readonly int ID;
        public readonly JVal Props;
        public readonly JVal Animation;
        public readonly string Image;
        /// <summary>
        /// Declared before ImageWidth, but the full constructor takes width first and then height.
        /// </summary>
        public readonly int ImageHeight;
        public readonly int ImageWidth;
        public readonly string Type;

        /// <summary>
        /// This constructor stores type as given, and it leaves Image null and
        /// the sizes 0.
        /// </summary>
        public TiledTileEntry(int id, JVal props, JVal animation, string type = null)
        {
            ID = id;
            Props = props;
            Animation = animation;
            Image = null;
            Type = type;
            ImageWidth = ImageHeight = 0;
        }

        public TiledTileEntry(int id, string image, int width, int height, JVal props, JVal animation, string type = null)
        {
            ID = id;
            Image = image;
            ImageWidth = width;
            ImageHeight = height;
            Type = type;
            Props = props;
            Animation = animation;
        }
    }
}
