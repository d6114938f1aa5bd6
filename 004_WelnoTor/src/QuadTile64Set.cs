namespace WelnoTor
{
    //tiles of a quad tree laid over treeBox
    //the first level's quadrant is in bits 60-61, each further level two bits lower, then the marker bit
    //quadrant digits as in convertMM2OSM: bit 0 is x (east), bit 1 is y, counted from the top of the box
    public partial struct QuadTile64
    {
        public static QuadTile64 getSet(Box2D treeBox, Point2D pos, int level)
        {
            QuadTile64 tile = new QuadTile64();
            double xMin = treeBox.XMin;
            double yMax = treeBox.YMax;
            double w = treeBox.Width;
            double h = treeBox.Height;

            for (int l = 0; l < level; l++)
            {
                ulong quadrant = 0UL;
                w /= 2.0;
                h /= 2.0;
                if (pos.X >= xMin + w)
                {
                    quadrant |= 1UL;
                    xMin += w;
                }
                if (pos.Y < yMax - h)
                {
                    quadrant |= 2UL;
                    yMax -= h;
                }
                tile.handle |= quadrant << (60 - 2 * l);
            }
            tile.handle |= 1UL << (60 - 2 * level);
            return tile;
        }

        public static Box2D getBBox(Box2D treeBox, QuadTile64 tile)
        {
            int marker = 0;
            while (((tile.handle >> marker) & 1UL) == 0UL)
            {
                marker++;
            }
            int level = (60 - marker) / 2;
            long x = 0, y = 0;
            for (int l = 0; l < level; l++)
            {
                ulong quadrant = (tile.handle >> (60 - 2 * l)) & 3UL;
                x = x * 2 + (long)(quadrant & 1UL);
                y = y * 2 + (long)(quadrant >> 1);
            }
            double w = treeBox.Width / (1L << level);
            double h = treeBox.Height / (1L << level);
            return new Box2D(new Point2D(treeBox.XMin + x * w, treeBox.YMax - (y + 1) * h),
                new Point2D(treeBox.XMin + (x + 1) * w, treeBox.YMax - y * h));
        }
    }
}
