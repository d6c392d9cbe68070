/*
 * Simulates one trace path on an 8-column by 6-row board and scores it, for a search that grows
 * paths one cell at a time. A node copies the board, the per-column next row and the per-cell
 * trace counts. Its constructor runs GetResult, which clears or repaints traced cells and then
 * repeats gravity, group removal and next-piece drops until nothing changes, tallying removals per
 * chain step and colour into Result and ResultBunriNum. One of three scorers then turns those
 * tallies into intDamage, according to LayerService.intYusen. The node's board is then reset to
 * its inputs so that GetNextAllNodes can extend the path from the untouched board.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// One node of the path search. Boards are flat arrays indexed x + 8 * y, with y = 0 the top
    /// row. Next pieces are held per column in an 8-slot array. Result tallies use the slot rensa +
    /// 17 * type.
    /// </summary>
    public class PuyoNode
    {
        /// <summary>
        /// Start of the path, passed unchanged from parent to child by GetNextAllNodes.
        /// </summary>
        public int start_x, start_y;
        /// <summary>
        /// Current end of the path; children are generated around this cell.
        /// </summary>
        public int point_x, point_y;

        /// <summary>
        /// Working board and next row. GetResult changes them during the simulation, and the
        /// constructor restores them afterwards.
        /// </summary>
        public int[] NowPuyoColor;
        public int[] NowNextPuyoColor;
        /// <summary>
        /// Origin labels that move with each piece during the simulation: "xy" for a board cell and
        /// a single digit for a next column. GetRensaInfo reads them to map a removed piece back to
        /// where it started.
        /// </summary>
        public string[] NowPointPuyoColor;
        public string[] NowPointNextPuyoColor;
        /// <summary>
        /// One-based chain number at which the piece from each original board cell or next column
        /// was removed; entries stay null if it never was.
        /// </summary>
        public string[] PuyoRensaInfo;
        public string[] NextPuyoRensaInfo;

        /// <summary>
        /// Board and next row as they stood after the simulation ended.
        /// </summary>
        public int[] LastPuyoColor;
        public int[] LastNextPuyoColor;

        public int[] NurikaePuyoColor;
        public int[] DeletePuyoPoint;
        public List<Point> DeletePuyoPointOrder;

        /// <summary>
        /// Pieces removed, by chain step and type, at index rensa + 17 * type. Marked values over
        /// 100 are folded onto their base type.
        /// </summary>
        public int[] Result;
        /// <summary>
        /// Number of separate groups removed, by chain step and base colour, in the same layout as
        /// Result.
        /// </summary>
        public int[] ResultBunriNum;

        /// <summary>
        /// Score of this path. Larger is better, and it is built from the weighted terms of the
        /// chosen scorer.
        /// </summary>
        public int intDamage;
        public int intChancePuyoVanishNum;
        public int intRensaNum;

        public long lngPointer = 0;

        /// <summary>
        /// Set when the path clears the board and earns the all-clear bonus. blDropAfterDel is set
        /// by DropPuyo when pieces dropped from the next row went on to cause more chains; a path
        /// with it set gets no all-clear bonus.
        /// </summary>
        public bool blAllDel = false;
        public bool blDropAfterDel = false;

        /// <summary>
        /// Chain steps that Result can hold (indices 0 to 16).
        /// </summary>
        public const int MAX_RENSA_NUM = 17;
        /// <summary>
        /// Group slots per colour per chain step in ResultView.ResultBunriNum2.
        /// </summary>
        public const int MAX_BUNRI_NUM = 5;
        /// <summary>
        /// Type slots per chain step in Result (types 0 to 10).
        /// </summary>
        public const int PUYO_TYPE_NUM = 11;
        /// <summary>
        /// Smallest connected group that is removed normally; PUYO_SPECIAL_DEL_NUM lowers it to 3
        /// in special mode.
        /// </summary>
        public const int PUYO_DEL_NUM = 4;
        const int PUYO_SPECIAL_DEL_NUM = 3;

        /// <summary>
        /// Eight neighbour offsets used for tracing: up, down, right and left first, then the four
        /// diagonals.
        /// </summary>
        private readonly int[] dx = new int[] { 0, 0, 1, -1, 1, -1, 1, -1 };
        private readonly int[] dy = new int[] { -1, 1, 0, 0, 1, 1, -1, -1 };

        public PuyoNode()
        {
        }

        /// <summary>
        /// 解析用コンストラクタ
        /// </summary>
        /// <param name="PuyoColor">盤面の配列</param>
        /// <param name="NextPuyoColor">ネクストの配列</param>
        /// <param name="px">盤面の左右位置</param>
        /// <param name="py">盤面の上下位置</param>
        /// <param name="DeletePuyo">ぬきつかれぷよの配列</param>
        /// <param name="sx">始点のX座標</param>
        /// <param name="sy">始点のY座標</param>
        public PuyoNode(int[] PuyoColor, int[] NextPuyoColor, int px, int py, int[] DeletePuyo, int sx, int sy, List<Point> DeletePuyoOrder)
        {
            // Analysis constructor: simulates the path on copies of the inputs, scores it, then
            // puts the inputs back so the node can be expanded.
            this.start_x = sx;
            this.start_y = sy;

            this.point_x = px;
            this.point_y = py;

            // Arrays are fixed at 48 cells and 8 next slots, and the inputs are copied in. The
            // simulation therefore never changes the caller's arrays, which GetNextAllNodes reuses
            // for sibling nodes.
            this.NowPuyoColor = new int[PuyoInfo.PUYO_XY];
            this.NowNextPuyoColor = new int[PuyoInfo.PUYO_X];
            this.DeletePuyoPoint = new int[PuyoInfo.PUYO_XY];
            System.Array.Copy(PuyoColor, this.NowPuyoColor, PuyoColor.Length);
            System.Array.Copy(NextPuyoColor, this.NowNextPuyoColor, NextPuyoColor.Length);
            System.Array.Copy(DeletePuyo, this.DeletePuyoPoint, DeletePuyo.Length);
            // The trace order list is copied as well, because the parent appends to and removes
            // from its own list around each child.
            this.DeletePuyoPointOrder = new List<Point>(DeletePuyoOrder);

            // Each cell starts labelled with its own x then y digit, so "35" is column 3, row 5,
            // index 43.
            this.NowPointPuyoColor = new string[] {"00","10","20","30","40","50","60","70",
                                                   "01","11","21","31","41","51","61","71",
                                                   "02","12","22","32","42","52","62","72",
                                                   "03","13","23","33","43","53","63","73",
                                                   "04","14","24","34","44","54","64","74",
                                                   "05","15","25","35","45","55","65","75"};
            this.NowPointNextPuyoColor = new string[] { "0", "1", "2", "3", "4", "5", "6", "7" };
            this.PuyoRensaInfo = new string[PuyoInfo.PUYO_XY];
            this.NextPuyoRensaInfo = new string[PuyoInfo.PUYO_X];
            // Runs the whole simulation. This changes NowPuyoColor, NowNextPuyoColor and the
            // labels, and fills Result, ResultBunriNum and intChancePuyoVanishNum. It returns the
            // number of chain steps.
            this.intRensaNum = GetResult(this.NowPuyoColor, this.NowNextPuyoColor, this.DeletePuyoPoint, true);

            // The scorers get the original PuyoColor parameter, not the simulated board, so they
            // can see what colour each traced cell held.
            switch (LayerService.intYusen)
            {
                case 0:
                    this.intDamage = CalcRensaCount(PuyoColor, this.Result, this.DeletePuyoPoint);
                    break;
                case 1:
                    this.intDamage = CalcDeleteCount(PuyoColor, this.Result, this.DeletePuyoPoint);
                    break;
                case 2:
                    this.intDamage = CalcDamage(PuyoColor, this.Result, this.DeletePuyoPoint, this.ResultBunriNum);
                    break;
            }

            // One-chain mode favours short chains: 1 chain adds 100000 * 16 = 1,600,000, while 3
            // chains add 1,400,000. A path that causes no chain gets nothing.
            if (NazoriAnalyzeAI.blOneChainMode && this.intRensaNum != 0)
            {
                this.intDamage += 100000 * (MAX_RENSA_NUM - this.intRensaNum);
            }
            // All-clear bonus: 1,000,000 when LayerService.blAllDel is set, otherwise 1000. It is
            // skipped when next pieces went on to cause more chains.
            if ((!this.blDropAfterDel) && (CalcAllDelete(PuyoColor, this.Result)))
            {
                this.intDamage += (LayerService.blAllDel ? 1000000 : 1000);
                this.blAllDel = true;
            }

            // The end state is kept before the working arrays are reset.
            this.LastPuyoColor = new int[PuyoInfo.PUYO_XY];
            this.LastNextPuyoColor = new int[PuyoInfo.PUYO_X];
            System.Array.Copy(this.NowPuyoColor, this.LastPuyoColor, this.NowPuyoColor.Length);
            System.Array.Copy(this.NowNextPuyoColor, this.LastNextPuyoColor, this.NowNextPuyoColor.Length);

            // Puts back the pre-simulation inputs. GetNextAllNodes expands from NowPuyoColor and
            // DeletePuyoPoint, so it must see the board before any removal.
            System.Array.Copy(PuyoColor, this.NowPuyoColor, PuyoColor.Length);
            System.Array.Copy(NextPuyoColor, this.NowNextPuyoColor, NextPuyoColor.Length);
            System.Array.Copy(DeletePuyo, this.DeletePuyoPoint, DeletePuyo.Length);
            this.DeletePuyoPointOrder = new List<Point>(DeletePuyoOrder);
        }

        /// <summary>
        /// 生成用コンストラクタ
        /// </summary>
        /// <param name="PuyoColor">盤面の配列</param>
        /// <param name="NextPuyoColor">ネクストの配列</param>
        /// <param name="px">盤面の左右位置</param>
        /// <param name="py">盤面の上下位置</param>
        /// <param name="DeletePuyo">ぬきつかれぷよの配列</param>
        /// <param name="sx">始点のX座標</param>
        /// <param name="sy">始点のY座標</param>
        public PuyoNode(int[] PuyoColor, int[] NextPuyoColor, int px, int py, int[] DeletePuyo, int sx, int sy, List<Point> DeletePuyoOrder, bool blTEST)
        {
            // Same steps as the analysis constructor, but the arrays are copied with ToArray and
            // ToList. Their lengths therefore follow the inputs rather than being fixed at 48 and
            // 8.
            this.start_x = sx;
            this.start_y = sy;

            this.point_x = px;
            this.point_y = py;

            this.NowPuyoColor = PuyoColor.ToArray();
            this.NowNextPuyoColor = NextPuyoColor.ToArray();
            this.DeletePuyoPoint = DeletePuyo.ToArray();
            this.DeletePuyoPointOrder = DeletePuyoOrder.ToList();

            this.NowPointPuyoColor = new string[] {"00","10","20","30","40","50","60","70",
                                                   "01","11","21","31","41","51","61","71",
                                                   "02","12","22","32","42","52","62","72",
                                                   "03","13","23","33","43","53","63","73",
                                                   "04","14","24","34","44","54","64","74",
                                                   "05","15","25","35","45","55","65","75"};
            this.NowPointNextPuyoColor = new string[] { "0", "1", "2", "3", "4", "5", "6", "7" };
            this.PuyoRensaInfo = new string[PuyoInfo.PUYO_XY];
            this.NextPuyoRensaInfo = new string[PuyoInfo.PUYO_X];
            // Simulates on the copies; the parameters themselves stay unchanged for the scorers
            // and for the reset below.
            this.intRensaNum = GetResult(this.NowPuyoColor, this.NowNextPuyoColor, this.DeletePuyoPoint, true);

            switch (LayerService.intYusen)
            {
                case 0:
                    this.intDamage = CalcRensaCount(PuyoColor, this.Result, this.DeletePuyoPoint);
                    break;
                case 1:
                    this.intDamage = CalcDeleteCount(PuyoColor, this.Result, this.DeletePuyoPoint);
                    break;
                case 2:
                    this.intDamage = CalcDamage(PuyoColor, this.Result, this.DeletePuyoPoint, this.ResultBunriNum);
                    break;
            }

            // Same one-chain weighting as the other constructor.
            if (NazoriAnalyzeAI.blOneChainMode && this.intRensaNum != 0)
            {
                this.intDamage += 100000 * (PuyoNode.MAX_RENSA_NUM - this.intRensaNum);
            }
            if ((!this.blDropAfterDel) && (CalcAllDelete(PuyoColor, this.Result)))
            {
                this.intDamage += (LayerService.blAllDel ? 1000000 : 1000);
                this.blAllDel = true;
            }

            // Keeps the simulated end state before the working arrays are reset to the inputs.
            this.LastPuyoColor = this.NowPuyoColor.ToArray();
            this.LastNextPuyoColor = this.NowNextPuyoColor.ToArray();
            
            this.NowPuyoColor = PuyoColor.ToArray();
            this.NowNextPuyoColor = NextPuyoColor.ToArray();
            this.DeletePuyoPoint = DeletePuyo.ToArray();
            this.DeletePuyoPointOrder = DeletePuyoOrder.ToList();
        }

        /// <summary>
        /// 可能な経路をすべて取得する
        /// </summary>
        /// <param name="sx">親ノードの座標X</param>
        /// <param name="sy">親ノードの座標Y</param>
        /// <returns>ぬきつかれぷよの終端としてありうるすべての座標</returns>
        public Queue<PuyoNode> GetNextAllNodes(int sx, int sy)
        {
            // Builds one child for each legal neighbour of the current end cell, each one already
            // simulated and scored by its constructor.
            Queue<PuyoNode> queue = new Queue<PuyoNode>();
            // Any exception is logged, and the children built so far are still returned.
            try
            {
                int nextx = 0, nexty = 0;

                // All eight directions, so diagonal steps are allowed.
                for (int i = 0; i < 8; ++i)
                {
                    nextx = this.point_x + this.dx[i];
                    nexty = this.point_y + this.dy[i];
                    // This index is used only after the bounds check below.
                    int NextPointIndex = nextx + PuyoInfo.PUYO_X * nexty;

                    // The neighbour must be on the board and allowed by IsDeleteOK for the current
                    // board.
                    if (!IsOutOfBoard(this.point_x + this.dx[i], this.point_y + this.dy[i]) && IsDeleteOK(NextPointIndex))
                    {
                        // In "hitofude" mode each cell may be traced only once. In every other
                        // mode a cell can be entered again, and its count in DeletePuyoPoint goes
                        // above 1.
                        if (!(NazoriAnalyzeAI.strDeleteMethod == "hitofude") || this.DeletePuyoPoint[NextPointIndex] < 1)
                        {
                            // Temporarily extends this node's own path. The child constructor
                            // copies these arrays, and the two lines after the enqueue undo the
                            // step before the next direction is tried.
                            DeletePuyoPoint[NextPointIndex] += 1;
                            DeletePuyoPointOrder.Add(new Point(this.point_x + this.dx[i], this.point_y + this.dy[i]));
                            queue.Enqueue(new PuyoNode(this.NowPuyoColor, this.NowNextPuyoColor, nextx, nexty, this.DeletePuyoPoint, sx, sy, this.DeletePuyoPointOrder));
                            // Restores the count and order so sibling children do not inherit this
                            // step.
                            DeletePuyoPoint[NextPointIndex] -= 1;
                            DeletePuyoPointOrder.RemoveAt(DeletePuyoPointOrder.Count - 1);
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                // Logging only; the caller gets a partial or empty queue.
                Android.Util.Log.Debug("ぷよっと解析くん GetNextAllNodes", e.Message);
            }
            return queue;
        }

        private bool IsOutOfBoard(int px, int py)
        {
            // The board is 8 columns (x 0 to 7) by 6 rows (y 0 to 5).
            if (px < 0 || py < 0 || px >= PuyoInfo.PUYO_X || py >= PuyoInfo.PUYO_Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether the cell at index may be added to a path. It checks the user's no-trace
        /// settings first, then the piece's value.
        /// </summary>
        public bool IsDeleteOK(int index)
        {
            //なぞり禁止に指定された位置は却下する
            if (!PuyoInfo.blChanceMode)
            {
                // Outside chance mode, cells the user marked as not traceable are rejected, and so
                // are cells with a nonzero ResultView.ChancePuyoColors entry when
                // blChancePuyoNotNazoriMode is set.
                if (ResultView.NotDelPuyoPoints != null && ResultView.NotDelPuyoPoints[index])
                {
                    return false;
                }
                if (NazoriAnalyzeAI.blChancePuyoNotNazoriMode && ResultView.ChancePuyoColors[index] != 0)
                {
                    return false;
                }
            }

            // Only values 1 to 5 and their marked forms 101 to 105 are always traceable. Values 6
            // and 7 depend on their flags. Everything else, including empty cells (0) and values 8
            // to 10, is rejected.
            int PuyoColor = this.NowPuyoColor[index];
            switch (PuyoColor)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 101:
                case 102:
                case 103:
                case 104:
                case 105:
                    break;
                // Value 6 is traceable unless blHeartNotNazoriMode is set.
                case 6:
                    if (NazoriAnalyzeAI.blHeartNotNazoriMode)
                    {
                        return false;
                    }
                    return true;
                // Value 7 is traceable unless blPrizmNotNazoriMode is set.
                case 7:
                    if (NazoriAnalyzeAI.blPrizmNotNazoriMode)
                    {
                        return false;
                    }
                    return true;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 連鎖結果をResultに格納する
        /// </summary>
        /// <param name="NowPuyoColor">盤面の配列</param>
        /// <param name="NowNextPuyoColor">ネクストの配列</param>
        /// <param name="DeletePuyoPoint">ぬきつかれぷよの配列</param>
        /// <param name="blAnalyzeMode">true→ロジックから呼び出す  false→フォームから呼び出す</param>
        /// <returns>連鎖数</returns>
        public int GetResult(int[] NowPuyoColor, int[] NowNextPuyoColor, int[] DeletePuyoPoint, bool blAnalyzeMode)
        {
            // Applies the trace to the board and runs the chain simulation. It returns the number
            // of chain steps from DropPuyo.
            int px_num = PuyoInfo.PUYO_X;
            int py_num = PuyoInfo.PUYO_Y;

            // Analysis mode gives this node fresh tally arrays. Display mode instead resets the
            // shared ResultView arrays, and in that mode Result is not written.
            if (blAnalyzeMode)
            {
                this.Result = new int[MAX_RENSA_NUM * PUYO_TYPE_NUM];
                this.ResultBunriNum = new int[MAX_RENSA_NUM * PUYO_TYPE_NUM];
            }
            else
            {
                ResultView.ResultBunriNum = new int[MAX_RENSA_NUM * PUYO_TYPE_NUM];
                ResultView.ResultBunriNum2 = new int[MAX_RENSA_NUM, PUYO_TYPE_NUM, MAX_BUNRI_NUM];
            }

            //消えたぷよを0にする。
            for (int x = 0; x < px_num; x++)
            {
                for (int y = 0; y < py_num; y++)
                {
                    // Any cell traced at least once is affected, however many times it was
                    // entered.
                    int index = x + px_num * y;
                    if (DeletePuyoPoint[index] >= 1)
                    {
                        // In every mode except 1, traced cells are emptied and their origin labels
                        // cleared, so gravity and removal work on the gaps.
                        if (NazoriAnalyzeAI.intMode != 1)
                        {
                            NowPuyoColor[index] = 0;
                            if (blAnalyzeMode)
                            {
                                NowPointPuyoColor[index] = string.Empty;
                            }
                        }
                        else
                        {
                            // In mode 1 traced cells are repainted to ResultView.NurikaePuyoColor.
                            // A marked piece keeps its +100, so 103 repainted to colour 2 becomes
                            // 102.
                            if (NowPuyoColor[index] > 100)
                            {
                                NowPuyoColor[index] = ResultView.NurikaePuyoColor + 100;
                            }
                            else
                            {
                                NowPuyoColor[index] = ResultView.NurikaePuyoColor;
                            }
                        }                        
                    }
                }
            }

            // The simulation starts at chain step 0.
            return DropPuyo(NowPuyoColor, NowNextPuyoColor, 0, blAnalyzeMode);
        }

        /// <summary>
        /// ぷよを下に落とす。消えるものがなくなるだけ呼び出し続ける。
        /// </summary>
        /// <param name="PuyoColors">盤面</param>
        /// <param name="NextPuyoColors">ネクスト</param>
        /// <param name="rensa">連鎖番号</param>
        /// <param name="blAnalyzeMode">解析モードで呼び出しているか
        /// True→解析モードで呼び出している
        /// False→見た目モードで呼び出している</param>
        /// <returns>連鎖回数</returns>
        private int DropPuyo(int[] PuyoColors, int[] NextPuyoColors, int rensa, bool blAnalyzeMode)
        {
            // Applies gravity, removes groups, and calls itself again until neither a removal nor
            // a next-piece drop changes the board. It returns the final chain count.
            int px_num = PuyoInfo.PUYO_X;
            int py_num = PuyoInfo.PUYO_Y;
            // ぷよを落とす処理
            for (int x = 0; x < px_num; x++)
            {
                for (int y = 0; y < py_num; y++)
                {
                    int index = x + px_num * y;
                    if (PuyoColors[index] == 0)
                    {
                        // The scan runs top to bottom, and each empty cell pulls everything above
                        // it down one row. For example, the column A,0,B,0,0,C (top to bottom)
                        // becomes 0,0,0,A,B,C by the time row 4 is handled.
                        for (int shift = 0; y - shift > 0; shift++)
                        {
                            int upperIndex = index - px_num * (shift + 1);
                            int lowerIndex = index - px_num * shift;
                            PuyoColors[lowerIndex] = PuyoColors[upperIndex];
                            PuyoColors[upperIndex] = 0;
                            // Labels move with their pieces so that removal can be traced back to
                            // the origin cell.
                            if (blAnalyzeMode)
                            {
                                NowPointPuyoColor[lowerIndex] = NowPointPuyoColor[upperIndex];
                                NowPointPuyoColor[upperIndex] = string.Empty;
                            }
                        }
                    }
                }
            }
            // 消す処理
            int NewRensaCount = PuyoDelete(PuyoColors, rensa, blAnalyzeMode);
            // A larger count means groups were removed, so gravity must run again before anything
            // else. Next pieces drop only once the board has settled.
            if (rensa != NewRensaCount)
            {
                NewRensaCount = DropPuyo(PuyoColors, NextPuyoColors, NewRensaCount, blAnalyzeMode);
                return NewRensaCount;
            }
            // ネクストを落とす処理
            bool nextPuyoDropped = DropNextPuyo(PuyoColors, NextPuyoColors, blAnalyzeMode);
            // Next pieces fell into the top row, so gravity and removal run again. Each column's
            // next piece can fall only once, because DropNextPuyo zeroes its slot, so the
            // recursion ends.
            if (nextPuyoDropped)
            {
                int tmpRensaCount = rensa;
                NewRensaCount = DropPuyo(PuyoColors, NextPuyoColors, tmpRensaCount, blAnalyzeMode);
                // Records whether the dropped next pieces caused more chains. Outer calls assign
                // after inner ones return, so the value left is from the outermost drop.
                blDropAfterDel = tmpRensaCount != NewRensaCount;
                return NewRensaCount;
            }
            // Nothing was removed and nothing fell, so the board is final.
            return NewRensaCount;
        }

        /// <summary>
        /// 最上段が空いている列にネクストのぷよを落とす
        /// </summary>
        /// <returns>ネクストのぷよが落ちたか</returns>
        private bool DropNextPuyo(int[] PuyoColors, int[] NextPuyoColors, bool blAnalyzeMode)
        {
            int axis_num = PuyoInfo.PUYO_X;
            bool blNextPuyoChanged = false;
            for (int x = 0; x < axis_num; x++)
            {
                // A column takes its next piece only if the top cell is empty and a piece is
                // waiting. The piece lands in row 0, and the caller's gravity pass moves it down.
                if (PuyoColors[x] == 0 && NextPuyoColors[x] != 0)
                {
                    PuyoColors[x] = NextPuyoColors[x];
                    NextPuyoColors[x] = 0;
                    // The next-column label ("0" to "7") moves onto the board, so a later removal
                    // is credited to NextPuyoRensaInfo.
                    if (blAnalyzeMode)
                    {
                        NowPointPuyoColor[x] = NowPointNextPuyoColor[x];
                        NowPointNextPuyoColor[x] = string.Empty;
                    }
                    blNextPuyoChanged = true;
                }
            }
            return blNextPuyoChanged;
        }

        /// <summary>
        /// 盤面からぷよを消す
        /// </summary>
        /// <param name="Puyoes">盤面上のぷよの情報（色）の配列</param>
        /// <param name="rensa">連鎖番号</param>
        /// <param name="blAnalyzeMode">解析モードで呼び出しているか
        /// True→解析モードで呼び出している
        /// False→見た目モードで呼び出している</param>
        /// <returns>連鎖回数</returns>
        private int PuyoDelete(int[] Puyoes, int rensa, bool blAnalyzeMode)
        {
            int px_num = PuyoInfo.PUYO_X;
            int py_num = PuyoInfo.PUYO_Y;

            bool blPuyoDeleted = false;
            int checkResult;

            // Groups of 4 or more are removed. In special mode with intMode 0 the threshold drops
            // to 3.
            int minDeleteNum = PUYO_DEL_NUM;
            if (PuyoInfo.blSpecialMode && NazoriAnalyzeAI.intMode == 0)
            {//3個消しの可能性も探る
                minDeleteNum = PUYO_SPECIAL_DEL_NUM;
            }

            int tmpPuyoIndex = 0;
            //連鎖をカウント
            for (int x = 0; x < px_num; x++)
            {
                for (int y = 0; y < py_num; y++)
                {
                    tmpPuyoIndex = x + px_num * y;
                    // Measures the connected group at this cell without changing the board; empty
                    // and special cells give 0.
                    checkResult = GetPuyoDelteNum(x, y, 0, Puyoes, tmpPuyoIndex);
                    if (checkResult >= minDeleteNum) 
                    {
                        // A marked piece is tallied under its base colour, so 103 counts as colour
                        // 3.
                        int type = Puyoes[tmpPuyoIndex];
                        if (type > 100)
                        {
                            type -= 100;
                        }
                        if (blAnalyzeMode)
                        {
                            // One entry per group, so two separate red groups in the same step
                            // give a count of 2.
                            ResultBunriNum[rensa + PuyoNode.MAX_RENSA_NUM * type]++;
                        }
                        else
                        {
                            ResultView.ResultBunriNum[rensa + PuyoNode.MAX_RENSA_NUM * type] += 1;
                        }

                        // Removes the group and its special neighbours; the return value is the
                        // number of same-colour pieces removed.
                        checkResult = PuyoVanish(x, y, Puyoes, rensa, 0, blAnalyzeMode);
                        blPuyoDeleted = true;
                        
                        if (!blAnalyzeMode)//OKカウント
                        {
                            // In display mode the group's ordinal within its colour and step is
                            // used as the third index, and the group's size is stored there.
                            tmpPuyoIndex = ResultView.ResultBunriNum[rensa + PuyoNode.MAX_RENSA_NUM * type] - 1;
                            ResultView.ResultBunriNum2[rensa, type, tmpPuyoIndex] = checkResult;
                        }
                    }
                }
            }

            //連鎖段数を増やす処理
            if (blPuyoDeleted)
            {
                // All groups removed in one scan belong to the same chain step, so the count rises
                // by at most one per call.
                rensa++;
            }

            //おじゃまぷよを通常ぷよに帰ってもらう処理
            for (int axis_index = 0; axis_index < px_num; axis_index++)
            {
                for (int py_index = 0; py_index < py_num; py_index++)
                {
                    tmpPuyoIndex = axis_index + px_num * py_index;
                    // Value 10 only marks a 9 that was hit during this step. Turning it to 8 here
                    // means one more hit on a later step removes it, so a 9 needs adjacent
                    // removals in two separate steps.
                    if (Puyoes[tmpPuyoIndex] == 10)
                    {
                        Puyoes[tmpPuyoIndex] = 8;
                    }
                }
            }
            return rensa;
        }

        /// <summary>
        /// エリア確定用
        /// </summary>
        public int GetPuyoDelteNum(int px, int py, int DeleteNum, int[] PuyoColors, int MotoPosition)
        {
            // Counts the cells connected to (px, py) by recursive flood fill. Each visited cell is
            // negated while the search runs, and the first call (at MotoPosition) restores them all
            // once the group is counted, so the board comes back unchanged.
            const int PuyoMaxNum = PuyoInfo.PUYO_XY;
            int px_Num = PuyoInfo.PUYO_X;
            int py_Num = PuyoInfo.PUYO_Y;

            int tmpIndex = px + px_Num * py;
            int tmpPuyoColor = PuyoColors[tmpIndex];

            // Empty cells and values 6 to 10 never start or join a group.
            if (tmpPuyoColor == 0 ||
                tmpPuyoColor >= 6 && tmpPuyoColor <= 10
                )
            {
                return 0;
            }

            // Temporary mark so this cell is not counted again through a neighbour.
            PuyoColors[tmpIndex] = -tmpPuyoColor;
            DeleteNum++;
            if (DeleteNum > PuyoMaxNum)
            {
                return PuyoMaxNum;
            }

            int[] dx = { 1, 0, -1, 0 };
            int[] dy = { 0, 1, 0, -1 };

            for (int i = 0; i < 4; i++)
            {
                int tempX = px + dx[i];
                int tempY = py + dy[i];
                int tempIndex = tempX + px_Num * tempY;

                if (tempX < 0 || px_Num <= tempX || tempY < 0 || py_Num <= tempY)
                {
                    continue;
                }
                // A neighbour joins if it has the same value.
                if (PuyoColors[tempIndex] == tmpPuyoColor)
                {
                    DeleteNum = GetPuyoDelteNum(tempX, tempY, DeleteNum, PuyoColors, MotoPosition);
                }
                // A neighbour also joins if it is the base colour of a marked start, so from 103 a
                // neighbour of 3 is included. From a plain 3, a neighbour of 103 does not match
                // either test.
                if (PuyoColors[tempIndex] == tmpPuyoColor - 100)
                {
                    DeleteNum = GetPuyoDelteNum(tempX, tempY, DeleteNum, PuyoColors, MotoPosition);
                }
            }
            // Only the first call restores the marked cells, leaving the board as it was before the
            // call; a cell restored earlier would be counted again through another branch.
            if (tmpIndex == MotoPosition)
            {
                for (int i = 0; i < PuyoMaxNum; i++) PuyoColors[i] = Math.Abs(PuyoColors[i]);
            }

            return DeleteNum;
        }

        /// <summary>
        /// 盤面の(X, Y)にあるぷよを、ぷよの色に基づいて消す。
        /// </summary>
        /// <param name="px"></param>
        /// <param name="py"></param>
        /// <param name="PuyoColors"></param>
        /// <param name="rensa"></param>
        /// <returns>消えたぷよの数</returns>
        private int PuyoVanish(int px, int py, int[] PuyoColors, int rensa, int rensaKata, bool blAnalyzeMode)
        {
            //連鎖の配列(Result)に、消えたぷよの数を記録する。
            const int px_num = PuyoInfo.PUYO_X;
            const int py_num = PuyoInfo.PUYO_Y;

            int Vanishnum = 0;
            int idx = px + px_num * py;
            int tmpPuyoColor = PuyoColors[idx];

            // Each removed piece is tallied at its base colour. Marked pieces also count toward
            // intChancePuyoVanishNum, which the scorers use.
            if (blAnalyzeMode)
            {
                if (tmpPuyoColor > 100)
                {
                    Result[rensa + PuyoNode.MAX_RENSA_NUM * (tmpPuyoColor - 100)] += 1;
                    intChancePuyoVanishNum++;
                }
                else
                {
                    Result[rensa + PuyoNode.MAX_RENSA_NUM * tmpPuyoColor] += 1;
                }
            }            
            Vanishnum++;
            // Clearing the cell before recursing stops the flood fill from returning to it.
            PuyoColors[idx] = 0;
            if (blAnalyzeMode)
            {
                GetRensaInfo(px, py, rensa);
            }

            int[] dx = { 1, 0, -1, 0 };
            int[] dy = { 0, 1, 0, -1 };

            for (int i = 0; i < 4; i++)
            {
                int tempX = px + dx[i];
                int tempY = py + dy[i];
                // Special pieces next to any removed piece are handled before the recursion, so
                // one next to several group members is handled once and then changed (cleared, or
                // 9 turned to 10).
                ProcessAdjacentPuyo(tempX, tempY, PuyoColors, rensa, blAnalyzeMode);
            }

            for (int i = 0; i < 4; i++)
            {
                int tempX = px + dx[i];
                int tempY = py + dy[i];
                int tempIndex = tempX + px_num * tempY;

                if (tempX < 0 || px_num <= tempX || tempY < 0 || py_num <= tempY)
                {
                    continue;
                }
                // Continues through neighbours of the same value, or through base-colour
                // neighbours of a marked piece, with the same matching rule as GetPuyoDelteNum.
                if (PuyoColors[tempIndex] == tmpPuyoColor)
                {
                    Vanishnum += PuyoVanish(tempX, tempY, PuyoColors, rensa, rensaKata, blAnalyzeMode);
                }
                if (PuyoColors[tempIndex] == tmpPuyoColor - 100)
                {
                    Vanishnum += PuyoVanish(tempX, tempY, PuyoColors, rensa, rensaKata, blAnalyzeMode);
                }
            }
            // Only same-colour pieces count here; special neighbours are tallied in Result but not
            // in this total.
            return Vanishnum;   //何個消えるか
        }

        /// <summary>
        /// 隣接するぷよ
        /// </summary>
        private void ProcessAdjacentPuyo(int x, int y, int[] PuyoColors, int rensa, bool blAnalyzeMode)
        {
            const int px_num = PuyoInfo.PUYO_X;
            const int py_num = PuyoInfo.PUYO_Y;
            // Neighbours off the board are ignored; PuyoVanish passes all four offsets without
            // checking them.
            if (x < 0 || px_num <= x || y < 0 || py_num <= y)
            {
                return;
            }

            int index = x + px_num * y;
            int puyoType = PuyoColors[index];
            switch (puyoType)
            {
                // A 9 is counted but not removed. It becomes 10 so further hits in the same step
                // do nothing, and PuyoDelete turns it into 8 at the end of the step.
                case 9:
                    if (blAnalyzeMode)
                    {
                        Result[rensa + MAX_RENSA_NUM * puyoType] += 1;
                    }
                    // The 9's origin label is left in place, because it is still on the board.
                    PuyoColors[index] = 10;
                    break;
                // Values 6 and 7 are removed by any adjacent group removal and tallied under their
                // own type.
                case 6:
                case 7:
                    if (blAnalyzeMode)
                    {
                        Result[rensa + PuyoNode.MAX_RENSA_NUM * puyoType] += 1;
                        GetRensaInfo(x, y, rensa);
                    }
                    PuyoColors[index] = 0;
                    break;
                // Value 8, including a 9 converted on an earlier step, is removed on this hit.
                case 8:
                    if (blAnalyzeMode)
                    {
                        Result[rensa + PuyoNode.MAX_RENSA_NUM * puyoType] += 1;
                        GetRensaInfo(x, y, rensa);
                    }
                    PuyoColors[index] = 0;
                    break;
                // Already hit during this step.
                case 10:
                    break;  //なにもしない
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps a removed piece back to its origin through its label and records the one-based
        /// chain step there.
        /// </summary>
        private void GetRensaInfo(int px, int py, int rensa)//解析→表示
        {
            int idx = px + PuyoInfo.PUYO_X * py;
            // A two-digit label holds the original column then row: "35" gives 35 / 10 = 3 and 35
            // % 10 = 5, so index 3 + 8 * 5 = 43.
            if (NowPointPuyoColor[idx].Length == 2
                && int.TryParse(NowPointPuyoColor[idx], out int iNowPointPuyoColor))
            {
                int p_x = iNowPointPuyoColor / 10;
                int p_y = iNowPointPuyoColor % 10;
                PuyoRensaInfo[p_x + PuyoInfo.PUYO_X * p_y] = (rensa + 1).ToString();
            }
            else if (NowPointPuyoColor[idx].Length == 1 
                     && int.TryParse(NowPointPuyoColor[idx], out int nextIndex))//ネクスト
            {
                // A one-digit label is a next column; its digit is the index into
                // NextPuyoRensaInfo.
                NextPuyoRensaInfo[nextIndex] = (rensa + 1).ToString();
            }
            // Clearing the label means the same piece is never credited twice.
            NowPointPuyoColor[idx] = string.Empty;
        }

        /// <summary>
        /// ダメージを計算する
        /// </summary>
        /// <param name="PuyoColor">盤面</param>
        /// <param name="Result">連鎖結果の配列</param>
        /// <param name="delPuyo">ぬきつかれぷよ</param>
        /// <param name="ResultBunriNum">連鎖ごと・色ごとの消えたまとまりの数</param>
        /// <returns>ダメージ</returns>
        private int CalcDamage(int[] PuyoColor, int[] Result, int[] delPuyo, int[] ResultBunriNum)
        {
            // Damage scorer. Chain-count bonuses weigh 100000 each, damage weighs 1000 per point,
            // special clears 10 each, and penalties cost 50 each. The number of traced cells is
            // added at the end.
            int max_rensa_num = MAX_RENSA_NUM;
            int puyo_type_num = PUYO_TYPE_NUM;
            double maxDamage = 0;
            int maxRensa = 0;
            int Damage = 0;
            int bonusNum = 0;
            int ShiziDamage = 0;
            int penaltyNum = 0;
            int prism_num = 0;
            int tmpPrismNum = 0;

            // Indexed by type; for colours 1 to 5, only displayed colours add damage.
            bool[] DispStates = LayerService.DispStates;

            int delPuyoNum = 0;
            int zero_puyonum = 0;
            int heart_num = 0;
            int ojama_puyo_num = 0;
            int deletedHeartNum = 0;
            int chance_num = 0;

            // These settings are parsed on every call, and Parse throws if the stored string is
            // not a number in the current culture.
            double doujiKeisu = double.Parse(LayerService.strDoujiKeisu);
            double rensaKeisu = double.Parse(LayerService.strRensaKeisu);
            int rensaColor = int.Parse(LayerService.strRensaColor);

            // Counts traced cells, traced cells holding 6, and traced cells with a nonzero
            // ChancePuyoColors entry, all read from the original board.
            for (int px_index = 0; px_index < PuyoInfo.PUYO_X; px_index++)
            {
                for (int py_index = 0; py_index < PuyoInfo.PUYO_Y; py_index++)
                {
                    if (delPuyo[px_index + PuyoInfo.PUYO_X * py_index] >= 1)
                    {
                        delPuyoNum++;
                        int tmpIndx = px_index + PuyoInfo.PUYO_X * py_index;
                        int tempPuyo = PuyoColor[tmpIndx];
                        if (tempPuyo == 6)
                        {
                            deletedHeartNum++;
                        }
                        if (ResultView.ChancePuyoColors[tmpIndx] != 0)
                        {
                            chance_num++;
                        }
                    }
                }
            }

            // Walks the chain steps in order and stops at the first step with no removals at all.
            for (int rensa = 0; rensa < max_rensa_num; rensa++)
            {
                int num = 0;
                for (int color = 1; color < puyo_type_num; color++)
                {
                    int index = rensa + max_rensa_num * color;
                    // num is the step's total removals of every type from 1 to 10 except 6; it
                    // drives the simultaneous-removal factor.
                    if (color != 6)
                    {
                        num += Result[index];
                    }
                    if (color == 6)
                    {
                        heart_num += Result[index];
                    }
                    if (color == 7)
                    {
                        prism_num += Result[index];
                        // Only this step's value-7 count goes into the per-colour damage below.
                        tmpPrismNum = Result[index];
                    }
                    if (color == 8 || color == 9)
                    {
                        ojama_puyo_num += Result[index];
                    }
                    //----------最終段での削除数キープ用
                    zero_puyonum += Result[index];
                }

                //--------------最大連鎖数回数が来たら終わり
                if (zero_puyonum == 0)
                {
                    // maxRensa becomes the index of the last step that removed anything, so a
                    // 3-step chain gives 2.
                    maxRensa = rensa - 1;
                    break;
                }
                zero_puyonum = 0;
                //---------------
                double tempRensaBairitsu;
                // Chain multipliers by step: 1, 1.4, 1.7, 2.0, then 0.2 more per step, so step 5
                // gives 2.4.
                switch (rensa)
                {
                    case 0: tempRensaBairitsu = 1; break;
                    case 1: tempRensaBairitsu = 1.4; break;
                    case 2: tempRensaBairitsu = 1.7; break;
                    case 3: tempRensaBairitsu = 2.0; break;
                    default: tempRensaBairitsu = 2.0 + (rensa - 3) * 0.2; break;
                }
                double CurrentRensaBairitsu = tempRensaBairitsu;
                
                // Colours 1 to 5, each using its group count for this step.
                for(int bunri_num = 1; bunri_num <= 5; bunri_num++)
                {
                    int currentIndex = rensa + max_rensa_num * bunri_num;
                    int currentBunriNum = ResultBunriNum[currentIndex];
                    // A group count of 0 is treated as 1; that colour still adds nothing unless it
                    // removed pieces in this step.
                    if (currentBunriNum == 0)
                    {
                        currentBunriNum = 1;
                    }
                    // Example: num = 6, doujiKeisu = 1, one group and no 7s gives 1 + 2 * 0.15 =
                    // 1.3. With 4 pieces removed the factor is 1, and below 4 it falls under 1.
                    double currentDamage = (1 + ((num - 4) * 0.15 * doujiKeisu)) 
                        * currentBunriNum + tmpPrismNum * 3;
                    double subRensaBairitsu;
                    // The chain multiplier is rescaled by rensaKeisu for every colour when
                    // rensaColor is 0, otherwise only for the colour it names. Example: 1.4 with
                    // rensaKeisu 0.5 becomes 1.2.
                    if (rensaColor == 0 || (bunri_num == rensaColor))
                    {
                        subRensaBairitsu = (1 + ((CurrentRensaBairitsu - 1) * rensaKeisu));
                    }
                    else
                    {
                        subRensaBairitsu = CurrentRensaBairitsu;
                    }

                    // Continuing the example with rensaKeisu 1: 1.3 * 1.4 = 1.82, which is worth
                    // 1820 once scaled by 1000.
                    if (DispStates[bunri_num] && Result[currentIndex] != 0)
                    {
                        maxDamage += currentDamage * subRensaBairitsu;
                    }
                }
                
                // Optional bonus for big simultaneous removals: 9 pieces at step 0 give 1 + 0 + 1
                // = 2, worth 200000.
                if (NazoriAnalyzeAI.blDoujiDelMode && num >= 8)
                {
                    bonusNum += 1 + rensa + num - 8;
                }
            }

            // Pieces of value 6 add flat damage that grows by 5% per chain step reached.
            if (DispStates[6])
            {
                // Example: 4 removed with maxRensa 2 gives 4 * 1.1 = 4.4.
                maxDamage += heart_num * (1 + 0.05 * maxRensa);
            }
            if (DispStates[7])
            {
                ShiziDamage += prism_num;
            }
            if (DispStates[8] || DispStates[9])
            {
                ShiziDamage += ojama_puyo_num;
            }
            // These flags move removed special pieces into the 100000-weighted bonus (or out of
            // it) and adjust the penalty for traced 6s. The two heart flags cancel if both are
            // set.
            if (NazoriAnalyzeAI.blHeartDelMode)
            {
                bonusNum += heart_num;
                penaltyNum += deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blHeartNotDelMode)
            {
                bonusNum -= heart_num;
                penaltyNum -= deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blPrizmDelMode)
            {
                bonusNum += prism_num;
            }
            if (NazoriAnalyzeAI.blOjamaPuyoDelMode)
            {
                bonusNum += ojama_puyo_num;
            }
            // Removing at least one marked piece earns one bonus unit. Each extra marked piece and
            // each traced cell with a nonzero ChancePuyoColors entry costs 50.
            if (NazoriAnalyzeAI.blChancePuyoDelMode)
            {
                if (intChancePuyoVanishNum > 0)
                {
                    bonusNum++;
                    penaltyNum += intChancePuyoVanishNum - 1 + chance_num;
                }
                else
                {
                    penaltyNum += chance_num;
                }
            }

            // The double is truncated to int before the traced-cell count is added.
            int tmp_damage = (int)(maxDamage * 1000 + bonusNum * 100000 
                + ShiziDamage * 10 - penaltyNum * 50) + delPuyoNum;
            Damage += tmp_damage;

            return Damage;
        }
        /// <summary>
        /// 消した数
        /// </summary>
        private int CalcDeleteCount(int[] PuyoColor, int[] Result, int[] delPuyo)
        {
            // Removed-count scorer. Removals of displayed types weigh 1000 each, bonus units
            // 100000 each, penalties 50 each, and the number of traced cells is added at the end.
            int max_rensa_num = MAX_RENSA_NUM;
            int puyo_type_num = PUYO_TYPE_NUM;
            int Damage = 0;

            const int px_num = PuyoInfo.PUYO_X;
            const int py_num = PuyoInfo.PUYO_Y;

            double All_Damege = 0;
            int delPuyoNum = 0;
            int zero_num = 0;
            int heart_num = 0;
            int penaltyNum = 0;
            int bonusNum = 0;
            int Prism_num = 0;
            int deletedHeartNum = 0;
            int ojamaPermanentPuyoNum = 0;
            int dispDeleteNum = 0;
            int chance_num = 0;
            bool[] dispStates = LayerService.DispStates;

            // From the original board it counts traced cells, traced cells holding 6, and traced
            // cells with a nonzero ChancePuyoColors entry.
            for (int deletedPuyo_posX = 0; deletedPuyo_posX < px_num; deletedPuyo_posX++)
            {
                for (int deletedPuyo_posY = 0; deletedPuyo_posY < py_num; deletedPuyo_posY++)
                {
                    int tmpIndx = deletedPuyo_posX + px_num * deletedPuyo_posY;
                    if (delPuyo[deletedPuyo_posX + px_num * deletedPuyo_posY] >= 1)
                    {
                        delPuyoNum++;
                        if (PuyoColor[tmpIndx] == 6)
                        {
                            deletedHeartNum++;
                        }
                        if (ResultView.ChancePuyoColors[tmpIndx] != 0)
                        {
                            chance_num++;
                        }
                    }
                }
            }

            // Stops at the first chain step with no removals.
            for (int rensa = 0; rensa < max_rensa_num; rensa++)
            {
                int RensaPuyoNum = 0;

                for (int puyo_type = 1; puyo_type < puyo_type_num; puyo_type++)
                {
                    int temp = rensa + max_rensa_num * puyo_type;
                    // RensaPuyoNum excludes value 6 and feeds only the simultaneous-removal bonus.
                    if (puyo_type != 6)
                    {
                        RensaPuyoNum += Result[temp];
                    }
                    // Every removed piece of a displayed type counts once toward the main term,
                    // whichever step removed it.
                    if (dispStates[puyo_type])
                    {
                        dispDeleteNum += Result[temp];
                    }
                    if (puyo_type == 6)
                    {
                        heart_num += Result[temp];
                    }
                    if (puyo_type == 7)
                    {
                        Prism_num += Result[temp];
                    }
                    if (puyo_type == 8 || puyo_type == 9)
                    {
                        ojamaPermanentPuyoNum += Result[temp];
                    }
                    zero_num += Result[temp];
                }

                //--------------最大連鎖が来たら終わり
                if (zero_num == 0)
                {
                    break;
                }
                zero_num = 0;

                //---------------
                if (NazoriAnalyzeAI.blDoujiDelMode && RensaPuyoNum >= 8)
                {
                    // 9 pieces removed at step 1 add 1 + 1 + 1 = 3 bonus units.
                    bonusNum += 1 + rensa + RensaPuyoNum - 8;
                }
            }
            // Example: 12 displayed pieces removed and 3 cells traced, with no bonuses, give 12 *
            // 1000 + 3 = 12003.
            All_Damege += dispDeleteNum;
            if (NazoriAnalyzeAI.blHeartDelMode)
            {
                bonusNum += heart_num;
                penaltyNum += deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blHeartNotDelMode)
            {
                bonusNum -= heart_num;
                penaltyNum -= deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blPrizmDelMode)
            {
                bonusNum += Prism_num;
            }
            if (NazoriAnalyzeAI.blOjamaPuyoDelMode)
            {
                bonusNum += ojamaPermanentPuyoNum;
            }
            // Same marked-piece rule as CalcDamage: one bonus unit, then a 50 penalty for each
            // extra marked piece and each flagged traced cell.
            if (NazoriAnalyzeAI.blChancePuyoDelMode)
            {
                if (intChancePuyoVanishNum > 0)
                {
                    bonusNum++;
                    penaltyNum += intChancePuyoVanishNum - 1 + chance_num;
                }
                else
                {
                    penaltyNum += chance_num;
                }
            }

            // The weighted terms are truncated to int before the traced-cell count is added.
            int tmp_damage = (int)(All_Damege * 1000 + bonusNum * 100000 - penaltyNum * 50) + delPuyoNum;
            Damage += tmp_damage;
            return Damage;
        }

        /// <summary>
        /// 連鎖数でダメージを計算
        /// </summary>
        private int CalcRensaCount(int[] PuyoColor, int[] Result, int[] delPuyo)
        {
            // Chain-count scorer. Chain length weighs 1000, bonus units 100000, step-weighted
            // removals 10, penalties 50, and traced cells 1.
            int max_rensa_num = MAX_RENSA_NUM;
            int puyo_type_num = PUYO_TYPE_NUM;
            int Damage = 0;
            int tempRensa = 0;
            const int px_num = PuyoInfo.PUYO_X;
            const int py_num = PuyoInfo.PUYO_Y;
            double All_Damege = 0;
            int zero_PuyoNum = 0;
            int ojama_num = 0;
            int delPuyoNum = 0;
            int bonusNum = 0;
            int heart_num = 0;
            int Prism_num = 0;
            int weightedDeleteNum = 0;
            int deletedHeartNum = 0;
            int chance_num = 0;
            int tmpTotalRensaNum = 0;
            int penaltyNum = 0;
            bool[] dispStates = LayerService.DispStates;

            // From the original board it counts traced cells, traced cells holding 6, and traced
            // cells with a nonzero ChancePuyoColors entry.
            for (int pxIndx = 0; pxIndx < px_num; pxIndx++)
            {
                for (int pyIndx = 0; pyIndx < py_num; pyIndx++)
                {
                    int tmpIndx = pxIndx + px_num * pyIndx;
                    if (delPuyo[tmpIndx] >= 1)
                    {
                        delPuyoNum++;
                        if (PuyoColor[tmpIndx] == 6)
                        {
                            deletedHeartNum++;
                        }
                        if (ResultView.ChancePuyoColors[tmpIndx] != 0)
                        {
                            chance_num++;
                        }
                    }
                }
            }

            // Stops at the first chain step with no removals.
            for (int rensa = 0; rensa < max_rensa_num; rensa++)
            {
                int RensaPuyoNum = 0;

                for (int puyo_type = 1; puyo_type < puyo_type_num; puyo_type++)
                {
                    int index = rensa + max_rensa_num * puyo_type;
                    if (puyo_type != 6)
                    {
                        RensaPuyoNum += Result[index];
                    }
                    // Removals of displayed types are weighted by their one-based step, so 4 at
                    // step 0 and 4 at step 1 give 4 + 8 = 12.
                    if (dispStates[puyo_type])
                    {
                        tmpTotalRensaNum += Result[index] * (1 + rensa);
                    }
                    if (puyo_type == 6)
                    {
                        heart_num += Result[index];
                    }
                    if (puyo_type == 7)
                    {
                        Prism_num += Result[index];
                    }
                    if (puyo_type == 8 || puyo_type == 9)
                    {
                        ojama_num += Result[index];
                    }
                    zero_PuyoNum += Result[index];
                }

                //--------------最大連鎖数回数が来たら終わり
                if (zero_PuyoNum == 0)
                {
                    // Index of the last step that removed anything: -1 when nothing was removed, 2
                    // for a 3-step chain.
                    tempRensa = rensa - 1;
                    break;
                }
                zero_PuyoNum = 0;
                
                // Simultaneous-removal bonus units, counted the same way as in the other scorers.
                if (NazoriAnalyzeAI.blDoujiDelMode && RensaPuyoNum >= 8)
                {
                    bonusNum += 1 + rensa + RensaPuyoNum - 8;
                }
            }
            // Chain length is the main 1000-weighted term.
            All_Damege += tempRensa;
            // The step-weighted removals are weighted by 10 below.
            weightedDeleteNum += tmpTotalRensaNum;
            if (NazoriAnalyzeAI.blHeartDelMode)
            {
                bonusNum += heart_num;
                penaltyNum += deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blHeartNotDelMode)
            {
                bonusNum -= heart_num;
                penaltyNum -= deletedHeartNum;
            }
            if (NazoriAnalyzeAI.blPrizmDelMode)
            {
                bonusNum += Prism_num;
            }
            if (NazoriAnalyzeAI.blOjamaPuyoDelMode)
            {
                bonusNum += ojama_num;
            }
            // Marked-piece rule: one bonus unit if any marked piece was removed, and a 50 penalty
            // for each extra marked piece and each flagged traced cell.
            if (NazoriAnalyzeAI.blChancePuyoDelMode)
            {
                if (intChancePuyoVanishNum > 0)
                {
                    bonusNum++;
                    penaltyNum += intChancePuyoVanishNum - 1 + chance_num;
                }
                else
                {
                    penaltyNum += chance_num;
                }
            }

            // Example: a 3-step chain (tempRensa 2) with weighted removals of 12, 2 traced cells
            // and nothing else gives 2000 + 120 + 2 = 2122.
            int tmp_damage = (int)(All_Damege * 1000 + bonusNum * 100000 + weightedDeleteNum * 10 - penaltyNum * 50) + delPuyoNum;

            Damage += tmp_damage;
            return Damage;
        }

        /// <summary>
        /// アル消しが出来ているか
        /// </summary>
        private bool CalcAllDelete(int[] PuyoColor, int[] Result)
        {
            // True when every piece left on the board after tracing was removed during the
            // simulation.
            int puyoNum = 0;
            const int max_rensa_num = MAX_RENSA_NUM;
            // Types 0 to 8 are counted. Type 9 is left out because a hit 9 is tallied without
            // being removed.
            const int puyo_type_num = 9;

            const int px_num = PuyoInfo.PUYO_X;
            const int py_num = PuyoInfo.PUYO_Y;

            for (int deletedPuyo_axis = 0; deletedPuyo_axis < px_num; deletedPuyo_axis++)
            {
                for (int deletedPuyo_py = 0; deletedPuyo_py < py_num; deletedPuyo_py++)
                {
                    int index = deletedPuyo_axis + px_num * deletedPuyo_py;
                    // Traced cells are not counted, since tracing itself takes them off the board
                    // before the simulation.
                    if (PuyoColor[index] != 0 && DeletePuyoPoint[index] == 0)
                    {
                        puyoNum++;
                    }
                }
            }

            int deletedPuyoNum = 0;
            // Totals removals across all chain steps, including pieces that fell from the next
            // row.
            for (int rensa = 0; rensa < max_rensa_num; rensa++)
            {
                for (int puyo_type = 0; puyo_type < puyo_type_num; puyo_type++)
                {
                    deletedPuyoNum += Result[rensa + max_rensa_num * puyo_type];
                }
            }
            // An exact match is required; with no pieces left and nothing removed, both counts are
            // 0 and the result is true.
            return puyoNum == deletedPuyoNum;
        }
    }
}
