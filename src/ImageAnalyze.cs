/*
 * Finds game regions in a screenshot bitmap and prepares parts of it for reading.
 * PuyoAreaDetermination finds the board rectangle from near-white borders and, in from_pixel mode,
 * also stores the status-bar height in LayerService. The count-area and card-area methods build
 * fixed-proportion rectangles from that board rectangle, and the count area adds the stored
 * status-bar height, so the board search must run first. CardColorDetermination samples pixels in
 * the card rectangles and sorts them with GetCardColor's hue bands, while Monocrome and CropImage
 * produce a two-colour copy or a cut-out of a region.
 */
using Android.Graphics;
using Android.OS;
using Java.Interop;

namespace PuyottoAnlyzer
{
    class ImageAnalyze
    {
        /// <summary>解析エラーの段階（値は呼び出し側の結果コード）</summary>
        public enum ImageAnalyzeErrorLevel { BadConditionCalibration = 5 }

        /// <summary>
        /// 盤面表示エリア検出
        /// </summary>
        /// <param name="btmap"></param>
        /// <param name="strGetStatusBarOnOff"></param>
        /// <returns></returns>
        public static Rect PuyoAreaDetermination(Bitmap btmap, String strGetStatusBarOnOff)
        {
            // Finds the board with scans for a near-white pixel (every channel 230 or more) next
            // to a darker one. The left and right edges come from rows in the upper three
            // quarters, the bottom from the lowest quarter, and the top from the width, corrected
            // by a column scan. An edge whose scan finds nothing stays 0. Columns are scanned only
            // up to LayerService's hardware width.
            int intWidth = btmap.Width;
            int intHeight = btmap.Height;
            int intGameX_Start = 0;
            int intGameY_Start;
            int intGameX_End = 0;
            int intGameY_End = 0;

            int[] pixels = new int[intWidth * intHeight];
            btmap.GetPixels(pixels, 0, intWidth, 0, 0, intWidth, intHeight); // int型の一次元配列(pixels)に取得

            //スマートフォンのハードウェア上の横幅を取得する
            int intHardwareWidth = LayerService.intHardwareWidth;

            bool blFound = false;
            // Rows are tried from just above the three-quarter line upward, and the first white
            // pixel whose right neighbour is darker marks the edge one pixel inside it: white at x
            // 39 and dark at 40 gives 40.
            for (int y = intHeight * 3 / 4 - 1; y >= 0; y--)
            {
                for (int x = 0; x < intHardwareWidth; x++)
                {
                    int pixel = pixels[x + y * intWidth];

                    Android.Graphics.Color color_0 = new Android.Graphics.Color(pixel);

                    if (color_0.R > 229.5 && color_0.G > 229.5 && color_0.B > 229.5){   //左端かどうか判定
                        int pixel_1 = pixels[x + 1 + y * intWidth];

                        Android.Graphics.Color color_1 = new Android.Graphics.Color(pixel_1);

                        if (color_1.R <= 229.5 && color_1.G <= 229.5 && color_1.B <= 229.5)
                        {
                            intGameX_Start = x + 1;
                            blFound = true;
                            break;
                        }
                    }
                }
                if (blFound) break;
            }

            blFound = false;
            for (int y = intHeight * 3 / 4 - 1; y >= 0; y--)
            {
                // This is the mirror of the left scan: a white pixel whose left neighbour is
                // darker puts the end one pixel inside it.
                for (int x = intHardwareWidth - 1; x >= 0; x--)
                {
                    int pixel = pixels[x + y * intWidth];

                    Android.Graphics.Color color_0 = new Android.Graphics.Color(pixel);

                    if (color_0.R > 229.5 && color_0.G > 229.5 && color_0.B > 229.5){   //右端かどうか判定
                        int pixel_1 = pixels[x - 1 + y * intWidth];

                        Android.Graphics.Color color_1 = new Android.Graphics.Color(pixel_1);

                        if (color_1.R <= 229.5 && color_1.G <= 229.5 && color_1.B <= 229.5)
                        {
                            intGameX_End = x - 1;
                            blFound = true;
                            break;
                        }
                    }
                }
                if (blFound) break;
            }

            blFound = false;
            // The search goes column by column from just right of the left edge. Each column is
            // scanned upward through the lowest quarter, and the first white pixel with a darker
            // pixel above puts the bottom one row higher.
            for (int x = intGameX_Start + 1; x < intHardwareWidth; x++)
            {
                for (int y = intHeight - 1; y >= intHeight * 3 / 4; y--)
                {
                    int pixel = pixels[x + y * intWidth];

                    Android.Graphics.Color color_0 = new Android.Graphics.Color(pixel);

                    if (color_0.R > 229.5 && color_0.G > 229.5 && color_0.B > 229.5){   //下端かどうか判定
                        int pixel_1 = pixels[x + (y - 1) * intWidth];

                        Android.Graphics.Color color_1 = new Android.Graphics.Color(pixel_1);

                        if (color_1.R <= 229.5 && color_1.G <= 229.5 && color_1.B <= 229.5)
                        {
                            intGameY_End = y - 1;
                            blFound = true;
                            break;
                        }
                    }
                }
                if (blFound) break;
            }

            //(upper_right - upper_left)
            int Length_of_width = (intGameX_End - intGameX_Start) * 49 / 64;
            // The first top estimate uses the width: edges 100 and 1340 give 1240 × 49 / 64 = 949,
            // so the top is 949 rows above the bottom.
            intGameY_Start = intGameY_End - Length_of_width;

            // ステータスバーの状態による盤面の位置調整
            for (int i = intHeight * 2 / 3; i > intHeight / 2; i--)
            {
                // The first near-white pixel in the left-edge column, scanning up from two thirds
                // of the height to just above half, replaces the estimate with the row below it.
                // If there is none, the estimate stands.
                int pixel = pixels[intGameX_Start + i * intWidth];

                Android.Graphics.Color color_0 = new Android.Graphics.Color(pixel);

                if (color_0.R > 229.5 && color_0.G > 229.5 && color_0.B > 229.5)
                {
                    intGameY_Start = i + 1;
                    break;
                }
            }

            Rect rect = new Rect(intGameX_Start, intGameY_Start, intGameX_End, intGameY_End);

            // The probe runs after the rectangle is built, so it changes later count-area results
            // but not this one.
            if (strGetStatusBarOnOff == "from_pixel")
            {
                GetStatusBarHeightFromPixel(pixels, intWidth, intHeight, intGameX_Start);
            }

            return rect;
        }

