/*
 * Wraps a single 64-bit tile handle and converts tile identifiers between several string and
 * numeric forms. isValid checks the handle and setUInt stores it. getRoot supplies the handle
 * 1<<60 and getNull the handle zero, which isValid rejects. getHandlesFromBox walks a grid of
 * sample points across a box and gathers the distinct handles that getSet returns for them. The
 * string helpers share one layout: getMMStringFromID writes base-4 digits lowest first with a
 * marker digit at the end, the Bing, OSM and XYZ converters read that string, and convertBing2ID
 * builds the number back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelnoTor
{
    public partial struct QuadTile64
    {
        /// <summary>
        /// The whole tile state; zero is the null tile.
        /// </summary>
        private ulong handle;

        /// <summary>
        /// Valid when multiplying the handle by 4 between one and 32 times gives exactly
        /// 1&lt;&lt;62. For the root handle 1&lt;&lt;60 the first product already matches, so the
        /// loop breaks with i at 0. Zero is rejected before the loop.
        /// </summary>
        public bool isValid()
        {
            uint i;
            ulong quadrantValue;

            if (this.handle == 0UL)
            {
                return false;
            }
            
            quadrantValue = this.handle * 4UL;
            for (i = 0U; i < 32U; i++)
            {
                if (quadrantValue == 1UL << 62)
                {
                    break;
                }
                quadrantValue *= 4UL;
            }
            // i reaches 32 only when no product matched.
            return i < 32U;
        }

        public ulong getUInt()
        {
            return this.handle;
        }

        public bool setUInt(ulong handle)
        {
            this.handle = handle;
            // The handle is stored even when it fails the check; the return value only reports
            // validity.
            return this.isValid();
        }

        public static QuadTile64 getRoot()
        {
            QuadTile64 root = new QuadTile64();

            root.handle = 1UL << 60;
            return root;
        }

        public static QuadTile64 getNull()
        {
            return new QuadTile64();
        }


        /// <summary>
        /// Samples points from box.Min in steps of one tile's width and height at the given level.
        /// For a box 2.5 tiles wide, the column loop runs while i &lt; 3.5, giving four columns at
        /// offsets 0 to 3 tile widths; rows run the same way from YMin. quadTreeBBox must point to
        /// a readable Box2D for the whole call.
        /// </summary>
        public static unsafe ulong[] getHandlesFromBox(
          Box2D *quadTreeBBox,
          Box2D box,
          int level)
        {
            double x;
            int i;
            double y;
            int j;
            List<ulong> handles = new List<ulong>();
            // The tile found for the box's minimum corner sets the step size through the bbox that
            // getBBox gives for it.
            QuadTile64 minTile = getSet(*quadTreeBBox, box.Min, level);
            Box2D bbox = getBBox(*quadTreeBBox, minTile);

            j = 0;
            // x and y are reloaded from the integer counters after each step, so sample offsets
            // are whole multiples of the tile size.
            for (y = 0.0; j < box.Height / bbox.Height + 1.0; y = j)
            {
                i = 0;
                for (x = 0.0; i < box.Width / bbox.Width + 1.0; x = i)
                {
                    Point2D pos = new Point2D(box.XMin + bbox.Width * x, box.YMin + bbox.Height * y);
                    ulong tileId = getSet(*quadTreeBBox, pos, level).handle;
                    // Neighbouring samples can land in the same tile, so duplicates are dropped by
                    // a linear search, keeping first-seen order row by row from YMin.
                    if (!handles.Contains(tileId)) { handles.Add(tileId); }
                    i += 1;
                }
                j += 1;
            }
            return handles.ToArray();
        }

        /// <summary>
        /// Emits the base-4 digits of id lowest first, so the highest digit, the marker, ends up
        /// last. For 54 = 3*16 + 1*4 + 2, the digits come out 2, 1, 3, giving "213". Zero and
        /// negative ids give an empty string.
        /// </summary>
        public static string getMMStringFromID(long id)
        {
            long rest;
            string result = "";

            rest = id;
            if (id > 0)
            {
                do
                {
                    byte quadrant = (byte)(rest & 3);
                    result = result + quadrant.ToString();
                    rest /= 4;
                }
                while (rest > 0);
            }

            return result;
        }

        public static string getBingStringFromID(long id)
        {
            return convertMM2Bing(getMMStringFromID(id));
        }

        public static string getOSMStringFromID(long id)
        {
            return convertMM2OSM(getMMStringFromID(id));
        }

        /// <summary>
        /// Drops the trailing marker digit and reverses the rest so the highest quadrant comes
        /// first. "213" becomes "12", which convertBing2ID turns back into 54.
        /// </summary>
        public static string convertMM2Bing(string st)
        {
            if (st.Length == 0)
            {
                return "";
            }
            else
            {
                st = st.Remove(st.Length - 1, 1);
                char[] array = st.ToCharArray();
                Array.Reverse(array);
                return new string(array, 0, array.Length);
            }
        }

        /// <summary>
        /// Reads the digits from the one before the marker down to index 0, most significant first,
        /// doubling x and y at each step; digit 1 adds one to x, 2 adds one to y and 3 adds one to
        /// both. For "213", '1' gives x=1, y=0, then '2' gives x=2, y=1, so the result is "2/2/1".
        /// A lone marker gives "0/0/0".
        /// </summary>
        public static string convertMM2OSM(string st)
        {
            if (st.Length == 0)
            {
                return "";
            }
            else
            {
                int i;
                int level = 0;
                int y = 0;
                int x = 0;

                if (st.Length > 1)
                {
                    i = st.Length - 2;
                    if (i >= 0)
                    {
                        // Level is the digit count without the marker. It counts every character,
                        // including ones outside 0 to 3, which leave x and y unchanged.
                        level = i + 1;
                        do
                        {
                            if (st[i] == '2')
                            {
                                x *= 2;
                                y = y * 2 + 1;
                            }
                            else if (st[i] == '3')
                            {
                                x = x * 2 + 1;
                                y = y * 2 + 1;
                            }
                            else if (st[i] == '1')
                            {
                                x = x * 2 + 1;
                                y *= 2;
                            }
                            else if (st[i] == '0')
                            {
                                x *= 2;
                                y *= 2;
                            }
                            i--;
                        }
                        while (i >= 0);
                    }
                }
                return level.ToString() + "/" + x.ToString() + "/" + y.ToString();
            }
        }

        /// <summary>
        /// Performs the same walk as convertMM2OSM and returns the results through the ref
        /// arguments, counting level once per character. An empty string leaves all three arguments
        /// untouched.
        /// </summary>
        public static void convertMM2XYZ(string st, ref int x, ref int y, ref int level)
        {
            if (st.Length != 0)
            {
                level = 0;
                x = 0;
                y = 0;
                if (st.Length > 1)
                {
                    int i = st.Length - 2;
                    if (i >= 0)
                    {
                        do
                        {
                            if (st[i] == '2')
                            {
                                x *= 2;
                                y = y * 2 + 1;
                            }
                            else if (st[i] == '3')
                            {
                                x = x * 2 + 1;
                                y = y * 2 + 1;
                            }
                            else if (st[i] == '1')
                            {
                                x = x * 2 + 1;
                                y *= 2;
                            }
                            else if (st[i] == '0')
                            {
                                x *= 2;
                                y *= 2;
                            }
                            level++;
                            i--;
                        }
                        while (i >= 0);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the marker digit 3 and appends one base-4 digit per character. For example,
        /// "12" gives 54. A string longer than 30 characters, which would overflow the long, or any
        /// character outside 0 to 3, yields 3, the bare marker.
        /// </summary>
        public static long convertBing2ID(string st)
        {
            long mm = 3L;
            if (st.Length <= 30)
            {
                for (int i = 0; i < st.Length; i++)
                {
                    mm *= 4L;
                    if (st[i] != '0')
                    {
                        if (st[i] == '1')
                        {
                            mm++;
                        }
                        else if (st[i] == '2')
                        {
                            mm += 2L;
                        }
                        else
                        {
                            if (st[i] != '3')
                            {
                                return 3L;
                            }
                            mm += 3L;
                        }
                    }
                }
            }
            return mm;
        }
    }
}
