/*
 * Builds a synthetic 1080x2400 game screen from a board array and a next row, starts the overlay
 * service on it, and checks calibration, cell reading, the traced gesture for the best route, and
 * the clear and close buttons. Board, Next, RowY, GameScreen, Calibrate, Until and ToastShown are
 * shared with OcrTests and PanelTests through using static. The service works off the test's
 * thread, so its results are polled with Until. Toasts are found by scanning the overlay windows
 * for an AnyText view with the exact text.
 */
using Android.Graphics;
using Android.Widget;
using PuyottoAnlyzer;
using StandIn;
using Xunit;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The overlay service as the phone starts it after Start, on a synthetic game screen.</summary>
    public class OverlayTests : PhoneTest
    {
        /// <summary>Every piece type on the field; the next row holds the special kinds (board[x + 8*y], row 0 at the top).</summary>
        public static readonly int[] Board =
        {
            1,2,3,4,5,6,7,8,
            9,1,2,3,4,5,6,7,
            1,1,2,2,3,3,4,4,
            5,5,1,1,2,2,3,3,
            4,4,5,5,1,1,2,2,
            3,3,4,4,5,5,8,9,
        };
        public static readonly int[] Next = { 7, 8, 9, 6, 1, 2, 3, 4 };
        /// <summary>
        /// The centre y of each of the six field rows, about 120.5 px apart; columns are centred at
        /// 92 + 128·x, so each cell sits in a 128x120 slot.
        /// </summary>
        internal static readonly int[] RowY = { 1436, 1556, 1677, 1798, 1918, 2039 };

        /// <summary>A 1080x2400 screen: black, a white frame round the board area Rect(28,1316,1052,2100) on the
        /// game's background, field pieces as discs of radius 52, next pieces of radius 24 in the frame's top band.</summary>
        public static Bitmap GameScreen(int[] board, int[] next, bool frame = true)
        {
            // ARGB8888 keeps every colour set by SetPixel exact for the classifier to read back.
            var b = Bitmap.CreateBitmap(1080, 2400, Bitmap.Config.Argb8888);
            Fill(b, 0, 0, 1079, 2399, Color.Black);
            // A 4 px white border round the board area; calibration looks for it, and without it
            // the area is reported as bad.
            if (frame) Fill(b, 24, 1312, 1056, 2104, Color.White);
            Fill(b, 28, 1316, 1052, 2100, Color.Rgb(185, 210, 205));
            // Cell i is drawn at column i % 8 and row i / 8, e.g. i = 9 lands at x = 220, y =
            // 1556.
            for (int i = 0; i < 48; i++) Disc(b, 92 + 128 * (i % 8), RowY[i / 8], 52, board[i], false);
            // The next row lies at y 1345, 29 px inside the area's top edge, with smaller discs.
            for (int x = 0; x < 8; x++) Disc(b, 92 + 128 * x, 1345, 24, next[x], true);
            return b;
        }

        /// <summary>
        /// It must match the shown text exactly, because ToastShown compares the strings for
        /// equality.
        /// </summary>
        internal const string SavedToast = "ぷよエリアを保存しました。設定値の保存は【読込】から【プリセット保存】を利用してください。";

        /// <summary>The settings panel: the skin the screen is drawn in ("1:グミ"), then 読込 (btnSave).</summary>
        internal static void Calibrate() => Do("tap fab_setting", "set PuyoPicker1 1", "set PuyoPicker1 0", "tap btnSave");

        /// <summary>Lets the phone run until the condition holds (at most 10 s).</summary>
        internal static bool Until(Func<bool> done)
        {
            // Up to 500 checks 20 ms apart, about 10 s; the final Run re-evaluates so the answer
            // reflects the state after the last wait.
            for (int i = 0; i < 500 && !Phone.Run(done); i++) Phone.Wait(20);
            return Phone.Run(done);
        }

        /// <summary>
        /// Windows without an AnyText view yield null and never match.
        /// </summary>
        internal static bool ToastShown(string text) =>
            Until(() => Phone.Windows.Any(w => w.Root.FindViewById<TextView>(Resource.Id.AnyText)?.Text == text));

        /// <summary>
        /// The last drawing's operations, or an empty list when nothing has been drawn, read on the
        /// phone's thread.
        /// </summary>
        private static List<string> Drawn() => Phone.Run(() => LayerService.resultView.LastDrawing?.Operations ?? new List<string>());

        [Fact]
        public void CalibrationFindsTheFramedBoardAndReadsEveryCell()
        {
            Start(GameScreen(Board, Next));
            Calibrate();

            Assert.True(ToastShown(SavedToast));
            var area = ResultView.rctPuyoArea;
            // The detected area is the inner background rectangle, without the white frame.
            Assert.Equal((28, 1316, 1052, 2100), (area.Left, area.Top, area.Right, area.Bottom));
            Assert.Equal(Board, LayerService.resultView.PuyoColors);
            Assert.Equal(Next, LayerService.resultView.NextPuyoColors);
            // One circle per field cell and next piece: 48 + 8 = 56.
            Assert.Equal(56, Drawn().Count(o => o.StartsWith("circle")));
        }

        [Fact]
        public void CameraTapTracesTheBestRouteThroughTheCellCentres()
        {
            Start(GameScreen(Board, Next));
            Calibrate();
            Assert.True(ToastShown(SavedToast));
            // Accessibility must be on for the route to be played as gestures.
            Do("accessibility on", "tap fab_camera");

            Assert.True(Until(() => Phone.Gestures.Count == 2));
            // The same analyser is run on the known board to get the expected route and damage;
            // Result waits for the task.
            var expected = new NazoriAnalyzeAI().GetBestRootsParallel(Board, Next).Result;
            Assert.Equal(expected.intDamage, LayerService.resultView.BestNode.intDamage);
            // Maps each route cell (x, y) to its calibrated centre at index x + 8·y, as float
            // pairs to match the path points.
            var centres = expected.DeletePuyoPointOrder.Select(p => ResultView.PuyoPoints[p.X + 8 * p.Y]).Select(p => ((float)p.X, (float)p.Y));
            var held = Phone.Gestures[0].GetStroke(0);
            Assert.True(held.WillContinue);
            // The held stroke runs from a start point through the centres to an end point, so
            // dropping its first and last points leaves the centres.
            Assert.Equal(centres, held.Path.Points.Skip(1).SkipLast(1));
            Assert.False(Phone.Gestures[1].GetStroke(0).WillContinue);
            // The second gesture is a single point at the held stroke's end, and it ends the
            // stroke.
            Assert.Equal(new[] { held.Path.Points.Last() }, Phone.Gestures[1].GetStroke(0).Path.Points);
            Assert.Contains(Drawn(), o => o.StartsWith("line"));
        }

        [Fact]
        public void AnOlderStoredSkinStillReadsTheNextRow()
        {
            // A bare number other than "1" is no skin key, so both rows go to the default classifier.
            Android.App.Application.Context.GetSharedPreferences("pref", Android.Content.FileCreationMode.Private).Edit().PutString("spnPuyoShurui", "2").Commit();
            // Only types 1 to 6, which the default classifier reads.
            var next = new[] { 1, 2, 3, 4, 5, 6, 1, 2 };
            Start(GameScreen(Board, next));
            // No skin is picked here, so the stored "2" is used.
            Do("tap fab_setting", "tap btnSave");

            Assert.True(ToastShown(SavedToast));
            Assert.Equal(next, LayerService.resultView.NextPuyoColors);
        }

        [Fact]
        public void AnalysisBeforeCalibrationAsksForTheSave()
        {
            Start(GameScreen(Board, Next));
            Do("tap fab_camera");

            Assert.True(ToastShown("「設定」ボタンから保存を行ってください。"));
        }

        [Fact]
        public void CalibrationOnAFramelessScreenReportsABadArea()
        {
            Start(GameScreen(Board, Next, frame: false));
            Calibrate();

            Assert.True(ToastShown("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。"));
        }

        [Fact]
        public void ClearWipesTheDrawingAndCloseStopsTheService()
        {
            Start(GameScreen(Board, Next));
            Calibrate();
            Assert.True(ToastShown(SavedToast));

            // Clear empties the drawing; close stops the service, leaves only toast windows and
            // returns to MainActivity.
            Do("tap fab_clear");
            Assert.Empty(Drawn());
            Do("tap fab_close");
            Assert.Empty(Phone.Services);
            Assert.All(Phone.Windows, w => Assert.Equal("toast_anywhere", w.Root.LayoutName));
            Assert.IsType<MainActivity>(Phone.TopActivity);
        }

        private static void Fill(Bitmap b, int l, int t, int r, int bottom, Color c)
        {
            // Both bounds are inclusive, so (0, 0, 1079, 2399) covers the whole 1080x2400 bitmap.
            for (int y = t; y <= bottom; y++) for (int x = l; x <= r; x++) b.SetPixel(x, y, c);
        }

        private static void Disc(Bitmap b, int cx, int cy, int radius, int type, bool next)
        {
            // Scans the bounding square and paints points with dx² + dy² ≤ r².
            for (int dy = -radius; dy <= radius; dy++)
                for (int dx = -radius; dx <= radius; dx++)
                    if (dx * dx + dy * dy <= radius * radius) b.SetPixel(cx + dx, cy + dy, Piece(type, next, dx, dy));
        }

        /// <summary>
        /// Type 7 is split in quadrants on the field and in bands in the next row; types 8 and 9
        /// are close greys that differ between field and next; empty field cells take the
        /// background colour.
        /// </summary>
        private static Color Piece(int type, bool next, int dx, int dy) => type switch
        {
            1 => Color.Rgb(230, 40, 30),
            2 => Color.Rgb(30, 150, 230),
            3 => Color.Rgb(40, 200, 60),
            4 => Color.Rgb(230, 200, 30),
            5 => Color.Rgb(150, 40, 220),
            6 => Color.Rgb(240, 40, 130),
            7 when next => dy < 4 ? Color.Rgb(40, 190, 230) : dx >= 4 ? Color.Rgb(200, 40, 230) : Color.Rgb(230, 40, 80),
            7 => dy < 0 ? (dx < 0 ? Color.Rgb(40, 200, 200) : Color.Rgb(230, 200, 30)) : (dx < 0 ? Color.Rgb(240, 40, 120) : Color.Rgb(150, 40, 220)),
            8 => next ? Color.Rgb(120, 123, 135) : Color.Rgb(128, 128, 128),
            9 => next ? Color.Rgb(110, 110, 120) : Color.Rgb(100, 100, 110),
            _ => next ? Color.Black : Color.Rgb(185, 210, 205), // an empty next slot is dark
        };
    }
}
