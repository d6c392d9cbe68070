/*
 * Draws the analysis result over the whole screen, in the same screen pixels as the board points
 * kept in its statics: the best route and the chain step of each cell it pops (modes 1 and 2), the
 * colours read from the board (3 and 4), the user's marks (97) and the capture frames (98). The
 * statics also hold the board area, the user's marks and values shared with the analysis.
 * SetAnalyzeResult copies what it is to draw when it is called, because the analysis runs on a
 * worker thread and the accessibility service empties the route list while tracing it; the copy is
 * drawn on the looper after PostInvalidate.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using System;
using System.Collections.Generic;

namespace PuyottoAnlyzer
{
    public class ResultView : View
    {
        #region// 解析と画面で共有する値
        /// <summary>ぷよ配置認識領域（画面座標）</summary>
        public static Rect rctPuyoArea = new Rect();
        /// <summary>なぞり消し数認識領域（画面座標）</summary>
        public static Rect rctNazorikesiArea = new Rect();
        /// <summary>盤面48マスの中心座標（x + 8 * y）。nullのときは次の解析で求め直す</summary>
        public static Point[] PuyoPoints;
        /// <summary>ネクスト8マスの中心座標</summary>
        public static Point[] NextPuyoPoints;
        /// <summary>なぞらないマス（ロック）</summary>
        public static bool[] NotDelPuyoPoints = new bool[PuyoInfo.PUYO_XY];
        /// <summary>消すマス（配色変更の消す指定）</summary>
        public static bool[] DelPuyoPoints = new bool[PuyoInfo.PUYO_XY];
        /// <summary>手動で変えた色（0は変更なし）</summary>
        public static int[] ChangePuyoColors = new int[PuyoInfo.PUYO_XY];
        public static int[] ChangeNextPuyoColors = new int[PuyoInfo.PUYO_X];
        /// <summary>チャンス時に見た目の変わったマスの色</summary>
        public static int[] ChancePuyoColors = new int[PuyoInfo.PUYO_XY];
        public static int[] ChanceNextPuyoColors = new int[PuyoInfo.PUYO_X];
        /// <summary>ブーストのついたマス</summary>
        public static bool[] BoostPuyoPoints = new bool[PuyoInfo.PUYO_XY];
        /// <summary>ぬりかえる色（0はなし）</summary>
        public static int NurikaePuyoColor;
        /// <summary>ぬりかえるマスとその色</summary>
        public static int[] NurikaePuyoColors = new int[PuyoInfo.PUYO_XY];
        /// <summary>ぬりかえる個数（設定の初期表示と同じ8）</summary>
        public static int NurikaePuyoNum = 8;
        /// <summary>連鎖・色ごとの分離数（表示用）</summary>
        public static int[] ResultBunriNum;
        public static int[,,] ResultBunriNum2;
        /// <summary>自動認識したなぞり消し数（0は認識なし）。outで渡すのでフィールド</summary>
        public static int AutoNazorikesi;
        /// <summary>なぞり消し数の自動認識</summary>
        public static bool blNazorikesiAuto;
        #endregion

        /// <summary>読み取った盤面の色</summary>
        public int[] PuyoColors = new int[PuyoInfo.PUYO_XY];
        /// <summary>読み取ったネクストの色</summary>
        public int[] NextPuyoColors = new int[PuyoInfo.PUYO_X];
        /// <summary>最善のなぞり順</summary>
        public PuyoNode BestNode;

        /// <summary>描く内容。SetAnalyzeResultで作り直し、OnDrawで順に描く</summary>
        List<Action<Canvas>> drawItems = new List<Action<Canvas>>();
        Paint paint;

        public ResultView(Context? context, IAttributeSet? attrs) : base(context, attrs)
        {
            paint = new Paint();
            paint.AntiAlias = true;
        }

        /// <summary>
        /// 解析結果を表示（1,2:なぞり順と連鎖数 3,4:読み取った色 97:手動の指定 98:認識枠）
        /// </summary>
        public void SetAnalyzeResult(int intMode)
        {
            List<Action<Canvas>> items = new List<Action<Canvas>>();
            // Half the column pitch: the size of every mark drawn on a cell.
            float r = rctPuyoArea.Width() / (float)(PuyoInfo.PUYO_X * 2);

            switch (intMode)
            {
                case 1:
                case 2:
                    // The route is copied as screen points now; the cells are (column, row).
                    List<Point> route = new List<Point>();
                    foreach (var dp in BestNode.DeletePuyoPointOrder)
                    {
                        route.Add(PuyoPoints[dp.X + PuyoInfo.PUYO_X * dp.Y]);
                    }
                    items.Add(canvas =>
                    {
                        paint.SetStyle(Paint.Style.Stroke);
                        paint.StrokeWidth = r / 4;
                        paint.Color = Color.Argb(200, 255, 255, 255);
                        for (int i = 1; i < route.Count; i++)
                        {
                            canvas.DrawLine(route[i - 1].X, route[i - 1].Y, route[i].X, route[i].Y, paint);
                        }
                    });
                    // 始点
                    AddCircle(items, route[0], r / 2, Color.Argb(200, 255, 255, 255), Paint.Style.Fill);
                    for (int i = 0; i < PuyoPoints.Length; i++)
                    {
                        if (BestNode.PuyoRensaInfo[i] != null)
                        {
                            AddText(items, PuyoPoints[i], BestNode.PuyoRensaInfo[i], r);
                        }
                    }
                    for (int i = 0; i < NextPuyoPoints.Length; i++)
                    {
                        if (BestNode.NextPuyoRensaInfo[i] != null)
                        {
                            AddText(items, NextPuyoPoints[i], BestNode.NextPuyoRensaInfo[i], r);
                        }
                    }
                    break;
                case 3:
                case 4:
                    for (int i = 0; i < PuyoPoints.Length; i++)
                    {
                        AddCircle(items, PuyoPoints[i], r / 2, PuyoInfo.GetColorFromPuyoType(PuyoColors[i]), Paint.Style.Fill);
                    }
                    for (int i = 0; i < NextPuyoPoints.Length; i++)
                    {
                        AddCircle(items, NextPuyoPoints[i], r / 2, PuyoInfo.GetColorFromPuyoType(NextPuyoColors[i]), Paint.Style.Fill);
                    }
                    break;
                case 97:
                    // ロックは枠、消すは×、色変更は塗り、ぬりかえは輪
                    for (int i = 0; i < PuyoPoints.Length; i++)
                    {
                        Point p = PuyoPoints[i];
                        if (NotDelPuyoPoints[i])
                        {
                            AddFrame(items, p.X - r, p.Y - r, p.X + r, p.Y + r, r, Color.White);
                        }
                        if (DelPuyoPoints[i])
                        {
                            items.Add(canvas =>
                            {
                                paint.SetStyle(Paint.Style.Stroke);
                                paint.StrokeWidth = r / 6;
                                paint.Color = Color.Red;
                                canvas.DrawLine(p.X - r / 2, p.Y - r / 2, p.X + r / 2, p.Y + r / 2, paint);
                                canvas.DrawLine(p.X - r / 2, p.Y + r / 2, p.X + r / 2, p.Y - r / 2, paint);
                            });
                        }
                        if (ChangePuyoColors[i] != 0)
                        {
                            AddCircle(items, p, r / 2, PuyoInfo.GetColorFromPuyoType(ChangePuyoColors[i]), Paint.Style.Fill);
                        }
                        if (NurikaePuyoColors[i] != 0)
                        {
                            AddCircle(items, p, r * 0.8f, PuyoInfo.GetColorFromPuyoType(NurikaePuyoColors[i]), Paint.Style.Stroke);
                        }
                    }
                    for (int i = 0; i < NextPuyoPoints.Length; i++)
                    {
                        if (ChangeNextPuyoColors[i] != 0)
                        {
                            AddCircle(items, NextPuyoPoints[i], r / 2, PuyoInfo.GetColorFromPuyoType(ChangeNextPuyoColors[i]), Paint.Style.Fill);
                        }
                    }
                    break;
                case 98:
                    // The point arrays are null here, so only the two frames are drawn.
                    AddFrame(items, rctPuyoArea.Left, rctPuyoArea.Top, rctPuyoArea.Right, rctPuyoArea.Bottom, r, Color.Yellow);
                    AddFrame(items, rctNazorikesiArea.Left, rctNazorikesiArea.Top, rctNazorikesiArea.Right, rctNazorikesiArea.Bottom, r, Color.Cyan);
                    break;
            }

            drawItems = items;
            // Modes 1 to 4 are called from a worker thread, so the redraw goes through the looper.
            PostInvalidate();
        }

        /// <summary>表示を消す（なぞり順も消すので、消した後になぞることはない）</summary>
        public void ClearResult()
        {
            BestNode = null;
            drawItems = new List<Action<Canvas>>();
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            foreach (Action<Canvas> item in drawItems)
            {
                item(canvas);
            }
        }

        private void AddCircle(List<Action<Canvas>> items, Point p, float radius, Color color, Paint.Style style)
        {
            items.Add(canvas =>
            {
                paint.SetStyle(style);
                paint.StrokeWidth = radius / 4;
                paint.Color = color;
                canvas.DrawCircle(p.X, p.Y, radius, paint);
            });
        }

        /// <summary>連鎖数（白い円に黒字、マスの中央）</summary>
        private void AddText(List<Action<Canvas>> items, Point p, string text, float r)
        {
            AddCircle(items, p, r * 0.6f, Color.White, Paint.Style.Fill);
            items.Add(canvas =>
            {
                paint.SetStyle(Paint.Style.Fill);
                paint.TextSize = r;
                paint.Color = Color.Black;
                canvas.DrawText(text, p.X - r * 0.28f * text.Length, p.Y + r * 0.36f, paint);
            });
        }

        private void AddFrame(List<Action<Canvas>> items, float left, float top, float right, float bottom, float r, Color color)
        {
            items.Add(canvas =>
            {
                paint.SetStyle(Paint.Style.Stroke);
                paint.StrokeWidth = r / 6;
                paint.Color = color;
                canvas.DrawRect(left, top, right, bottom, paint);
            });
        }
    }
}
