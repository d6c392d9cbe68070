/*
 * Enumerates k-element combinations and uses them to build candidate cell sets for Nurikae on a
 * board stored as a flat array indexed x + PUYO_X * y. The GetNurikaePattern overloads and the
 * 2-color variant collect flat positions and pass them to Enumerate. The 5-color variant instead
 * recolors cells directly in a copy of the board, recording each change in
 * ResultView.NurikaePuyoColors. NurikaeCheck decides which color values may be recolored,
 * consulting LayerService.DispStatesNurikae for values 8 and 9. Every result is lazy, so no
 * combination is computed until the caller iterates.
 */
using Android.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// 組み合わせ
    /// </summary>
    public static class Combination
    {
        /// <summary>
        /// 列挙
        /// </summary>
        public static IEnumerable<T[]> Enumerate<T>(IEnumerable<T> items, int k, bool withRepetition)
        {
            // Base case: each item becomes its own one-element array; callers need k of at least
            // 1, and an empty items sequence yields nothing.
            if (k == 1)
            {
                foreach (var item in items)
                    yield return new[] { item };
            }
            else
            {
                // The enumerator is disposed when iteration finishes or the caller stops early.
                using var iter = items.GetEnumerator();

                while (iter.MoveNext())
                {
                    var item = iter.Current;
                    var leftside = new[] { item };
                    // Without repetition, rest is everything after the current item, so [0,1,2]
                    // with k=2 yields [0,1], [0,2], [1,2]; with repetition rest is the full
                    // sequence, so [0,1] gives [0,0], [0,1], [1,0], [1,1]. ToList fixes the tail
                    // once instead of rerunning SkipWhile on every deeper pass.
                    var rest = withRepetition ? items : items.SkipWhile(e => !e.Equals(item)).Skip(1).ToList();

                    // Each deeper level prepends its item, producing arrays in the input's order;
                    // the count grows as n choose k.
                    foreach (var rightside in Enumerate(rest, k - 1, withRepetition))
                        yield return leftside.Concat(rightside).ToArray();
                }
            }
        }

        /// <summary>
        /// Neshiパターン取得
        /// </summary>
        /// <param name="NurikaeNum">残りぬりかえ数</param>
        /// <returns></returns>
        public static IEnumerable<int[]> GetNurikaePattern(int NurikaeNum)
        {
            int intCols = PuyoInfo.PUYO_X;
            int intRows = PuyoInfo.PUYO_Y;
            // Every cell index from 0 to PUYO_X*PUYO_Y-1 is a candidate regardless of its color.
            int[] NurikaePositions = Enumerable.Range(0, intCols * intRows).ToArray();
            return Enumerate(NurikaePositions, NurikaeNum, false);
        }

        /// <summary>
        /// Neshiパターン取得
        /// </summary>
        /// <param name="NurikaeNum">残りぬりかえ数</param>
        /// <returns></returns>
        public static IEnumerable<int[]> GetNurikaePattern(PuyoNode node, int NurikaeNum)
        {
            IEnumerable<int[]> val = null;
            try
            {
                List<int> NurikaePositions = new List<int>();

                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    for (int y = 0; y < PuyoInfo.PUYO_Y; y++)
                    {
                        // A cell qualifies when it can be recolored and isn't already the current
                        // target color.
                        if (NurikaeCheck(node.NowPuyoColor[x + (PuyoInfo.PUYO_X * y)]) && node.NowPuyoColor[x + (PuyoInfo.PUYO_X * y)] != ResultView.NurikaePuyoColor)
                        {
                            // The string's first two characters are single digits for X and Y, so
                            // "34" becomes 3 + 4*PUYO_X; shorter strings are skipped.
                            string NowPoint = node.NowPointPuyoColor[x + (PuyoInfo.PUYO_X * y)];
                            if (NowPoint.Length > 1)
                            {
                                int PointX = int.Parse(NowPoint[0].ToString());
                                int PointY = int.Parse(NowPoint[1].ToString());
                                NurikaePositions.Add(PointX + PointY * PuyoInfo.PUYO_X);
                            }
                        }
                    }
                }

                // Enumerate is lazy, so an exception raised while iterating surfaces at the caller
                // rather than in this catch.
                val = Combination.Enumerate(NurikaePositions, NurikaeNum, false);
            }
            catch (Exception e)
            {
                Log.Debug("ぷよっと解析くん GetNurikaePattern", e.Message);
            }
            // Stays null only when building the candidate list throws.
            return val;
        }

        /// <summary>
        /// Neshiパターン取得5色ばん
        /// </summary>
        /// <param name="NurikaeNum">残りぬりかえ数</param>
        /// <returns></returns>
        public static int[] GetNurikaePattern_5colors(int[] PuyoColor, int NurikaeNum)
        {
            // The copy gets modified in place; PuyoColor itself isn't written.
            int[] Patterns = new int[PuyoInfo.PUYO_XY];

            try
            {
                //コピー
                Array.Copy(PuyoColor, Patterns, PuyoColor.Length);

                //次のぬりかえ色に置き換え
                int Count = 0;
                // Used only for GetPuyoDelteNum, which sizes the connected group at a cell.
                PuyoNode NurikaeNode = new PuyoNode();
                int OldPuyoColor;
                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    for (int y = 0; y < PuyoInfo.PUYO_Y; y++)
                    {
                        // First pass: around each cell already in the target color, neighbors
                        // above, below, left and right are tried in that order.
                        if (NurikaeCheck(Patterns[x + (PuyoInfo.PUYO_X * y)]) && Patterns[x + (PuyoInfo.PUYO_X * y)] == ResultView.NurikaePuyoColor)
                        {
                            if (y - 1 >= 0 && Patterns[x + PuyoInfo.PUYO_X * (y - 1)] != ResultView.NurikaePuyoColor && NurikaeCheck(Patterns[x + PuyoInfo.PUYO_X * (y - 1)]))
                            {
                                OldPuyoColor = Patterns[x + PuyoInfo.PUYO_X * (y - 1)];
                                Patterns[x + PuyoInfo.PUYO_X * (y - 1)] = ResultView.NurikaePuyoColor;
                                // A tentative recolor is undone when it would make a group of
                                // PUYO_DEL_NUM or more; otherwise it stays and is also written to
                                // the static ResultView.NurikaePuyoColors.
                                if (NurikaeNode.GetPuyoDelteNum(x, y - 1, 0, Patterns, x + (y - 1) * PuyoInfo.PUYO_X) >= PuyoNode.PUYO_DEL_NUM)
                                {
                                    Patterns[x + PuyoInfo.PUYO_X * (y - 1)] = OldPuyoColor;
                                }
                                else
                                {
                                    Count++;
                                    ResultView.NurikaePuyoColors[x + PuyoInfo.PUYO_X * (y - 1)] = ResultView.NurikaePuyoColor;
                                    // Count spans both passes, so with NurikaeNum 2 the method
                                    // returns right after the second recolor it keeps; a
                                    // NurikaeNum of 0 or less returns after the first.
                                    if (Count >= NurikaeNum)
                                    {
                                        return Patterns;
                                    }
                                }
                            }
                            if (y + 1 < PuyoInfo.PUYO_Y && Patterns[x + PuyoInfo.PUYO_X * (y + 1)] != ResultView.NurikaePuyoColor && NurikaeCheck(Patterns[x + PuyoInfo.PUYO_X * (y + 1)]))
                            {
                                OldPuyoColor = Patterns[x + PuyoInfo.PUYO_X * (y + 1)];
                                Patterns[x + PuyoInfo.PUYO_X * (y + 1)] = ResultView.NurikaePuyoColor;
                                if (NurikaeNode.GetPuyoDelteNum(x, y + 1, 0, Patterns, x + (y + 1) * PuyoInfo.PUYO_X) >= PuyoNode.PUYO_DEL_NUM)
                                {
                                    Patterns[x + PuyoInfo.PUYO_X * (y + 1)] = OldPuyoColor;
                                }
                                else
                                {
                                    Count++;
                                    ResultView.NurikaePuyoColors[x + PuyoInfo.PUYO_X * (y + 1)] = ResultView.NurikaePuyoColor;
                                    if (Count >= NurikaeNum)
                                    {
                                        return Patterns;
                                    }
                                }
                            }
                            if (x - 1 >= 0 && Patterns[x - 1 + PuyoInfo.PUYO_X * y] != ResultView.NurikaePuyoColor && NurikaeCheck(Patterns[x - 1 + PuyoInfo.PUYO_X * y]))
                            {
                                OldPuyoColor = Patterns[x - 1 + PuyoInfo.PUYO_X * y];
                                Patterns[x - 1 + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                                if (NurikaeNode.GetPuyoDelteNum(x - 1, y, 0, Patterns, x - 1 + y * PuyoInfo.PUYO_X) >= PuyoNode.PUYO_DEL_NUM)
                                {
                                    Patterns[x - 1 + PuyoInfo.PUYO_X * y] = OldPuyoColor;
                                }
                                else
                                {
                                    Count++;
                                    ResultView.NurikaePuyoColors[x - 1 + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                                    if (Count >= NurikaeNum)
                                    {
                                        return Patterns;
                                    }
                                }
                            }
                            if (x + 1 < PuyoInfo.PUYO_X && Patterns[x + 1 + PuyoInfo.PUYO_X * y] != ResultView.NurikaePuyoColor && NurikaeCheck(Patterns[x + 1 + PuyoInfo.PUYO_X * y]))
                            {
                                OldPuyoColor = Patterns[x + 1 + PuyoInfo.PUYO_X * y];
                                Patterns[x + 1 + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                                if (NurikaeNode.GetPuyoDelteNum(x + 1, y, 0, Patterns, x + 1 + y * PuyoInfo.PUYO_X) >= PuyoNode.PUYO_DEL_NUM)
                                {
                                    Patterns[x + 1 + PuyoInfo.PUYO_X * y] = OldPuyoColor;
                                }
                                else
                                {
                                    Count++;
                                    ResultView.NurikaePuyoColors[x + 1 + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                                    if (Count >= NurikaeNum)
                                    {
                                        return Patterns;
                                    }
                                }
                            }
                        }
                    }
                }

                // 置き換えられていない色を置き換え
                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    // Second pass: any remaining recolorable cell is tried, scanning column by
                    // column, and earlier changes in the same scan affect later group counts.
                    for (int y = 0; y < PuyoInfo.PUYO_Y; y++)
                    {
                        if (NurikaeCheck(Patterns[x + PuyoInfo.PUYO_X * y]) && Patterns[x + PuyoInfo.PUYO_X * y] != ResultView.NurikaePuyoColor)
                        {
                            OldPuyoColor = Patterns[x + PuyoInfo.PUYO_X * y];
                            Patterns[x + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                            if (NurikaeNode.GetPuyoDelteNum(x, y, 0, Patterns, x + y * PuyoInfo.PUYO_X) >= PuyoNode.PUYO_DEL_NUM)
                            {
                                Patterns[x + PuyoInfo.PUYO_X * y] = OldPuyoColor;
                            }
                            else
                            {
                                Count++;
                                ResultView.NurikaePuyoColors[x + PuyoInfo.PUYO_X * y] = ResultView.NurikaePuyoColor;
                                if (Count >= NurikaeNum)
                                {
                                    return Patterns;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("ぷよっと解析くん GetNurikaePattern_5colors", e.Message);
            }
            // Reached when fewer than NurikaeNum recolors were possible or something threw; the
            // copy is returned in whatever state it reached.
            return Patterns;
        }

        /// <summary>
        /// Neshiパターン取得
        /// </summary>
        /// <param name="NurikaeNum">残りぬりかえ数</param>
        /// <returns></returns>
        public static IEnumerable<int[]> GetNurikaePattern_2color(PuyoNode node, int NurikaeNum)
        {
            IEnumerable<int[]> val = null;
            try
            {
                List<int> NurikaePositions = new List<int>();

                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    for (int y = 0; y < PuyoInfo.PUYO_Y; y++)
                    {
                        // The color is taken from LastPuyoColor but the coordinates from
                        // NowPointPuyoColor.
                        if (NurikaeCheck(node.LastPuyoColor[x + (PuyoInfo.PUYO_X * y)]) && node.LastPuyoColor[x + (PuyoInfo.PUYO_X * y)] != ResultView.NurikaePuyoColor) //次のぬりかえ色以外
                        {
                            string NowPoint = node.NowPointPuyoColor[x + (PuyoInfo.PUYO_X * y)];
                            if (NowPoint.Length > 1)
                            {
                                int PointX = int.Parse(NowPoint[0].ToString());
                                int PointY = int.Parse(NowPoint[1].ToString());
                                // A cell is added only when at least one orthogonal neighbor has
                                // non-null PuyoRensaInfo; the else-if chain adds each cell at most
                                // once.
                                if (y - 1 >= 0 && node.PuyoRensaInfo[x + (PuyoInfo.PUYO_X * (y - 1))] != null)
                                {
                                    NurikaePositions.Add(PointX + PointY * PuyoInfo.PUYO_X);
                                }
                                else if (y + 1 < PuyoInfo.PUYO_Y && node.PuyoRensaInfo[x + (PuyoInfo.PUYO_X * (y + 1))] != null)
                                {
                                    NurikaePositions.Add(PointX + PointY * PuyoInfo.PUYO_X);
                                }
                                else if (x - 1 >= 0 && node.PuyoRensaInfo[x - 1 + (PuyoInfo.PUYO_X * y)] != null)
                                {
                                    NurikaePositions.Add(PointX + PointY * PuyoInfo.PUYO_X);
                                }
                                else if (x + 1 < PuyoInfo.PUYO_X && node.PuyoRensaInfo[x + 1 + (PuyoInfo.PUYO_X * y)] != null)
                                {
                                    NurikaePositions.Add(PointX + PointY * PuyoInfo.PUYO_X);
                                }
                            }
                        }
                    }
                }

                // With 3 candidates and NurikaeNum 5, k becomes 3 and exactly one combination
                // results; with no candidates, k becomes 0 over an empty list, which yields
                // nothing.
                if (NurikaePositions.Count < NurikaeNum)
                {
                    NurikaeNum = NurikaePositions.Count;
                }

                val = Combination.Enumerate(NurikaePositions, NurikaeNum, false);
            }
            catch (Exception e)
            {
                Log.Debug("ぷよっと解析くん GetNurikaePattern_2color", e.Message);
            }
            return val;
        }

        /// <summary>
        /// ぬりかえ可能な色かチェック
        /// </summary>
        /// <param name="PuyoColor"></param>
        /// <returns>true:ぬりかえ可能　false:ぬりかえ不可</returns>
        public static bool NurikaeCheck(int PuyoColor)
        {
            bool blCheck = false;

            try
            {
                // 0 is never recolorable; 8 and 9 are only when their display flag is set; every
                // other value is.
                if (PuyoColor == 0)//黒のとき
                {
                    return blCheck;
                }
                else if (PuyoColor == 8 && !LayerService.DispStatesNurikae[8])//固ぷよのとき
                {
                    return blCheck;
                }
                else if (PuyoColor == 9 && !LayerService.DispStatesNurikae[9])//鉄ぷよのとき
                {
                    return blCheck;
                }
                blCheck = true;
            }
            catch (Exception e)
            {
                // If reading the flags throws, the method logs and returns false.
                Log.Debug("ぷよっと解析くん NurikaeCheck", e.Message);
            }

            return blCheck;
        }
    }
}
