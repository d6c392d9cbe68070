/*
 * Turns a phone screenshot into a grid of game-piece codes. It first derives sample points: an
 * 8-by-6 field and one row of eight upcoming pieces, each placed from a recognition rectangle. For
 * each point it reads a few nearby pixels chosen for the active skin (LayerService.strPuyoShurui)
 * and converts them to hue and saturation. A skin-specific classifier then returns a PuyoType
 * code; when no special kind matches, it falls back to a circular average of the hues. A call with
 * mode false records a per-cell hue fingerprint in static arrays, and a later call with mode true
 * adds 100 to every cell whose fingerprint changed. Separate single-pixel probes detect special,
 * dark and chance screens, and GetColorFromPuyoType turns codes into display colours.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// Every instance method here keeps its state only in the static fields below. All instances
    /// therefore share the mode flags and the recorded hue fingerprints, and one baseline call
    /// affects comparisons made through any instance.
    /// </summary>
    public class PuyoInfo
    {
        /// <summary>
        /// Cells are stored row by row with PUYO_X columns per row, so a cell's index is column +
        /// PUYO_X * row. PUYO_XY must stay equal to PUYO_X * PUYO_Y, because the arrays are sized
        /// by it and the loops run over both factors.
        /// </summary>
        public const int PUYO_X = 8;
        public const int PUYO_Y = 6;
        public const int PUYO_XY = 48;
        /// <summary>
        /// Used in two ways: as the grey-level cutoff when scanning for occupied cells in chance
        /// mode, and as a lower channel bound in the special-mode and dark-mode colour ranges.
        /// Changing it moves both tests at once.
        /// </summary>
        public const int THRESH = 170;
        public static bool blSpecialMode = false;
        public static bool blDarkMode = false;
        /// <summary>
        /// When true, PuyoColorDetermination marks empty cells from a column scan before
        /// classifying anything. NextPuyoColorDetermination then skips its work and returns an
        /// all-NONE row.
        /// </summary>
        public static bool blChanceMode = false;
        /// <summary>
        /// Holds the hue fingerprint per field cell from the last call made with mode false. Calls
        /// with mode true compare against it but never overwrite it, so the baseline stays fixed
        /// until the next mode-false call.
        /// </summary>
        private static double[] dblPuyoHue = new double[PUYO_XY];
        /// <summary>
        /// The same kind of baseline as dblPuyoHue, kept for the eight cells of the next row.
        /// </summary>
        private static double[] dblNextPuyoHue = new double[PUYO_X];

        /// <summary>
        /// The classifiers return these values cast to int. NONE (0) covers both empty cells and
        /// samples that match no range. The colours run from 1 to 5 and the special kinds from 6 to
        /// 10.
        /// </summary>
        public enum PuyoType
        {
            NONE = 0,
            RED,
            BLUE,
            GREEN,
            YELLOW,
            VIOLET,
            HEART,
            CLYSTAL,
            OJAMA,
            KATA,
            OJAMA_TMP,

            /// <summary>
            /// Each chance value is its base colour plus 100; for example RED (1) becomes 101. This
            /// matches the "+= 100" that the determination methods apply to cells whose fingerprint
            /// changed since the baseline.
            /// </summary>
            RED_CHANCE = 101,
            BLUE_CHANCE,
            GREEN_CHANCE,
            YELLOW_CHANCE,
            VIOLET_CHANCE,
        };

        /// <summary>
        /// フィールドぷよ座標決定
        /// </summary>
        /// <param name="rect">フィールド認識枠</param>
        public static Point[] PuyoPosiDetermination(Rect rect)
        {
            // Returns the centre of each of the 48 field cells in screen pixels, computed from the
            // field rectangle alone.
            Point[] PuyoPoints = new Point[PUYO_XY];
            double heigth = rect.Bottom - rect.Top;
            double widthnOffset = (rect.Right - rect.Left) / (double)PUYO_X;
            // Before the rows are divided, a band of 58/762 of the frame height is skipped at the
            // top. Worked example: a rectangle 800 wide and 762 high gives a column pitch of 100,
            // a top band of 58 and a row pitch of (762 - 58) / 6 ≈ 117.33.
            double heigthOffset = heigth * 58 / (double)762;
            double heigthnOffset = (heigth - heigthOffset) / (double)PUYO_Y;

            for (int j = 0; j < PUYO_X; j++)
            {
                for (int i = 0; i < PUYO_Y; i++)
                {
                    //8x6
                    PuyoPoints[j + (PUYO_X * i)] = new Point((int)(rect.Left + (widthnOffset / 2) + widthnOffset * (double)j),
                        (int)(rect.Top + (heigthOffset) + (heigthnOffset / 2) + heigthnOffset * (double)i));
                }
            }
            return PuyoPoints;
        }

        /// <summary>
        /// ネクストぷよ座標決定
        /// </summary>
        /// <param name="rect">ネクスト認識枠</param>
        public static Point[] NextPuyoPosiDetermination(Rect rect)
        {
            // The next row uses the same column pitch as the field but a single y value. That y is
            // half of the same 58/762 band, so for a height of 762 every point lies at Top + 29.
            Point[] PuyoPoints = new Point[PUYO_X];
            double heigth = rect.Bottom - rect.Top;
            double widthnOffset = (rect.Right - rect.Left) / (double)PUYO_X;
            double heigthOffset = heigth * 58 / (double)762;

            for (int j = 0; j < PUYO_X; j++)
            {
                //8x1
                PuyoPoints[j] = new Point((int)(rect.Left + (widthnOffset / 2) + widthnOffset * (double)j),
                    (int)(rect.Top + (heigthOffset / 2)));
            }
            return PuyoPoints;
        }

        /// <summary>
        /// フィールドぷよ色読取
        /// </summary>
        /// <param name="bitmap"></param>
        public int[] PuyoColorDetermination(Bitmap bitmap, Point[] PuyoPoints, bool mode)
        {
            // Both result arrays are created fresh on every call. ResultView.ChancePuyoColors
            // keeps its unflagged type only for cells that changed during a mode-true call, and
            // holds 0 everywhere else.
            int[] PuyoColors = new int[PUYO_XY];
            ResultView.ChancePuyoColors = new int[PuyoInfo.PUYO_XY];

            // Index 9 is column 1 of row 1, so these differences are exactly one column pitch and
            // one row pitch. Every sample-point offset below is scaled from them, for example dx =
            // 100 and dy = 117 in the earlier example.
            int dx = PuyoPoints[9].X - PuyoPoints[0].X;
            int dy = PuyoPoints[9].Y - PuyoPoints[0].Y;

            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            // The bitmap is copied once into ARGB ints laid out row by row, so pixel (x, y) is at
            // x + y * bitmapWidth. Every sample point must fall inside the bitmap; an index past
            // either end of the buffer throws IndexOutOfRangeException.
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            int[] ChanceModePuyo = null;

            // The occupancy map is built only in chance mode. The test below checks blChanceMode
            // first, so the null array is never indexed in any other mode.
            if (PuyoInfo.blChanceMode)
            {
                ChanceModePuyo = GetChanceModePuyo(bitmap, PuyoPoints);
            }

            for (int j = 0; j < PUYO_X; j++)
            {
                for (int i = 0; i < PUYO_Y; i++)
                {
                    // Cells the column scan marked empty become NONE straight away. They take no
                    // samples, so their boost flag and their hue baseline or comparison are left
                    // untouched on this call.
                    if (PuyoInfo.blChanceMode && ChanceModePuyo[j + (PuyoInfo.PUYO_X * i)] == 0)
                    {
                        PuyoColors[j + (PuyoInfo.PUYO_X * i)] = (int)PuyoType.NONE;
                        continue;
                    }
                    int px = PuyoPoints[j + (PuyoInfo.PUYO_X * i)].X;
                    int py = PuyoPoints[j + (PuyoInfo.PUYO_X * i)].Y;

                    Point[] pix = null;
                    int[] usePix = null;

                    //point to color
                    pix = GetColorPixelPoints(px, py, dx, dy, "0:共通");
                    int[] pixCommon = null;

                    // Six common sample points are read for every skin: the centre, four points a
                    // quarter pitch away diagonally, and one a quarter pitch above the centre.
                    if (pix != null)
                    {
                        pixCommon = new int[pix.Length];
                        for (int w = 0; w < pix.Length; w++)
                        {
                            pixCommon[w] = pixels[pix[w].X + (pix[w].Y * bitmapWidth)];
                        }
                    }

                    // This second set of points depends on the skin key. An unrecognised key makes
                    // GetColorPixelPoints return null, and usePix then stays null.
                    pix = GetColorPixelPoints(px, py, dx, dy, LayerService.strPuyoShurui);
                    usePix = null;

                    if (pix != null)
                    {
                        usePix = new int[pix.Length];
                        for (int w = 0; w < pix.Length; w++)
                        {
                            usePix[w] = pixels[pix[w].X + (pix[w].Y * bitmapWidth)];
                        }
                    }

                    // Four points along the lower edge of the cell are read for every skin so that
                    // the boost test can run.
                    pix = GetColorPixelPoints(px, py, dx, dy, "99:BoostPuyo");
                    int[] bstPix = null;

                    if (pix != null)
                    {
                        bstPix = new int[pix.Length];
                        for (int w = 0; w < pix.Length; w++)
                        {
                            bstPix[w] = pixels[pix[w].X + (pix[w].Y * bitmapWidth)];
                        }
                    }

                    // The boost flag is stored for every cell and every skin, but only the "1:グミ"
                    // classifier takes it as input.
                    ResultView.BoostPuyoPoints[j + (PuyoInfo.PUYO_X * i)] = GetBoostPuyoPoints(bstPix);

                    // The value -1 survives whenever a classifier settles on a special kind
                    // without reaching its hue fallback. Such cells therefore always compare equal
                    // to a baseline that was also special.
                    double PuyoHue = -1;
                    // For the field, the six common points are passed first, so the classifiers
                    // take their HueList.Count == 6 branch. The four skin points become their
                    // second list.
                    switch (LayerService.strPuyoShurui)
                    {
                        case "1:グミ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Gumi(pixCommon, usePix, ResultView.BoostPuyoPoints[j + (PuyoInfo.PUYO_X * i)], ref PuyoHue);
                            break;

                        case "2:アクア":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Aqua(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "3:フィーバー":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Fever(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "4:クラシック":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Classic(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "5:イロガエ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Irogae(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "6:ぱすてる":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Pastel(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "7:モロ星人":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_MoroSeijin(pixCommon, usePix, ref PuyoHue);
                            break;

                        case "8:キューブ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Cube(pixCommon, usePix, ref PuyoHue);
                            break;

                        // With no known skin key, only the six common points are classified, by
                        // GetPuyoType.
                        default:
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType(pixCommon, ref PuyoHue);
                            break;
                    }

                    // With mode true, a cell is flagged only when its fingerprint differs exactly
                    // from the stored baseline. The fingerprint is a sum of hues and saturations,
                    // so any change in the sampled pixels usually flags the cell.
                    if (mode == true)
                    {
                        if (dblPuyoHue[j + (PuyoInfo.PUYO_X * i)] != PuyoHue)
                        {
                            ResultView.ChancePuyoColors[j + (PuyoInfo.PUYO_X * i)] = PuyoColors[j + (PuyoInfo.PUYO_X * i)];
                            // Worked example: a cell read as BLUE (2) whose fingerprint changed
                            // becomes 102, which is BLUE_CHANCE. ResultView.ChancePuyoColors keeps
                            // the plain 2.
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] += 100;
                        }
                    }
                    else
                    {
                        // With mode false, nothing is flagged and the fingerprint becomes the new
                        // baseline for later comparisons.
                        dblPuyoHue[j + (PuyoInfo.PUYO_X * i)] = PuyoHue;
                    }
                }
            }

            return PuyoColors;
        }

        /// <summary>
        /// フィールドぷよ色取得位置
        /// </summary>
        /// <param name="x">基準座標</param>
        /// <param name="y"></param>
        public static Point[] GetColorPixelPoints(int x, int y, int width, int height, string strPuyoShurui)
        {
            Point[] Points = null;

            // Offsets are fractions of one cell pitch in integer arithmetic, taken around the
            // centre (x, y). Worked example with width 100 and height 117: width / 4 = 25 and
            // height / 4 = 29, so the common set is (x,y), (x±25, y±29) and (x, y-29). The
            // returned order matters, because the classifiers test fixed indices such as
            // HueList[5] for the top-centre point.
            switch (strPuyoShurui)
            {
                case "0:共通":
                    Points = new Point[6];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x - (width / 4), y - (height / 4));
                    Points[2] = new Point(x + (width / 4), y - (height / 4));
                    Points[3] = new Point(x - (width / 4), y + (height / 4));
                    Points[4] = new Point(x + (width / 4), y + (height / 4));
                    Points[5] = new Point(x, y - (height / 4));
                    break;

                // "1:グミ", "2:アクア" and "8:キューブ" begin with two points an eighth of a pitch either
                // side of the centre. With width 100 that gives x ± 12, and for the first two
                // skins the next pair lies height / 8 lower.
                case "1:グミ":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 8), y);
                    Points[1] = new Point(x + (width / 8), y);
                    Points[2] = new Point(x - (width / 8), y + (height / 8));
                    Points[3] = new Point(x + (width / 8), y + (height / 8));
                    break;

                case "2:アクア":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 8), y);
                    Points[1] = new Point(x + (width / 8), y);
                    Points[2] = new Point(x - (width / 8), y + (height / 8));
                    Points[3] = new Point(x + (width / 8), y + (height / 8));
                    break;

                // "3:フィーバー" reaches further out sideways: width * 5 / 16 is 31 for width 100.
                case "3:フィーバー":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width * 5 / 16), y);
                    Points[1] = new Point(x + (width * 5 / 16), y);
                    Points[2] = new Point(x - (width / 8), y + (height / 8));
                    Points[3] = new Point(x + (width / 8), y + (height / 8));
                    break;

                case "4:クラシック":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 4), y - (height / 8));
                    Points[1] = new Point(x + (width / 4), y - (height / 8));
                    Points[2] = new Point(x, y + (height / 4));
                    Points[3] = new Point(x, y - (height / 8));
                    break;

                case "5:イロガエ":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 4), y);
                    Points[1] = new Point(x + (width / 4), y);
                    Points[2] = new Point(x, y + (height / 4));
                    Points[3] = new Point(x, y - (height / 4));
                    break;

                // "6:ぱすてる" samples near the four corners at three-eighths of a pitch, for example
                // (x ± 37, y ± 43) for width 100 and height 117.
                case "6:ぱすてる":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width * 3 / 8), y - (height * 3 / 8));
                    Points[1] = new Point(x + (width * 3 / 8), y - (height * 3 / 8));
                    Points[2] = new Point(x - (width * 3 / 8), y + (height * 3 / 8));
                    Points[3] = new Point(x + (width * 3 / 8), y + (height * 3 / 8));
                    break;

                // "7:モロ星人" samples only below the centre. Points 0 and 2 are both on the left,
                // which the hue fallback in GetPuyoType_MoroSeijin relies on when it copies them
                // over points 1 and 3.
                case "7:モロ星人":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 4), y + (height * 3 / 8));
                    Points[1] = new Point(x + (width / 4), y + (height * 3 / 8));
                    Points[2] = new Point(x - (width / 3), y + (height / 4));
                    Points[3] = new Point(x + (width / 3), y + (height / 4));
                    break;

                case "8:キューブ":
                    Points = new Point[4];
                    Points[0] = new Point(x - (width / 8), y);
                    Points[1] = new Point(x + (width / 8), y);
                    Points[2] = new Point(x, y + (height / 4));
                    Points[3] = new Point(x + (width / 8), y - (height / 4));
                    break;

                // The four boost points lie on one line near the bottom edge of the cell. With
                // width 100 and height 117, y is y + (58 - 7) = y + 51, and x is x - 44, x - 38, x
                // + 38 and x + 44.
                case "99:BoostPuyo":
                    Points = new Point[4];
                    Points[0] = new Point(x - ((width / 2) - (width / 16)), y + ((height / 2) - (height / 16)));
                    Points[1] = new Point(x - ((width / 2) - (width / 8)), y + ((height / 2) - (height / 16)));
                    Points[2] = new Point(x + ((width / 2) - (width / 8)), y + ((height / 2) - (height / 16)));
                    Points[3] = new Point(x + ((width / 2) - (width / 16)), y + ((height / 2) - (height / 16)));
                    break;
            }

            return Points;
        }

        /// <summary>
        /// ネクストぷよ色読取
        /// </summary>
        /// <param name="bitmap"></param>
        public int[] NextPuyoColorDetermination(Bitmap bitmap, Point[] PuyoPoints, bool mode)
        {
            // Returns eight codes for the next row. Any NONE blanks the whole row.
            int[] PuyoColors = new int[PUYO_X];
            bool blIsOjama = false;
            ResultView.ChanceNextPuyoColors = new int[PuyoInfo.PUYO_X];

            // In chance mode, the next row is returned as all NONE without reading any pixels. The
            // ResultView.ChanceNextPuyoColors array created above stays all zero.
            if (PuyoInfo.blChanceMode)
            {
                for (int j = 0; j < PUYO_X; j++)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        PuyoColors[j + (PuyoInfo.PUYO_X * i)] = (int)PuyoType.NONE;
                    }
                }

                return PuyoColors;
            }

            // The next row has one pitch, taken from the first two points. The height argument
            // passed below is 0, because GetNextColorPixelPoints scales both axes by width.
            int dx = PuyoPoints[1].X - PuyoPoints[0].X;

            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            for (int j = 0; j < PUYO_X; j++)
            {
                for (int i = 0; i < 1; i++)
                {
                    int px = PuyoPoints[j + (PuyoInfo.PUYO_X * i)].X;
                    int py = PuyoPoints[j + (PuyoInfo.PUYO_X * i)].Y;

                    //point to color
                    Point[] pix = GetNextColorPixelPoints(px, py, dx, 0, "0:共通");
                    int[] pixCommon = null;

                    if (pix != null)
                    {
                        pixCommon = new int[pix.Length];
                        for (int w = 0; w < pix.Length; w++)
                        {
                            pixCommon[w] = pixels[pix[w].X + (pix[w].Y * bitmapWidth)];
                        }
                    }

                    // With an unknown skin key this returns null, the same as GetColorPixelPoints.
                    pix = GetNextColorPixelPoints(px, py, dx, 0, LayerService.strPuyoShurui);
                    int[] usePix = null;

                    if (pix != null)
                    {
                        usePix = new int[pix.Length];
                        for (int w = 0; w < pix.Length; w++)
                        {
                            usePix[w] = pixels[pix[w].X + (pix[w].Y * bitmapWidth)];
                        }
                    }

                    double PuyoHue = -1;
                    // Here the argument order is reversed from the field: the two skin points come
                    // first and the two common points second. Every classifier therefore takes its
                    // HueList.Count == 2 branch and finds two entries in HueList2.
                    switch (LayerService.strPuyoShurui)
                    {
                        case "1:グミ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Gumi(usePix, pixCommon, false, ref PuyoHue);
                            break;

                        case "2:アクア":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Aqua(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "3:フィーバー":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Fever(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "4:クラシック":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Classic(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "5:イロガエ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Irogae(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "6:ぱすてる":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Pastel(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "7:モロ星人":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_MoroSeijin(usePix, pixCommon, ref PuyoHue);
                            break;

                        case "8:キューブ":
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType_Cube(usePix, pixCommon, ref PuyoHue);
                            break;

                        // As for the field, an unknown skin key classifies the two common points
                        // alone, by GetPuyoType.
                        default:
                            PuyoColors[j + (PuyoInfo.PUYO_X * i)] = GetPuyoType(pixCommon, ref PuyoHue);
                            break;
                    }

                    // A NONE at any column stops both loops at once. Columns before it may already
                    // have stored a baseline or been flagged, but the blanking loop below then
                    // sets the whole row to NONE anyway.
                    if (PuyoColors[j + (PuyoInfo.PUYO_X * i)] == (int)PuyoType.NONE)
                    {
                        blIsOjama = true;
                        break;
                    }
                    else
                    {
                        // The flagging and baseline rules are the same as for field cells. A
                        // changed cell gets 100 added, and ResultView.ChanceNextPuyoColors keeps
                        // its plain type.
                        if (mode == true)
                        {
                            if (dblNextPuyoHue[j + (PuyoInfo.PUYO_X * i)] != PuyoHue)
                            {
                                ResultView.ChanceNextPuyoColors[j + (PuyoInfo.PUYO_X * i)] = PuyoColors[j + (PuyoInfo.PUYO_X * i)];
                                PuyoColors[j + (PuyoInfo.PUYO_X * i)] += 100;
                            }
                        }
                        else
                        {
                            dblNextPuyoHue[j + (PuyoInfo.PUYO_X * i)] = PuyoHue;
                        }
                    }
                }

                if (blIsOjama)
                {
                    break;
                }
            }

            // The row is reported all or nothing: one unreadable cell makes every cell NONE.
            if (blIsOjama)
            {
                for (int j = 0; j < PUYO_X; j++)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        PuyoColors[j + (PuyoInfo.PUYO_X * i)] = (int)PuyoType.NONE;
                    }
                }
            }

            return PuyoColors;
        }

        /// <summary>
        /// ネクストぷよ色取得位置
        /// </summary>
        /// <param name="x">基準座標</param>
        /// <param name="y"></param>
        public static Point[] GetNextColorPixelPoints(int x, int y, int width, int height, string strPuyoShurui)
        {
            // Both offsets are fractions of width, because the caller passes 0 as height. Worked
            // example with width 100: the common pair is (x - 12, y - 9) and (x - 9, y + 12),
            // since 100 * 3 / 32 = 9. A key not listed here returns null.
            Point[] Points = null;
            switch (strPuyoShurui)
            {
                case "0:共通":
                    Points = new Point[2];
                    Points[0] = new Point(x - (width / 8), y - (width * 3 / 32));
                    Points[1] = new Point(x - (width * 3 / 32), y + (width / 8));
                    break;

                case "1:グミ":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                case "2:アクア":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                case "3:フィーバー":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                case "4:クラシック":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                case "5:イロガエ":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                case "6:ぱすてる":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                // "7:モロ星人" is the only skin that samples both sides of the centre, at (x ± 12, y +
                // 6) for width 100.
                case "7:モロ星人":
                    Points = new Point[2];
                    Points[0] = new Point(x - (width / 8), y + (width / 16));
                    Points[1] = new Point(x + (width / 8), y + (width / 16));
                    break;

                // "8:キューブ" reads the centre and a point width * 3 / 16 to its right, which is 18
                // pixels for width 100.
                case "8:キューブ":
                    Points = new Point[2];
                    Points[0] = new Point(x, y);
                    Points[1] = new Point(x + (width * 3 / 16), y);
                    break;
            }

            return Points;
        }

        /// <summary>
        /// いろえ超モード判定
        /// </summary>
        /// <param name="bitmap">画像</param>
        /// <param name="rect">フィールド認識枠</param>
        public bool GetSpecialMode(Bitmap bitmap, Rect rect)
        {
            // Returns false at once, without reading pixels, when
            // NazoriAnalyzeAI.blSpecialModeHandan is off. Otherwise the result rests on a single
            // pixel, and the method only reports it; it does not set blSpecialMode itself.
            bool blFlag = false;

            //スペシャルモード OFFの場合は判定しない
            if (NazoriAnalyzeAI.blSpecialModeHandan == false)
            {
                return blFlag;
            }

            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            //スペシャルモード判定
            // The probe sits width / 64 in from the top-right corner on both axes; for a 640-wide
            // frame that is (Right - 10, Top + 10). All bounds are exclusive, so, for example,
            // (100, 200, 180) matches and (100, 170, 180) does not.
            Android.Graphics.Color SpecialModeColor = new Android.Graphics.Color(pixels[(rect.Right - (rect.Width() / 64)) + ((rect.Top + (rect.Width() / 64)) * bitmapWidth)]);

            if ((85 < SpecialModeColor.R && SpecialModeColor.R < 115) &&
                (PuyoInfo.THRESH < SpecialModeColor.G && SpecialModeColor.G < 235) &&
                (140 < SpecialModeColor.B && SpecialModeColor.B < 225))
            {
                blFlag = true;
            }

            return blFlag;
        }

        /// <summary>
        /// ダークモードか判定
        /// </summary>
        /// <param name="bitmap">画像</param>
        /// <param name="rect">フィールド認識枠</param>
        public bool GetDarkMode(Bitmap bitmap, Rect rect)
        {
            bool blFlag = false;

            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            // The probe sits width / 128 in from the left and width / 32 down from the top; for a
            // 640-wide frame that is (Left + 5, Top + 20).
            Android.Graphics.Color DarkModeColor = new Android.Graphics.Color(pixels[(rect.Left + (rect.Width() / 128)) + ((rect.Top + (rect.Width() / 32)) * bitmapWidth)]);

            // Colours in this bright range are kept false on purpose. Two darker bands then count
            // as dark mode; for example (90, 105, 105) matches the first of them and (70, 80, 80)
            // the second. Any other colour returns false.
            if ((THRESH < DarkModeColor.R && DarkModeColor.R < 200) &&
                (195 < DarkModeColor.G && DarkModeColor.G < 225) &&
                (190 < DarkModeColor.B && DarkModeColor.B < 220))
            {
            }
            else if ((75 < DarkModeColor.R && DarkModeColor.R < 105) &&
                (90 < DarkModeColor.G && DarkModeColor.G < 120) &&
                (90 < DarkModeColor.B && DarkModeColor.B < 120))
            {
                blFlag = true;
            }
            else if ((60 < DarkModeColor.R && DarkModeColor.R < 90) &&
                (70 < DarkModeColor.G && DarkModeColor.G < 100) &&
                (70 < DarkModeColor.B && DarkModeColor.B < 100))
            {
                blFlag = true;
            }

            return blFlag;
        }

        /// <summary>
        /// モード判定（旧版）
        /// </summary>
        /// <param name="bitmap">画像</param>
        /// <param name="rect">フィールド認識枠</param>
        public bool GetChanceMode_old(Bitmap bitmap, Rect rect)
        {
            // Compares the hue average of two frame-edge pixels with LayerService.intAverageColor.
            // A difference of 5 or more reports chance mode; for example, a stored 200 against 203
            // gives false, and against 210 gives true.
            bool blFlag = false;

            //平均色に大きな差があればチャンスモードと判定する
            if (Math.Abs(GetAverageColorPuyoRect(bitmap, rect) - LayerService.intAverageColor) < 5)
            {
                blFlag = false;
            }
            else
            {
                blFlag = true;
            }

            return blFlag;
        }

        /// <summary>
        /// モード判定（上段の色を見る）
        /// </summary>
        /// <param name="bitmap">画像</param>
        /// <param name="rect">フィールド認識枠</param>
        public bool GetChanceMode(Bitmap bitmap, Point[] PuyoPoints, Rect rect)
        {
            bool blFlag = false;

            // Row and column pitch come from cell 9, the same as in PuyoColorDetermination. They
            // size the vertical scan strip below.
            int dy = PuyoPoints[9].Y - PuyoPoints[0].Y;
            int dx = PuyoPoints[9].X - PuyoPoints[0].X;

            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            // One pixel width / 64 in from the top-left corner is checked first. If it is in the
            // same bright band that GetDarkMode treats as not dark, the method returns false
            // without scanning any cells.
            Android.Graphics.Color ChanceModeColor = new Android.Graphics.Color(pixels[(rect.Left + (rect.Width() / 64)) + ((rect.Top + (rect.Width() / 64)) * bitmapWidth)]);

            //ここに入る = ぷよクエのため、上定番の背景色のまま
            if ((THRESH < ChanceModeColor.R && ChanceModeColor.R < 200) &&
                (195 < ChanceModeColor.G && ChanceModeColor.G < 225) &&
                (190 < ChanceModeColor.B && ChanceModeColor.B < 220))
            {
                return blFlag;
            }

            // Only the eight top-row cells are scanned. The first column whose strip shows no
            // bright pixel makes the result true, and the loop stops there.
            for (int j = 0; j < PUYO_X; j++)
            {
                bool blbreak = false;
                //上段一個ごとに見ていく...存在しないやつが見つかった時点でここのループを抜ける

                Point p = PuyoPoints[j];
                // The strip runs from a quarter row pitch above the centre to a quarter below,
                // with the end excluded. With dy = 117 that is 29 above to 28 below, 58 pixels in
                // all.
                int start = p.Y - (dy / 4); //上
                int end = p.Y + (dy / 4); //下
                
                for (int i = start; i < end; i++)
                {
                    // The strip is shifted left of centre by a sixth of the column pitch; with dx
                    // = 100 that is 16 pixels.
                    int px = pixels[p.X - (dx / 6) + (i * bitmapWidth)];
                    Android.Graphics.Color color = new Android.Graphics.Color(px);
                    // Integer mean of the three channels. It equals 255 only for pure white, so
                    // pure white pixels are never counted as a piece, while any other mean above
                    // THRESH (170) counts as one.
                    int grayScale = (color.R + color.G + color.B) / 3;

                    //黒色以外（ぷよ存在箇所）の色で閾値以上の色があれば存在すると判定し、上段の確認をやめて次の上段へ
                    if (grayScale != 255 && grayScale > THRESH)
                    {
                        blbreak = true;
                        break;
                    }
                }

                //ぷよが存在しない上段が見つかった時点で、定番のチャンス配置である確定
                if (blbreak == false)
                {
                    // Reaching here means the strip had no bright pixel, so that top cell is taken
                    // as empty.
                    blFlag = true;
                    break;
                }
            }

            return blFlag;
        }

        /// <summary>
        /// 平均色計算
        /// </summary>
        /// <param name="bitmap">画像</param>
        /// <param name="rect">フィールド認識枠</param>
        public int GetAverageColorPuyoRect(Bitmap bitmap, Rect rect)
        {
            int bitmapWidth = bitmap.Width;
            int bitmapHeight = bitmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            bitmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            // Uses two pixels just inside the left edge of the frame: 1 pixel in, and 2 pixels
            // from the top and from the bottom.
            int[] colorArray = new int[2];
            // 枠の左上付近と左下付近の色を使う
            colorArray[0] = pixels[(rect.Left + 1) + ((rect.Top + 2) * bitmapWidth)];
            colorArray[1] = pixels[(rect.Left + 1) + ((rect.Bottom - 2) * bitmapWidth)];

            List<double> HueList = new List<double>();

            for (int i = 0; i < colorArray.Length; i++)
            {
                Android.Graphics.Color color = new Android.Graphics.Color(colorArray[i]);

                HueList.Add(color.GetHue());
            }

            // The average is truncated to a whole degree; for example, hues 20 and 40 give 30.
            // CalcCircleHueAverage drops hues of exactly 0, so grey pixels do not pull the result
            // toward red.
            return (int)PuyoInfo.CalcCircleHueAverage(HueList);
        }

        /// <summary>
        /// Builds a 0/1 occupancy map for the field with the same strip test used in GetChanceMode.
        /// Within each column, cells above the first bright strip are 0 (NONE), and that cell and
        /// every cell below it are 1.
        /// </summary>
        private int[] GetChanceModePuyo(Bitmap btmap, Point[] PuyoPoints)
        {
            int[] Points = new int[PUYO_XY];

            int dy = PuyoPoints[9].Y - PuyoPoints[0].Y;
            int dx = PuyoPoints[9].X - PuyoPoints[0].X;

            int bitmapWidth = btmap.Width;
            int bitmapHeight = btmap.Height;
            int[] pixels = new int[bitmapWidth * bitmapHeight];
            btmap.GetPixels(pixels, 0, bitmapWidth, 0, 0, bitmapWidth, bitmapHeight);

            // Column by column, rows run from top to bottom. Once a piece is found, blbreak makes
            // the lower cells count as filled without scanning them.
            for (int i = 0; i < PUYO_X; i++)
            {
                bool blbreak = false;
                for (int j = 0; j < PUYO_Y; j++)
                {
                    if (!blbreak)
                    {
                        Point p = PuyoPoints[i + (PUYO_X * j)];
                        int start = p.Y - (dy / 4);
                        int end = p.Y + (dy / 4);

                        // NONE is written first and replaced with 1 only if a bright non-white
                        // pixel turns up in the strip. Worked example: if the first bright strip
                        // in a column is at row 2, rows 0 and 1 stay 0 and rows 2 to 5 become 1.
                        Points[i + (PUYO_X * j)] = (int)PuyoType.NONE;

                        for (int k = start; k < end; k++)
                        {
                            int px = pixels[p.X - (dx / 6) + (k * bitmapWidth)];
                            Android.Graphics.Color color = new Android.Graphics.Color(px);
                            int grayScale = (color.R + color.G + color.B) / 3;

                            if (grayScale != 255 && grayScale > THRESH)
                            {
                                Points[i + (PUYO_X * j)] = 1;   //定番チャンス配置ではないフィールド
                                blbreak = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Every cell below the first detected piece is treated as occupied, with
                        // no scan.
                        Points[i + (PUYO_X * j)] = 1;   //定番チャンス配置ではないフィールド
                    }
                }
            }

            return Points;
        }

        private void GetPuyoType_DebugLog(int intPuyoType, List<double> HueList, List<double> SaturationList, List<double> HueList2, List<double> SaturationList2)
        {
        }

        /// <summary>
        /// ブーストぷよ判定
        /// </summary>
        /// <param name="pixels">判定する画素</param>
        private bool GetBoostPuyoPoints(int[] pixels)
        {
            // Returns true only when exactly four hues arrive, the first in [0, 75) and the other
            // three in (30, 75). Worked example: hues 10, 45, 50 and 40 return true, while 10, 45,
            // 200 and 40 return false. Saturation is gathered but not tested.
            bool blFlag = false;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            for (int i = 0; i < pixels.Length; i++)
            {
                Android.Graphics.Color puyo = new Android.Graphics.Color(pixels[i]);
                HueList.Add(puyo.GetHue());
                SaturationList.Add(puyo.GetSaturation());
            }

            //ブーストマークのぷよを黄色とは認識せず、赤色から黄色寄りにずれた色をブーストぷよだと認識させる
            if ((HueList.Count == 4) &&
                (0 <= HueList[0] && HueList[0] < 75) &&
                (30 < HueList[1] && HueList[1] < 75) &&
                (30 < HueList[2] && HueList[2] < 75) &&
                (30 < HueList[3] && HueList[3] < 75))
            {
                blFlag = true;
            }

            return blFlag;
        }

        /// <summary>
        /// ぷよの色を判定します（従来版）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType(int[] pixels, ref double hue)
        {
            // The classifier for the default skin, working on the common points alone. Crystal has
            // its own test; every other result comes from the circular hue average.
            int intPuyoType;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());     //hue【色相】

                double Saturation = pixel.GetSaturation();

                //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある
                SaturationList.Add(Saturation);
            }

            if (pixels.Length >= 5 && (165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
            {
                //クリスタル
                intPuyoType = (int)PuyoType.CLYSTAL;
            }
            else
            {
                // CalcCircleHueAverage sorts HueList and removes its zeros in place, so the
                // fingerprint below sums the trimmed list rather than the raw samples.
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // Ranges are tried in order. Hues 345 to 350 fall in both RED and HEART, and they
                // become RED because RED is tested first. Gaps such as 15 to 30 or 60 to 90 give
                // NONE; for example, an average of 40 gives YELLOW and 75 gives NONE.
                if (345 <= dblResult || dblResult < 15)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 60)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (90 <= dblResult && dblResult < 130)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 215)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (235 <= dblResult && dblResult < 315)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else if (320 <= dblResult && dblResult < 350)
                {
                    intPuyoType = (int)PuyoType.HEART;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                // The fingerprint is the sum of the remaining hues plus all saturations. Its only
                // use is the exact equality check against the recorded baseline.
                hue = HueList.Sum() + SaturationList.Sum();
            }

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（グミ）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Gumi(int[] pixels, int[] pixels2, bool isBoostArea, ref double hue)
        {
            int intPuyoType;
            // Stays true when a special kind or an explicit NONE is chosen, which skips the hue
            // fallback and leaves hue at -1. It is set false only when nothing matched and the
            // colour must come from the averaged hue.
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                // This branch serves the next row, where HueList holds the two skin samples and
                // HueList2 the two common ones. If both common samples have zero hue and
                // saturation, as any pixel with R = G = B does, the result is an explicit NONE.
                // The caller then blanks the whole next row.
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0)
                {
                    //変色・おじゃま・カタぷよ
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.15 && SaturationList[1] < 0.15)
                {
                    // Both skin samples must first be nearly grey (saturation under 0.15). Hues
                    // strictly between 220 and 235 at both points then mean OJAMA, and anything
                    // else means KATA.
                    if (220 < HueList[0] && HueList[0] < 235 && 220 < HueList[1] && HueList[1] < 235)
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // For field cells, the boost flag selects which heart test applies. The crystal
                // test and the OJAMA/KATA test are the same under both flags.
                if (isBoostArea == false)
                {
                    // HEART needs every common point except the centre to have a hue strictly
                    // between 320 and 341. CLYSTAL needs the four diagonal points to show four
                    // different hue bands.
                    if ((320 < HueList[5] && HueList[5] < 341) && (320 < HueList[1] && HueList[1] < 341) && (320 < HueList[2] && HueList[2] < 341) && (320 < HueList[3] && HueList[3] < 341) && (320 < HueList[4] && HueList[4] < 341))
                    {
                        //ハート
                        intPuyoType = (int)PuyoType.HEART;
                    }
                    else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                    {
                        //クリスタル
                        intPuyoType = (int)PuyoType.CLYSTAL;
                    }
                    else if ((SaturationList2[0] < 0.1 && SaturationList2[1] < 0.1) && (20 >= HueList[1] || HueList[1] > 65) && (20 >= HueList[2] || HueList[2] > 65) && (65 >= HueList[0] || HueList[0] > 145))
                    {
                        // OJAMA or KATA needs both skin samples with saturation under 0.1, and
                        // common hues outside the yellow and green bands. The top-centre hue then
                        // decides: strictly between 235 and 245 is KATA, anything else is OJAMA.
                        if (235 < HueList[5] && HueList[5] < 245)
                        {
                            intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                        }
                        else
                        {
                            intPuyoType = (int)PuyoType.OJAMA;
                        }
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.NONE;
                        blDetermined = false;
                    }
                }
                else
                {
                    // On a boost cell, the lower two diagonal points must have hues between 0 and
                    // 15 (exclusive) instead of the heart band.
                    if ((320 < HueList[5] && HueList[5] < 341) && (320 < HueList[1] && HueList[1] < 341) && (320 < HueList[2] && HueList[2] < 341) && (0 < HueList[3] && HueList[3] < 15) && (0 < HueList[4] && HueList[4] < 15))
                    {
                        //ハート
                        intPuyoType = (int)PuyoType.HEART;
                    }
                    else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                    {
                        //クリスタル
                        intPuyoType = (int)PuyoType.CLYSTAL;
                    }
                    else if ((SaturationList2[0] < 0.1 && SaturationList2[1] < 0.1) && (20 >= HueList[1] || HueList[1] > 65) && (20 >= HueList[2] || HueList[2] > 65) && (65 >= HueList[0] || HueList[0] > 145))
                    {
                        if (235 < HueList[5] && HueList[5] < 245)
                        {
                            intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                        }
                        else
                        {
                            intPuyoType = (int)PuyoType.OJAMA;
                        }
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.NONE;
                        blDetermined = false;
                    }
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            // Fallback to a single colour from the averaged hue, used when the cell or next piece
            // matched no special kind.
            if (blDetermined == false)
            {
                //ブーストぷよ処理
                if (isBoostArea == true && HueList.Count == 6)
                {
                    // On a boost cell, the lower diagonal hues are replaced by the top-centre hue
                    // before averaging, so the lower part of the cell does not pull the average.
                    HueList[3] = HueList[5];
                    HueList[4] = HueList[5];
                }

                //4x1ネクスト配色追加処理
                if (HueList2.Count >= 4)
                {
                    // Field cells append their four skin hues to the six common ones, making ten.
                    // After any zero hues are removed, CalcCircleHueAverage drops the two lowest
                    // and two highest whenever nine or more remain. Next cells instead replace
                    // their last skin hue with the two common hues, making three.
                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "1:グミ" bands: RED is 330 and up or under 20, YELLOW 20 to 65, GREEN 65 to 145,
                // BLUE 165 to 240 and VIOLET 240 to 325. Averages of 145 to 165 or 325 to 330 give
                // NONE.
                if (330 <= dblResult || dblResult < 20)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (20 <= dblResult && dblResult < 65)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (65 <= dblResult && dblResult < 145)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 240)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (240 <= dblResult && dblResult < 325)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                // Unlike GetPuyoType, this sum includes the skin hues and both saturation lists as
                // well. HueList has already been sorted and trimmed by the averaging step.
                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（アクア）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Aqua(int[] pixels, int[] pixels2, ref double hue)
        {
            // The flow is the same as in the "1:グミ" classifier, without the boost handling and
            // with this skin's own thresholds.
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0)
                {
                    //変色・おじゃま・カタぷよ
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.25 && SaturationList[1] < 0.15)
                {
                    // The grey test here allows saturation up to 0.25 at the first point. OJAMA
                    // needs hue 150 to 180 at the first point and 215 to 245 at the second, all
                    // exclusive; anything else that passed the grey test is KATA.
                    if (150 < HueList[0] && HueList[0] < 180 && 215 < HueList[1] && HueList[1] < 245)
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // The heart band here is 320 to 340, exclusive, at every common point except the
                // centre.
                if ((320 < HueList[5] && HueList[5] < 340) && (320 < HueList[1] && HueList[1] < 340) && (320 < HueList[2] && HueList[2] < 340) && (320 < HueList[3] && HueList[3] < 340) && (320 < HueList[4] && HueList[4] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if ((SaturationList2[0] < 0.1 && SaturationList2[1] < 0.1) && (20 >= HueList[3] || HueList[3] > 65) && (20 >= HueList[4] || HueList[4] > 65))
                {
                    // OJAMA or KATA needs the first two skin samples under 0.1 saturation and the
                    // lower diagonal hues outside (20, 65]. The upper-left hue then decides: below
                    // 150 is KATA.
                    if (HueList[1] < 150)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }

                // The upper diagonal hues are replaced by the top-centre hue after classification.
                // This change only matters when the hue fallback below runs.
                HueList[1] = HueList[5];
                HueList[2] = HueList[5];

            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //4x1ネクスト配色追加処理
                if (HueList2.Count >= 4)
                {
                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "2:アクア" bands: RED is 330 and up or under 15, YELLOW 20 to 65, GREEN 65 to 135,
                // BLUE 165 to 240 and VIOLET 240 to 325. Averages of 15 to 20 or 135 to 165 give
                // NONE.
                if (330 <= dblResult || dblResult < 15)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (20 <= dblResult && dblResult < 65)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (65 <= dblResult && dblResult < 135)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 240)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (240 <= dblResult && dblResult < 325)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（フィーバー）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Fever(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            // The raw colours are kept so the first next-row test can also check RGB channels, not
            // only hue and saturation.
            List<Color> ColorList = new List<Color>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                ColorList.Add(pixel);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                // The explicit NONE also needs every channel of the first skin pixel outside 175
                // to 195 and of the second outside 145 to 165. A flat grey such as (185, 185, 185)
                // at the first point therefore does not give NONE, and falls through to the grey
                // test below.
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0 &&
                    (ColorList[0].R < 175 || ColorList[0].R > 195) && (ColorList[0].G < 175 || ColorList[0].G > 195) && (ColorList[0].B < 175 || ColorList[0].B > 195) &&
                    (ColorList[1].R < 145 || ColorList[1].R > 165) && (ColorList[1].G < 145 || ColorList[1].G > 165) && (ColorList[1].B < 145 || ColorList[1].B > 165))
                {
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.1 && SaturationList[1] < 0.1)
                {
                    // Here the mapping runs the other way from "1:グミ": nearly grey samples
                    // (saturation under 0.1) with hues strictly between 220 and 240, then 215 and
                    // 235, are KATA, and other grey samples are OJAMA.
                    if (220 < HueList[0] && HueList[0] < 240 && 215 < HueList[1] && HueList[1] < 235)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // For field cells, the heart band is 320 to 350, exclusive. OJAMA or KATA needs
                // both first skin saturations outside 0.3 to 0.9 and the two upper diagonal points
                // under 0.3. A top-centre hue strictly between 200 and 245 then means KATA.
                if ((320 < HueList[5] && HueList[5] < 350) && (320 < HueList[1] && HueList[1] < 350) && (320 < HueList[2] && HueList[2] < 350) && (320 < HueList[3] && HueList[3] < 350) && (320 < HueList[4] && HueList[4] < 350))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if ((SaturationList2[0] < 0.3 || SaturationList2[0] > 0.9) && (SaturationList2[1] < 0.3 || SaturationList2[1] > 0.9) && SaturationList[1] < 0.3 && SaturationList[2] < 0.3)
                {
                    if (200 < HueList[5] && HueList[5] < 245)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //4x1ネクスト配色追加処理
                if (HueList2.Count >= 4)
                {
                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "3:フィーバー" bands: RED is 330 and up or under 25, YELLOW 30 to 60, GREEN 70 to
                // 140, BLUE 165 to 240 and VIOLET 240 to 320. Averages of 25 to 30, 60 to 70 or
                // 140 to 165 give NONE.
                if (330 <= dblResult || dblResult < 25)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 60)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (70 <= dblResult && dblResult < 140)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 240)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (240 <= dblResult && dblResult < 320)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（クラシック）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Classic(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0)
                {
                    //変色・おじゃま・カタぷよ
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.35 && SaturationList[1] < 0.55)
                {
                    // With looser grey limits (under 0.35 and 0.55), hues strictly between 215 and
                    // 225, then 220 and 230, are KATA; any other grey sample is OJAMA.
                    if (215 < HueList[0] && HueList[0] < 225 && 220 < HueList[1] && HueList[1] < 230)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // This heart test includes the centre point and excludes the top-centre point. At
                // the two upper diagonals it accepts hues up to 360 inclusive.
                if ((320 < HueList[0] && HueList[0] < 350) && (320 < HueList[1] && HueList[1] <= 360) && (320 < HueList[2] && HueList[2] <= 360) && (320 < HueList[3] && HueList[3] < 350) && (320 < HueList[4] && HueList[4] < 350))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if ((SaturationList2[2] < 0.5 && SaturationList2[3] < 0.5) && (65 >= HueList[0] || HueList[0] > 145))
                {
                    // OJAMA or KATA needs the lower two skin samples under 0.5 saturation and a
                    // centre hue outside (65, 145]. The upper-left saturation then decides: above
                    // 0.7 is KATA.
                    if (SaturationList[1] > 0.7)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //4x1ネクスト配色追加処理
                if (HueList.Count >= 4)
                {
                    // For field cells, HueList has six entries, so the four skin hues are
                    // appended. For next cells it has two, so this step is skipped and the step
                    // below replaces the last skin hue with the two common hues instead.
                    HueList.AddRange(HueList2);
                }

                //2x1おじゃまネクスト処理
                if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "4:クラシック" bands: RED is 330 and up or under 15, YELLOW 30 to 60, GREEN 90 to
                // 130, BLUE 165 to 240 and VIOLET 240 to 320. All other averages give NONE.
                if (330 <= dblResult || dblResult < 15)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 60)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (90 <= dblResult && dblResult < 130)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 240)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (240 <= dblResult && dblResult < 320)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（イロガエ）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Irogae(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            List<Color> ColorList = new List<Color>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                ColorList.Add(pixel);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                // The first next-row test carries the same RGB exclusion as the "3:フィーバー"
                // classifier. Below it, nearly grey samples with hues strictly between 225 and
                // 235, then 220 and 235, are KATA, and other grey samples are OJAMA.
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0 &&
                    (ColorList[0].R < 175 || ColorList[0].R > 195) && (ColorList[0].G < 175 || ColorList[0].G > 195) && (ColorList[0].B < 175 || ColorList[0].B > 195) &&
                    (ColorList[1].R < 145 || ColorList[1].R > 165) && (ColorList[1].G < 145 || ColorList[1].G > 165) && (ColorList[1].B < 145 || ColorList[1].B > 165))
                {
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.1 && SaturationList[1] < 0.1)
                {
                    if (225 < HueList[0] && HueList[0] < 235 && 220 < HueList[1] && HueList[1] < 235)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // HEART needs the centre and the four diagonal points strictly between 320 and
                // 340.
                if ((320 < HueList[0] && HueList[0] < 340) && (320 < HueList[1] && HueList[1] < 340) && (320 < HueList[2] && HueList[2] < 340) && (320 < HueList[3] && HueList[3] < 340) && (320 < HueList[4] && HueList[4] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[1] < 0.3 && SaturationList[2] < 0.3 && SaturationList2[2] < 0.2 && SaturationList2[3] < 0.2)
                {
                    // OJAMA or KATA needs the upper diagonals under 0.3 saturation and the lower
                    // skin samples under 0.2. A top-centre hue strictly between 200 and 245 then
                    // means KATA.
                    if (200 < HueList[5] && HueList[5] < 245)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //4x1ネクスト配色追加処理
                if (HueList2.Count >= 4)
                {
                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "5:イロガエ" bands: RED is 310 and up or under 15, YELLOW 30 to 60, GREEN 110 to
                // 180, BLUE 180 to 230 and VIOLET 235 to 310. Averages of 15 to 30, 60 to 110 or
                // 230 to 235 give NONE.
                if (310 <= dblResult || dblResult < 15)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 60)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (110 <= dblResult && dblResult < 180)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (180 <= dblResult && dblResult < 230)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (235 <= dblResult && dblResult < 310)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（ぱすてる）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Pastel(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            List<Color> ColorList = new List<Color>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                ColorList.Add(pixel);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                // The explicit NONE needs every channel of the first skin pixel outside 185 to 205
                // and of the second outside 160 to 180. The grey test below reuses the same RGB
                // condition: when it holds the sample is KATA, otherwise OJAMA.
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0 &&
                    (ColorList[0].R < 185 || ColorList[0].R > 205) && (ColorList[0].G < 185 || ColorList[0].G > 205) && (ColorList[0].B < 185 || ColorList[0].B > 205) &&
                    (ColorList[1].R < 160 || ColorList[1].R > 180) && (ColorList[1].G < 160 || ColorList[1].G > 180) && (ColorList[1].B < 160 || ColorList[1].B > 180))
                {
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.1 && SaturationList[1] < 0.1)
                {
                    if ((ColorList[0].R < 185 || ColorList[0].R > 205) && (ColorList[0].G < 185 || ColorList[0].G > 205) && (ColorList[0].B < 185 || ColorList[0].B > 205) && (ColorList[1].R < 160 || ColorList[1].R > 180) && (ColorList[1].G < 160 || ColorList[1].G > 180) && (ColorList[1].B < 160 || ColorList[1].B > 180))
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // The heart band is 320 to 340, exclusive, at every common point except the
                // centre. OJAMA or KATA needs the two lower diagonals and the top-centre point
                // under 0.3 saturation; if all four skin samples are also under 0.15, the cell is
                // KATA.
                if ((320 < HueList[5] && HueList[5] < 340) && (320 < HueList[1] && HueList[1] < 340) && (320 < HueList[2] && HueList[2] < 340) && (320 < HueList[3] && HueList[3] < 340) && (320 < HueList[4] && HueList[4] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[3] < 0.3 && SaturationList[4] < 0.3 && SaturationList[5] < 0.3)
                {
                    if (SaturationList2[0] < 0.15 && SaturationList2[1] < 0.15 && SaturationList2[2] < 0.15 && SaturationList2[3] < 0.15)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            // There is no skin-hue append step here. Field cells average only their six common
            // hues, which is fewer than nine, so nothing is trimmed. Next cells still swap their
            // last skin hue for the two common ones.
            if (blDetermined == false)
            {
                //2x1おじゃまネクスト処理
                if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "6:ぱすてる" bands: RED is 305 and up or under 35, YELLOW 35 to 90, GREEN 90 to 155,
                // BLUE 165 to 230 and VIOLET 230 to 305. Only averages of 155 to 165 give NONE.
                if (305 <= dblResult || dblResult < 35)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (35 <= dblResult && dblResult < 90)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (90 <= dblResult && dblResult < 155)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 230)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (230 <= dblResult && dblResult < 305)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（モロ星人）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_MoroSeijin(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0)
                {
                    //変色・おじゃま・カタぷよ
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.2 && SaturationList[1] < 0.2)
                {
                    // Grey here means saturation under 0.2. Hues strictly between 230 and 250 at
                    // both points are OJAMA, and other grey samples are KATA.
                    if (230 < HueList[0] && HueList[0] < 250 && 230 < HueList[1] && HueList[1] < 250)
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList2.Count == 4)
            {
                // Field cells reach this branch through the count of the four skin samples rather
                // than the six common ones. HEART needs all four skin hues and the centre hue
                // strictly between 320 and 350.
                if ((320 < HueList2[0] && HueList2[0] < 350) && (320 < HueList2[1] && HueList2[1] < 350) && (320 < HueList2[2] && HueList2[2] < 350) && (320 < HueList2[3] && HueList2[3] < 350) && (320 < HueList[0] && HueList[0] < 350))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList2[0] < 0.3 && SaturationList2[1] < 0.3 && SaturationList2[2] < 0.3 && SaturationList2[3] < 0.3)
                {
                    // OJAMA or KATA needs all four skin samples under 0.3 saturation. The cell is
                    // KATA when the centre saturation is under 0.1, or when skin samples 1 and 3
                    // are exactly 0.
                    if (SaturationList[0] < 0.1 || (SaturationList2[1] == 0 && SaturationList2[3] == 0))
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //6x2フィールドはいろえ色が反転してて引っかかるので、無理矢理変換
                if (HueList.Count >= 4)
                {
                    // For field cells, the common hues are discarded entirely. The average uses
                    // only the two left-side skin points, each counted twice, because entries 1
                    // and 3 are overwritten with entries 0 and 2.
                    HueList.Clear();

                    HueList2[1] = HueList2[0];
                    HueList2[3] = HueList2[2];

                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    // Next cells take this path instead, because their HueList has only two
                    // entries.
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "7:モロ星人" bands: RED is 340 and up or under 25, YELLOW 30 to 84, GREEN 84 to 160,
                // BLUE 165 to 250 and VIOLET 250 to 340. Averages of 25 to 30 or 160 to 165 give
                // NONE.
                if (340 <= dblResult || dblResult < 25)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 84)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (84 <= dblResult && dblResult < 160)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (165 <= dblResult && dblResult < 250)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (250 <= dblResult && dblResult < 340)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// ぷよの色を判定します（キューブ）
        /// </summary>
        /// <param name="pixels">判定する画像</param>
        /// <param name="pixels2">種類別の判定画素</param>
        /// <param name="hue">求めた色相</param>
        private int GetPuyoType_Cube(int[] pixels, int[] pixels2, ref double hue)
        {
            int intPuyoType;
            bool blDetermined = true;

            List<double> HueList = new List<double>();
            List<double> SaturationList = new List<double>();

            List<double> HueList2 = new List<double>();
            List<double> SaturationList2 = new List<double>();

            List<Color> ColorList = new List<Color>();

            foreach (int px in pixels)
            {
                Color pixel = new Color(px);

                ColorList.Add(pixel);

                // RGBからHSVに変換する
                HueList.Add(pixel.GetHue());
                SaturationList.Add(pixel.GetSaturation());
            }

            foreach (int px in pixels2)
            {
                Color pixel = new Color(px);

                HueList2.Add(pixel.GetHue());
                SaturationList2.Add(pixel.GetSaturation());
            }

            //--Saturation【彩度】("saturatus":「色に満ちていること」。すべての色は何らかの鮮やかさを持っているため、すべての色に彩度値がある

            if (HueList.Count == 2)
            {
                // The explicit NONE also needs all three channels of the first skin pixel below
                // 250. A pixel at 250 or more in any channel falls through to the later tests
                // instead.
                if (HueList2[0] == 0 && HueList2[1] == 0 && SaturationList2[0] == 0 && SaturationList2[1] == 0 &&
                    ColorList[0].R < 250 && ColorList[0].G < 250 && ColorList[0].B < 250)
                {
                    intPuyoType = (int)PuyoType.NONE;
                }
                else if ((330 < HueList[0] && HueList[0] < 340) && (330 < HueList[1] && HueList[1] < 340) && (330 < HueList2[0] && HueList2[0] < 340) && (330 < HueList2[1] && HueList2[1] < 340))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if (((175 < HueList[0] && HueList[0] < 220) || HueList[0] == 0) && (275 < HueList[1] && HueList[1] < 305) && (175 < HueList2[0] && HueList2[0] < 210) && (340 < HueList2[1] && HueList2[1] < 360))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList[0] < 0.1 && SaturationList[1] < 0.35)
                {
                    // The grey test allows saturation under 0.1 at the first point and under 0.35
                    // at the second. A second hue above 200 then means KATA, and anything else
                    // OJAMA.
                    if (HueList[1] > 200)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else if (HueList.Count == 6)
            {
                // The heart band is narrow: hues strictly between 345 and 358 at every common
                // point except the centre.
                if ((345 < HueList[5] && HueList[5] < 358) && (345 < HueList[1] && HueList[1] < 358) && (345 < HueList[2] && HueList[2] < 358) && (345 < HueList[3] && HueList[3] < 358) && (345 < HueList[4] && HueList[4] < 358))
                {
                    //ハート
                    intPuyoType = (int)PuyoType.HEART;
                }
                else if ((165 < HueList[1] && HueList[1] < 215) && (15 < HueList[2] && HueList[2] < 65) && (330 < HueList[3] && HueList[3] < 360) && (235 < HueList[4] && HueList[4] < 315))
                {
                    //クリスタル
                    intPuyoType = (int)PuyoType.CLYSTAL;
                }
                else if (SaturationList2[0] < 0.2 && SaturationList2[1] < 0.2 && SaturationList2[2] < 0.35 && SaturationList2[3] < 0.35)
                {
                    // OJAMA or KATA needs the first two skin samples under 0.2 saturation and the
                    // last two under 0.35. The last skin sample then decides: under 0.1 is KATA.
                    if (SaturationList2[3] < 0.1)
                    {
                        intPuyoType = (int)PuyoType.KATA;   //カタぷよ
                    }
                    else
                    {
                        intPuyoType = (int)PuyoType.OJAMA;
                    }
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                    blDetermined = false;
                }
            }
            else
            {
                intPuyoType = (int)PuyoType.NONE;
                blDetermined = false;
            }

            if (blDetermined == false)
            {
                //4x1ネクスト配色追加処理
                if (HueList2.Count >= 4)
                {
                    HueList.AddRange(HueList2);
                }
                //2x1おじゃまネクスト処理
                else if (HueList2.Count == 2)
                {
                    HueList.RemoveAt(HueList.Count - 1);
                    HueList.AddRange(HueList2);
                }

                //全体で一個計算
                double dblResult = PuyoInfo.CalcCircleHueAverage(HueList);

                // "8:キューブ" bands: RED is 310 and up or under 15, YELLOW 30 to 65, GREEN 90 to 180,
                // BLUE 180 to 230 and VIOLET 235 to 310. All other averages give NONE.
                if (310 <= dblResult || dblResult < 15)
                {
                    intPuyoType = (int)PuyoType.RED;
                }
                else if (30 <= dblResult && dblResult < 65)
                {
                    intPuyoType = (int)PuyoType.YELLOW;
                }
                else if (90 <= dblResult && dblResult < 180)
                {
                    intPuyoType = (int)PuyoType.GREEN;
                }
                else if (180 <= dblResult && dblResult < 230)
                {
                    intPuyoType = (int)PuyoType.BLUE;
                }
                else if (235 <= dblResult && dblResult < 310)
                {
                    intPuyoType = (int)PuyoType.VIOLET;
                }
                else
                {
                    intPuyoType = (int)PuyoType.NONE;
                }

                hue = HueList.Sum() + HueList2.Sum() + SaturationList.Sum() + SaturationList2.Sum();
            }

            GetPuyoType_DebugLog(intPuyoType, HueList, SaturationList, HueList2, SaturationList2);

            return intPuyoType;
        }

        /// <summary>
        /// 色相の円周平均を計算します。
        /// </summary>
        /// <param name="HueList"></param>
        /// <returns></returns>
        public static double CalcCircleHueAverage(List<double> HueList)
        {
            // Averages angles as unit vectors, so hues on either side of 0 do not average to 180.
            // Worked example: 340 and 20 give about 0 (or just under 360), which every skin treats
            // as RED, where a plain mean of 180 would read as BLUE. The method changes the
            // caller's list: it sorts it and removes entries.
            double x = 0, y = 0;
            int cnt = 0;

            // HueListから0の値を除く
            HueList.Sort();

            // Exact zeros are removed, walking backwards so removals do not shift entries still to
            // be checked. Android returns hue 0 for any pixel with R = G = B, so greys and black
            // do not pull the average toward red.
            for (int i = HueList.Count - 1; i >= 0; i--)
            {
                if (HueList[i] == 0)
                {
                    HueList.RemoveAt(i);
                }
            }

            // With nine or more hues left, the two lowest and two highest are dropped as outliers.
            // Because the list is sorted by numeric value, not by angle, these are the values
            // nearest 0 and nearest 360.
            if (HueList.Count >= 9)
            {
                HueList.RemoveAt(HueList.Count - 1);
                HueList.RemoveAt(HueList.Count - 1);
                HueList.RemoveAt(0);
                HueList.RemoveAt(0);
            }

            // Zeros were already removed, so cnt stays 0 and the divisor is the list count.
            // Dividing both sums by the same number does not change the angle. An empty list gives
            // 0 / 0 = NaN, and a NaN average matches no range in any classifier, so the cell
            // becomes NONE.
            for (int i = 0; i < HueList.Count; i++)
            {
                if (HueList[i] != 0)
                {
                    x += Math.Cos((HueList[i] / 180 * Math.PI));
                    y += Math.Sin((HueList[i] / 180 * Math.PI));
                }
                else
                {
                    cnt++;
                }
            }

            if (HueList.Count - cnt == 0)
            {
                x /= HueList.Count;
                y /= HueList.Count;
            }
            else
            {
                x /= HueList.Count - cnt;
                y /= HueList.Count - cnt;
            }

            // Atan2 returns -180 to 180 degrees, and Fmod maps that to the range 0 to under 360.
            // For example, 110 stays 110 and -90 becomes 270.
            return Fmod((Math.Atan2(y, x) * 180 / Math.PI), 360);
        }

        /// <summary>
        /// A floored modulo: unlike the % operator, it returns a value with the sign of b. For
        /// example, Fmod(-90, 360) = -90 - (-1) * 360 = 270.
        /// </summary>
        private static double Fmod(double a, double b)
        {
            // a - b * floor(a / b)
            return a - Math.Floor(a / b) * b;
        }

        /// <summary>
        /// 吹き出しに表示するためのぷよの色を取得
        /// </summary>
        /// <param name="PuyoColor">ぷよの色の種類</param>
        public static Android.Graphics.Color GetColorFromPuyoType(int PuyoColor)
        {
            // Maps a code to a fixed Android colour for display. Both OJAMA and OJAMA_TMP show
            // grey, and NONE shows black.
            Android.Graphics.Color Colors;

            switch (PuyoColor)
            {
                case (int)PuyoType.NONE:
                    Colors = Android.Graphics.Color.Black;
                    break;
                case (int)PuyoType.RED:
                    Colors = Android.Graphics.Color.Red;
                    break;
                case (int)PuyoType.BLUE:
                    Colors = Android.Graphics.Color.Blue;
                    break;
                case (int)PuyoType.GREEN:
                    Colors = Android.Graphics.Color.Green;
                    break;
                case (int)PuyoType.YELLOW:
                    Colors = Android.Graphics.Color.Yellow;
                    break;
                case (int)PuyoType.VIOLET:
                    Colors = Android.Graphics.Color.Violet;
                    break;
                case (int)PuyoType.HEART:
                    Colors = Android.Graphics.Color.Pink;
                    break;
                case (int)PuyoType.CLYSTAL:
                    Colors = Android.Graphics.Color.Aquamarine;
                    break;
                case (int)PuyoType.OJAMA:
                    Colors = Android.Graphics.Color.Gray;
                    break;
                case (int)PuyoType.KATA:
                    Colors = Android.Graphics.Color.White;
                    break;
                case (int)PuyoType.OJAMA_TMP:
                    Colors = Android.Graphics.Color.Gray;
                    break;

                // Each chance code (base + 100) shows the same colour as its base colour. Any
                // value not listed here, such as a flagged special kind or a flagged NONE, falls
                // to the default and shows Transparent.
                case (int)PuyoType.RED_CHANCE:
                    Colors = Android.Graphics.Color.Red;
                    break;
                case (int)PuyoType.BLUE_CHANCE:
                    Colors = Android.Graphics.Color.Blue;
                    break;
                case (int)PuyoType.GREEN_CHANCE:
                    Colors = Android.Graphics.Color.Green;
                    break;
                case (int)PuyoType.YELLOW_CHANCE:
                    Colors = Android.Graphics.Color.Yellow;
                    break;
                case (int)PuyoType.VIOLET_CHANCE:
                    Colors = Android.Graphics.Color.Violet;
                    break;
                default:
                    Colors = Android.Graphics.Color.Transparent;
                    break;
            }

            return Colors;
        }
    }
}