        /// <summary>
        /// ステータスバーが表示中かどうか判定する
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="intWidth"></param>
        /// <param name="intHeight"></param>
        /// <param name="intGameX_Start"></param>
        private static void GetStatusBarHeightFromPixel(int[] pixels, int intWidth, int intHeight, int intGameX_Start)
        {
            // Walks down the left-edge column through the top quarter and stores the first row
            // whose hue is not 0. Grey, white and black all give hue 0 and are skipped, and if
            // every pixel gives 0 the stored height is not changed.
            for (int y = 0; y < intHeight / 4; y++)
            {
                int pixel = pixels[intGameX_Start + y * intWidth];

                Android.Graphics.Color color_0 = new Android.Graphics.Color(pixel);
                float hue = color_0.GetHue();
                if (hue != 0)
                {
                    LayerService.intStatusBarHeight = y;
                    break;
                }
            }
        }

        /// <summary>
        /// おじゃま数エリア座標算出
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Rect NazorikeshiNumAreaDetermination(Rect rect)
        {
            // Places the area at 287/1001 to 367/1001 of the board width from its left edge, and
            // takes its rows from that area's width, not from the board's top. A board 1001 wide
            // gives an area 80 wide spanning rows 18 to 72, and both rows are then moved down by
            // the status-bar height.
            int intWidth = rect.Width();
            int NazorikeshiNum_TopLeft_X = rect.Left + (intWidth * 287 / 1001);
            int NazorikeshiNum_TopRight_X = rect.Left + (intWidth * 367 / 1001);
            int topY = (NazorikeshiNum_TopRight_X - NazorikeshiNum_TopLeft_X) * 18 / 80;
            int bottomY = (NazorikeshiNum_TopRight_X - NazorikeshiNum_TopLeft_X) * 72 / 80;

            // ステータスバーの状態による盤面の位置調整
            topY = topY + LayerService.intStatusBarHeight;
            bottomY = bottomY + LayerService.intStatusBarHeight;

            return new Rect(NazorikeshiNum_TopLeft_X, topY, NazorikeshiNum_TopRight_X, bottomY);
        }

