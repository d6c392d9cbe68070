using System.Globalization;
using Android.App;
using Android.Graphics;
using StandIn;
using Xunit;
using static PuyottoAnlyzer.Tests.OverlayTests;

namespace PuyottoAnlyzer.Tests
{
    /// <summary>The trace-count mode reads the number in the trace-count area through Tesseract and ML Kit.</summary>
    public class OcrTests : PhoneTest
    {
        /// <summary>The digits 0-9 as 5x7 pixel glyphs, row by row.</summary>
        private static readonly string[] Font =
        {
            "01110100011001110101110011000101110", "00100011000010000100001000010001110", "01110100010000100010001000100011111",
            "11111000100010000010000011000101110", "00010001100101010010111110001000010", "11111100001111000001000011000101110",
            "00110010001000011110100011000101110", "11111000010001000100010000100001000", "01110100011000101110100011000101110",
            "01110100011000101111000010001001100",
        };

        /// <summary>The text drawn in blue (the colour pattern1 keeps) at 3 screen pixels a font pixel, centred in the area.</summary>
        private static Bitmap WithNumber(Bitmap screen, Rect area, string text)
        {
            const int scale = 3;
            int left = (area.Left + area.Right - (text.Length * 6 - 1) * scale) / 2, top = (area.Top + area.Bottom - 7 * scale) / 2;
            for (int i = 0; i < text.Length; i++)
                for (int p = 0; p < 35; p++)
                    if (Font[text[i] - '0'][p] == '1')
                        for (int y = 0; y < scale; y++)
                            for (int x = 0; x < scale; x++)
                                screen.SetPixel(left + (i * 6 + p % 5) * scale + x, top + p / 5 * scale + y, Color.Rgb(40, 90, 230));
            return screen;
        }

        /// <summary>The trace-count mode unlocked and switched on, the overlay started and calibrated, accessibility on.</summary>
        private void StartCalibrated()
        {
            Application.Context.GetSharedPreferences("Rewarded", Android.Content.FileCreationMode.Private).Edit().PutBoolean("NazoriExpDateChecked", true)
                .PutString("NazoriExpDate", DateTime.Now.AddDays(1).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture)).Commit();
            Start(GameScreen(Board, Next));
            Do("accessibility on");
            Calibrate();
            Assert.True(ToastShown(SavedToast));
        }

        /// <summary>The cells traced after a fab_camera tap: the held stroke's points less its start and its end.</summary>
        private static int TracedCells()
        {
            Assert.True(Until(() => Phone.Gestures.Count == 2));
            return Phone.Gestures[0].GetStroke(0).Path.Points.Count() - 2;
        }

        [Fact]
        public void NumberInTheAreaIsReadAndBoundsTheRoute()
        {
            StartCalibrated();
            Phone.SetScreen(WithNumber(GameScreen(Board, Next), ResultView.rctNazorikesiArea, "3"));
            Do("tap fab_camera");

            Assert.InRange(TracedCells(), 1, 3);
            Assert.Equal(3, ResultView.AutoNazorikesi);
        }

        [Fact]
        public void EmptyAreaFallsBackToThePanelsLengthWithTheToast()
        {
            StartCalibrated();
            Do("tap fab_camera");

            Assert.True(ToastShown("なぞり消し数を自動認識できませんでした。設定値を使います"));
            Assert.InRange(TracedCells(), 4, 5);
            Assert.Equal(0, ResultView.AutoNazorikesi);
        }
    }
}