        /// <summary>
        /// カードエリア座標算出
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Rect[] CardAreaDetermination(Rect rect)
        {
            // Scales positions from a reference board of 1440 by 1102 into six equal squares in
            // one row above the board top, 190 units wide, with gaps of 52, then 40 three times,
            // then 80. A 1440 by 1102 board at left 0 and top 1000 gives y 752 and lefts 22, 264,
            // 494, 724, 954 and 1224.
            int rectWidth = rect.Width();
            int rectHeight = rect.Height();

            // カード領域を規定する数値
            int banmen_width = 1440;
            int banmen_height = 1102;
            int top_margin_top = 248;
            int top_margin_left = 22;
            int space_width = 52;
            int next_width = 40;
            int next_width_extra = 80;
            int card_width = 190;

            // カードエリア座標算出
            int card_width_hankei = rectWidth * card_width / banmen_width; // カード領域の大きさ
            int x1 = rect.Left + rectWidth * top_margin_left / banmen_width; // 左端position算出
            int y1 = rect.Top - rectHeight * top_margin_top / banmen_height; // 上端position算出
            Rect[] zikanRect = new Rect[6]; // 座標配列用意
            zikanRect[0] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // 1枚目のカードエリアを格納
            x1 = x1 + card_width_hankei + space_width * rectWidth / banmen_width; // 次カードの左端position算出
            zikanRect[1] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // nextさんのエリアを格納
            x1 = x1 + card_width_hankei + next_width * rectWidth / banmen_width; // 次カードの左端position算出
            zikanRect[2] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // nextさんのエリアを格納
            x1 = x1 + card_width_hankei + next_width * rectWidth / banmen_width; // 次カードの左端position算出
            zikanRect[3] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // nextさんのエリアを格納
            x1 = x1 + card_width_hankei + next_width * rectWidth / banmen_width; // 次カードの左端position算出
            zikanRect[4] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // nextさんのエリアを格納
            x1 = x1 + card_width_hankei + next_width_extra * rectWidth / banmen_width; // 拡張NEXTカードの左端position算出
            zikanRect[5] = new Rect(x1, y1, x1 + card_width_hankei, y1 + card_width_hankei); // 拡張NEXTカードのエリアを格納

            return zikanRect;
        }

        /// <summary>
        /// Returns twelve codes, card i's at index i and the same value again at i + 6. A code is
        /// set only when the pixel below the card passes the background test, so others stay 0.
        /// Offsets use only rect[0]'s size, which matches the equal squares from
        /// CardAreaDetermination.
        /// </summary>
        public static int[] CardColorDetermination(Bitmap bitmap, Rect[] rect) {
            int[] intCardColor = new int[12];

            // ビットマップの大きさ分の一次元配列を定義する
            int intWidth = bitmap.Width;
            int intHeight = bitmap.Height;
            int[] pixels = new int[intWidth * intHeight];
            bitmap.GetPixels(pixels, 0, intWidth, 0, 0, intWidth, intHeight); // int型の一次元配列(pixels)に取得

            // カード領域を規定する数値
            int width = 18 * rect[0].Width() / 175;
            int width_next = 16 * rect[0].Height() / 175;
            // height_top is negative, so the first three samples sit higher than the last three. A
            // 175-pixel card gives width 18, width_next 16 and height_top −32.
            int height_top = -32 * rect[0].Height() / 175; // 座標補正(調整ずみ)

            for (int i = 0; i < rect.Length; i++)
            {
                // data[3] to data[5] sample the card at its top-left, middle-left and bottom-left,
                // at (18,16), (4,87) and (4,167) for a 175-pixel card at 0,0, and data[0] to
                // data[2] take the same points 32 rows higher.
                int[] data = new int[6];
                int[] data_color = new int[6];

                // カラー判定用
                data[0] = pixels[rect[i].Left + width + (rect[i].Top + height_top + width_next) * intWidth]; // 0
                data[1] = pixels[rect[i].Left + width / 4 + (rect[i].Top + height_top + rect[i].Height() / 2) * intWidth]; // 1
                data[2] = pixels[rect[i].Left + width / 4 + (rect[i].Top + height_top + rect[i].Height() - width_next / 2) * intWidth]; // 2
                data[3] = pixels[rect[i].Left + width + (rect[i].Top + width_next) * intWidth]; // 0
                data[4] = pixels[rect[i].Left + width / 4 + (rect[i].Top + rect[i].Height() / 2) * intWidth]; // 1
                data[5] = pixels[rect[i].Left + width / 4 + (rect[i].Top + rect[i].Height() - width_next / 2) * intWidth]; // 2

                //近隣のカードの色を判定し、Int型に格納する
                data_color[0] = GetCardColor(data[0]);
                data_color[1] = GetCardColor(data[1]);
                data_color[2] = GetCardColor(data[2]);
                data_color[3] = GetCardColor(data[3]);
                data_color[4] = GetCardColor(data[4]);
                data_color[5] = GetCardColor(data[5]);

                // カード下部の色による判定
                int pixel = pixels[rect[i].Right - (width * 2) + (rect[i].Bottom + width_next) * intWidth];

                // The probe is width × 2 left of the right edge and width_next below the bottom.
                // It passes if it is dark grey with every channel from 40 to 60, or if its green
                // is 230 or more.
                Android.Graphics.Color color = new Android.Graphics.Color(pixel);
                if (color.R >= 40 && color.R <= 60 && color.G >= 40 && color.G <= 60 && color.B >= 40 && color.B <= 60 // Puyosim
                    || color.G >= 230) // ぷよぷよクエスト
                { // 単色判定
                    // If the three samples on the card itself agree, their code is used. Otherwise
                    // the highest raised sample decides, and this rectangle in the caller's array
                    // is moved up by height_top.
                    if (data_color[3] == data_color[5] && data_color[4] == data_color[5])
                    {
                        intCardColor[i] = data_color[3]; // カードの色
                        intCardColor[i + 6] = data_color[3]; // NEXTの色
                    }
                    else
                    {
                        intCardColor[i] = data_color[0];
                        intCardColor[i + 6] = data_color[0];
                        //位置補正
                        rect[i].Top = rect[i].Top + height_top;
                        rect[i].Bottom = rect[i].Bottom + height_top;
                    }
                }
            }
            return intCardColor;
        }

        /// <summary>
        /// Hue 350 and above, or below 20 but not 0, gives 1. From 24 to below 65, and exactly 0,
        /// gives 4. From 70 to below 135 gives 3, from 140 to below 241 gives 2, from 261 to below
        /// 307 gives 5, and the gaps give 0. Grey pixels have hue 0 and so get 4.
        /// </summary>
        private static int GetCardColor(int pixel)
        {
            int intCardColor;

            Android.Graphics.Color color = new Android.Graphics.Color(pixel);
            float hue = color.GetHue(); // HSV形式のHを算出する

            if ((350 <= hue || hue < 20) && hue != 0)
            {
                intCardColor = 1;

            }
            else if ((24 <= hue && hue < 65) || hue == 0)
            {
                intCardColor = 4;
            }
            else if (70 <= hue && hue < 135)
            {
                intCardColor = 3;
            }
            else if (140 <= hue && hue < 241)
            {
                intCardColor = 2;
            }
            else if (261 <= hue && hue < 307)
            {
                intCardColor = 5;
            }
            else
            {
                intCardColor = 0;
            }

            return intCardColor;
        }

        /// <summary>
        /// 見やすく縁取りするモノクロ化
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Bitmap Monocrome(Bitmap bitmap, Rect rect, String strPattern)
        {
            // Works on a mutable ARGB_8888 copy, so the input bitmap is not changed and pixels
            // outside rect keep their colours. Each pixel from Left to Right and Top to Bottom,
            // both inclusive, becomes pure white or black by hue, and an unknown pattern takes the
            // default branch.
            Bitmap Bitmap_mono = bitmap.Copy(Bitmap.Config.Argb8888, true);

            for (int x = rect.Left; x <= rect.Right; x++)
            {
                for (int y = rect.Top; y <= rect.Bottom; y++)
                {
                    // 画像上で青っぽい部分を検出する - モノクロ
                    int intPixelColor = Bitmap_mono.GetPixel(x, y);

                    Android.Graphics.Color color = new Android.Graphics.Color(intPixelColor);
                    float hue = color.GetHue(); // HSV形式のHを算出する
                    float saturation = color.GetSaturation(); // HSV形式のSを算出する

                    switch (strPattern)
                    {
                        // pattern2 makes only hues 235–250 white and pattern4 is its inverse.
                        // pattern3 makes hues 166–259 black and the default branch is its inverse.
                        case "pattern2":
                            if (235 <= hue && hue <= 250)
                            {
                                color = Android.Graphics.Color.White;

                            }
                            else
                            {
                                color = Android.Graphics.Color.Black;
                            }
                            break;
                        case "pattern3":
                            if (166 <= hue && hue <= 259)
                            {
                                color = Android.Graphics.Color.Black;
                            }
                            else
                            {
                                color = Android.Graphics.Color.White;
                            }
                            break;
                        case "pattern4":
                            if (235 <= hue && hue <= 250)
                            {
                                color = Android.Graphics.Color.Black;
                            }
                            else
                            {
                                color = Android.Graphics.Color.White;
                            }
                            break;
                        case "pattern6":   
                            // The hue tests together cover hues up to 75 and from 300 up, so only
                            // hues above 75 and below 300 with saturation of 0.2 or more become
                            // white.
                            if ((300 <= hue || hue < 45) || (45 <= hue && hue <= 75) || saturation < 0.2)
                            {
                                color = Android.Graphics.Color.Black;
                            }
                            else
                            {
                                color = Android.Graphics.Color.White;
                            }
                            break;
                        default:
                            if (166 <= hue && hue <= 259)
                            {
                                color = Android.Graphics.Color.White;

                            }
                            else
                            {
                                color = Android.Graphics.Color.Black;
                            }
                            break;
                    }

                    Bitmap_mono.SetPixel(x, y, color);
                }
            }

            return Bitmap_mono;
        }

        /// <summary>
        /// ビット画像を切り取る
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Bitmap CropImage(Bitmap bitmap, Rect rect)
        {
            // Cuts rect out with no matrix and no filtering, so the rectangle must lie inside the
            // bitmap.
            return Bitmap.CreateBitmap(bitmap, rect.Left, rect.Top, rect.Width(), rect.Height(), null, false);
        }
    }
}
