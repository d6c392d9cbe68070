/*
 * Finds the tracing path that does the most damage on an 8-column board stored as a 48-cell array
 * indexed x + 8*y. GetBestRootsParallel splits the 8 start columns into THREAD_NUM ranges and runs
 * GetBestRootsParallel_Detail on each range as a task. It then pools their candidate lists in a
 * queue ordered by intDamage and returns the first node dequeued. Each Detail call seeds one node
 * per acceptable start cell, then widens the leading nodes round by round in a beam search bounded
 * by BEAM_BAND and the trace-length setting. GetBestRootsParallel_Nurikae either recolours once by
 * a 5-colour pattern and searches, or replays the best path on every 2-colour recolouring pattern
 * and keeps the strongest. Every method logs and swallows exceptions, returning null or an empty
 * list.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using System.Threading.Tasks;
using static Android.Renderscripts.Sampler;
using static Java.Util.Jar.Attributes;
using System.Collections;
using System.Drawing;
using AndroidX.Lifecycle;


namespace PuyottoAnlyzer
{
    /// <summary>
    /// Settings live in static fields, so every instance and every concurrent worker reads the same
    /// values; instances only carry the search methods.
    /// </summary>
    class NazoriAnalyzeAI
    {
        /// <summary>
        /// Trace length used when the setting cannot be parsed, and always used in chance mode.
        /// </summary>
        const int DEF_NAZORI_NUM = 5;
        /// <summary>
        /// Total number of nodes widened per beam round; each worker gets an equal share of it.
        /// </summary>
        public static Int32 BEAM_BAND = 1000;
        /// <summary>
        /// Number of column ranges, and so of tasks; each search copies it once when it starts.
        /// </summary>
        public static Int32 THREAD_NUM = 1;

        public static bool blHeartDelMode = false;
        public static bool blHeartNotDelMode = false;
        public static bool blHeartNotNazoriMode = false;

        public static bool blPrizmDelMode = false;
        public static bool blPrizmNotNazoriMode = false;

        public static bool blChancePuyoDelMode = false;
        public static bool blChancePuyoNotNazoriMode = false;

        public static bool blOjamaPuyoDelMode = false;

        public static bool blNazorikesiAutoNinshikiMode = false;

        public static bool blAutoAnalyzeMode = false;
        public static bool blNazoriSupportMode = false;
        public static bool blNurikaeSupportMode = false;

        public static bool blDoujiDelMode = false;
        public static bool blOneChainMode = false;

        public static bool blSpecialModeHandan = false;

        public static String strDeleteMethod = "hitofude";
        public static Int32 intMode = 0; //0:なぞぷよと同じ 1:NMR準拠

        public static PuyoNode BestResultNode = null;

        /// <summary>
        /// Same pooling as GetBestRootsParallel, but the column split is written out per thread
        /// count: only 1, 2, 4 and 8 get their own ranges, and any other value falls back to one
        /// task over columns 0 to 8.
        /// </summary>
        public async Task<PuyoNode> GetBestRootsParallel_old(Int32[] PuyoColors, Int32[] NextPuyoColors)
        {
            PuyoNode BestNode = null;

            var tasks = new List<Task<List<PuyoNode>>>();

            try
            {
                List<PuyoNode> BestNodesTmp = new List<PuyoNode>();

                
                switch (THREAD_NUM)
                {
                    case 1:
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 0, PuyoInfo.PUYO_X);
                        })
                        );
                        break;
                    case 2:
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 0, 4);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 4, PuyoInfo.PUYO_X);
                        }));
                        break;
                    case 4:
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 0, 2);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 2, 4);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 4, 6);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 6, PuyoInfo.PUYO_X);
                        }));
                        break;
                    case 8:
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 0, 1);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 1, 2);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 2, 3);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 3, 4);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 4, 5);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 5, 6);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 6, 7);
                        }));
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 7, PuyoInfo.PUYO_X);
                        }));
                        break;
                    default:
                        tasks.Add(Task.Run(() =>
                        {
                            return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, 0, PuyoInfo.PUYO_X);
                        })
                        );
                        break;
                }

                // Task.WhenAll waits for every worker; if one throws, the await rethrows, the
                // catch logs it and null is returned.
                foreach ( var task in await Task.WhenAll(tasks.ToArray()))
                {
                    BestNodesTmp.AddRange(task);
                }

                //きれたら終了なので、一番強いやつを後から選ぶ。
                var search_que = new PriorityQueue<int, PuyoNode>(e => e.intDamage, true);
                for (int j = 0; j < BestNodesTmp.Count; j++)
                {
                    search_que.Enqueue(BestNodesTmp[j]);
                }


                List<PuyoNode> BestNodes = new List<PuyoNode >();
                PuyoNode node = null;
                // Only the first node dequeued becomes the result; if no worker found anything,
                // BestNode stays null.
                while (BestNodes.Count < 30)
                {
                    if (search_que.Count == 0)
                    {
                        break;
                    }
                    node  = search_que.Dequeue();
                    BestNodes.Add(node);
                }

                if (BestNodes.Count > 0)
                {
                    BestNode = BestNodes[0];
                }

            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("ぷよっと解析くん GetBestRootsParallel", e.Message);
            }

            return BestNode;
        }

        public async Task<PuyoNode> GetBestRootsParallel(Int32[] PuyoColors, Int32[] NextPuyoColors)
        {
            PuyoNode BestNode = null;


            var tasks = new List<Task<List<PuyoNode>>>();

            // Copied once so the split stays consistent even if the static value changes while
            // tasks are being created.
            var THREAD_NUM_TMP = THREAD_NUM;
            try
            {
                List<PuyoNode> BestNodesTmp = new List<PuyoNode>();

                for (var tidx = 0; tidx < THREAD_NUM_TMP; tidx++)

                {

                    // Each worker gets 8 / THREAD_NUM_TMP columns; with 4 threads the width is 2,
                    // giving [0,2), [2,4), [4,6) and [6,8). The last worker also takes the columns
                    // left over, so 3 threads give [0,2), [2,4) and [4,8). start and end are
                    // declared inside the loop, so each lambda captures its own pair rather than a
                    // shared loop variable.
                    var start = tidx * (PuyoInfo.PUYO_X / THREAD_NUM_TMP);
                    var end = tidx == THREAD_NUM_TMP - 1 ? PuyoInfo.PUYO_X : (tidx + 1) * (PuyoInfo.PUYO_X / THREAD_NUM_TMP);

                    tasks.Add(Task.Run(() =>
                           {
                               return GetBestRootsParallel_Detail(PuyoColors, NextPuyoColors, start, end);
                           })
                           );
                }

                foreach (var task in await Task.WhenAll(tasks.ToArray()))
                {
                    BestNodesTmp.AddRange(task);
                }

                //きれたら終了なので、一番強いやつを後から選ぶ。
                var search_que = new PriorityQueue<int, PuyoNode>(e => e.intDamage, true);
                for (int j = 0; j < BestNodesTmp.Count; j++)
                {
                    search_que.Enqueue(BestNodesTmp[j]);
                }


                List<PuyoNode> BestNodes = new List<PuyoNode>();
                PuyoNode node = null;
                while (BestNodes.Count < 30)
                {
                    if (search_que.Count == 0)
                    {
                        break;
                    }
                    node = search_que.Dequeue();
                    BestNodes.Add(node);
                }

                if (BestNodes.Count > 0)
                {
                    BestNode = BestNodes[0];
                }

            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("ぷよっと解析くん GetBestRootsParallel", e.Message);
            }

           return BestNode;
        }


        //数色なぞぷよ用
        //差し替える処理 
        //2色なぞぷよのとき、指定パターンを変えた後にBest探索
        public PuyoNode GetBestRootsParallel_Nurikae(Int32[] PuyoColors, Int32[] NextPuyoColors)
        {
            PuyoNode BestNode = null;


            try
            {
                // A recolour colour of 1 to 5 takes the 5-colour path. The board is recoloured
                // once by GetNurikaePattern_5colors using NurikaePuyoNum, then searched normally,
                // and that result is returned as is, null included.
                if (ResultView.NurikaePuyoColor > 0 && ResultView.NurikaePuyoColor <= 5)
                {
                    int[] PuyoColorsTmp = Combination.GetNurikaePattern_5colors(PuyoColors, ResultView.NurikaePuyoNum);

                    var best = GetBestRootsParallel(PuyoColorsTmp, NextPuyoColors);

                    best.Wait();

                    return best.Result;
                }

                // Otherwise the best path on the unchanged board is found first, and the candidate
                // patterns are derived from it. If that result is null, the dereferences below
                // throw and the catch returns null.
                var best_nurikae = GetBestRootsParallel(PuyoColors, NextPuyoColors);

                best_nurikae.Wait();


                var NurikaeNodes = new PriorityQueue<int, PuyoNode>(e => e.intDamage, true);

                var NurikaePatterns = Combination.GetNurikaePattern_2color(best_nurikae.Result, ResultView.NurikaePuyoNum);

                int[] NurikaePuyoColor = null;
                int[] PuyoColorsTrial = null;
                bool blDel = true;
                int nurikaepoint_x = 0;
                int nurikaepoint_y = 0;

                PuyoNode node = null;

                // Each pattern is tried on a fresh copy of the board; NurikaePuyoColor records
                // only the recoloured cells and leaves the rest at 0.
                foreach (var NurikaePosList in NurikaePatterns)
                {
                    NurikaePuyoColor = new Int32[PuyoInfo.PUYO_XY];
                    PuyoColorsTrial = new Int32[PuyoInfo.PUYO_XY];

                    Array.Copy(PuyoColors, PuyoColorsTrial, PuyoColors.Length);

                    blDel = true;

                    // A pattern is rejected if any of its cells is on the best path
                    // (DeletePuyoPoint >= 1), already has the target colour, or gets a count of 4
                    // or more from GetPuyoDelteNum after recolouring. Cells are recoloured one by
                    // one, so each later cell is checked against the earlier ones already changed.
                    foreach (var pos in NurikaePosList)
                    {
                        if (best_nurikae.Result.DeletePuyoPoint[pos] >= 1)
                        {
                            blDel = false;
                            break;
                        }

                        if (PuyoColorsTrial[pos] == ResultView.NurikaePuyoColor)
                        {
                            blDel = false;
                            break;
                        }

                        // Position to coordinates: pos 19 gives x 3, y 2.
                        nurikaepoint_x = pos % PuyoInfo.PUYO_X;
                        nurikaepoint_y = pos / PuyoInfo.PUYO_X;

                            PuyoColorsTrial[pos] = ResultView.NurikaePuyoColor;

                            if (best_nurikae.Result.GetPuyoDelteNum(nurikaepoint_x, nurikaepoint_y, 0, PuyoColorsTrial, pos) >= PuyoNode.PUYO_DEL_NUM)
                            {
                                blDel = false;
                                break;
                            }

                            NurikaePuyoColor[pos] = ResultView.NurikaePuyoColor;

                    }

                    // An empty pattern also passes and yields the unchanged board. Accepted
                    // patterns reuse the best path as it is (start, end point, visited cells and
                    // order) instead of searching again, so the queue compares intDamage of that
                    // same path on each recoloured board.
                    if (blDel)
                    {
                        node = new PuyoNode(PuyoColorsTrial, NextPuyoColors, best_nurikae.Result.point_x,
                            best_nurikae.Result.point_y,
                            best_nurikae.Result.DeletePuyoPoint,
                            best_nurikae.Result.start_x,
                            best_nurikae.Result.start_y,
                            best_nurikae.Result.DeletePuyoPointOrder) { NurikaePuyoColor = NurikaePuyoColor };

                        NurikaeNodes.Enqueue(node);
                    }
                }


                // If no pattern passes, BestNode stays null and ResultView.NurikaePuyoColors keeps
                // its previous value.
                if (NurikaeNodes.Count != 0)
                {
                    BestNode = NurikaeNodes.Dequeue();
                    ResultView.NurikaePuyoColors = BestNode.NurikaePuyoColor;
                }

            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("ぷよっと解析くん GetBestRootsParallel_Nurikae", e.Message);
            }

            return BestNode;
        }


        //並列処理
        public List<PuyoNode> GetBestRootsParallel_Detail(Int32[] PuyoColors, Int32[] NextPuyoColors, int from_x, int to_x)
        {
            var THREAD_NUM_TMP = THREAD_NUM;
            List<PuyoNode> BestNodes = new List<PuyoNode>();
            try
            {
                //共通化
                int createpos = 0;
                int[] deletePuyoPoint = new Int32[PuyoInfo.PUYO_XY];

                List<Point> deletePuyoPointOrder = new List<Point>();

                int intMaxNazoriLoop = 0;

                // Trace length precedence: the parsed setting, else 5. Auto recognition with a
                // nonzero AutoNazorikesi overrides that, and chance mode forces 5 over both.
                if (!Int32.TryParse(LayerService.strMaxNazori, out intMaxNazoriLoop))
                {
                    intMaxNazoriLoop = DEF_NAZORI_NUM;
                }

                if (ResultView.blNazorikesiAuto && ResultView.AutoNazorikesi != 0)
                {
                    intMaxNazoriLoop = ResultView.AutoNazorikesi;
                }


                if (PuyoInfo.blChanceMode)
                {
                     intMaxNazoriLoop = DEF_NAZORI_NUM;
                }


                // Beam width per round. Chance mode with all-delete search widens it to 10000; it
                // is then divided among the workers below.
                int num = BEAM_BAND;
                if (PuyoInfo.blChanceMode  && LayerService.blAllDel)
                {
                    num = 10000;
                }


                PriorityQueue<int, PuyoNode> search_que = new PriorityQueue<int, PuyoNode>(e => e.intDamage, true);

                bool blAllDelFound = false;

                PuyoNode node = null;
                // Seeding: the scratch array and list are marked for one cell and reset right
                // after the constructor. Each candidate is therefore created with only its start
                // cell marked, and the scratch state is clean for the next cell. Cells failing
                // IsDeleteOK are never enqueued.
                for (int i = from_x; i < to_x && !blAllDelFound; i++)       // x
                {
                    for (int j = 0; j < PuyoInfo.PUYO_Y; j++)    // y
                    {
                        createpos = i + PuyoInfo.PUYO_X * j;
                        deletePuyoPoint[createpos] = 1;
                        deletePuyoPointOrder.Add(new Point(i, j));

                        node = new PuyoNode(PuyoColors, NextPuyoColors, i, j, deletePuyoPoint, i, j, deletePuyoPointOrder);

                        deletePuyoPoint[createpos] = 0;
                        deletePuyoPointOrder.RemoveAt(deletePuyoPointOrder.Count - 1);

                        if (node.IsDeleteOK(createpos))
                        {
                            search_que.Enqueue(node);

                            // When all-delete search is on, the first node that clears everything
                            // ends seeding; the flag also skips the remaining columns and all beam
                            // rounds.
                            if (node.blAllDel && LayerService.blAllDel)
                            {
                                blAllDelFound = true;
                                break;
                            }
                        }
                    }
                }

                PuyoNode expandnode = null;
                Queue<PuyoNode> expandNodes = null;
                PuyoNode expandchildnode = null;

                // The seed counts as the first trace, so a limit of 5 gives 4 widening rounds, and
                // a limit of 1 or less skips them entirely.
                for (int nazorinum = 0; nazorinum < intMaxNazoriLoop - 1 && !blAllDelFound; nazorinum++)
                {
                    var search_que_loop = new PriorityQueue<int, PuyoNode>(e => e.intDamage, true);

                    // Each round takes at most num / THREAD_NUM_TMP leading nodes. With BEAM_BAND
                    // 1000 and 4 threads that is 250 per worker, keeping the total near 1000.
                    // Nodes not taken are dropped when search_que is replaced.
                    for (int i = 0; i < num / THREAD_NUM_TMP && !blAllDelFound; i++)
                    {
                        if (search_que.Count == 0)
                        {
                            break;
                        }

                        expandnode = search_que.Dequeue();
                        // The parent is carried into the next round too, so a shorter path stays
                        // in contention whenever none of its extensions beats it.
                        search_que_loop.Enqueue(expandnode);

                        // Children are generated from the parent's start cell coordinates, not
                        // from its current end point.
                        expandNodes = expandnode.GetNextAllNodes(expandnode.start_x, expandnode.start_y);
                        while (expandNodes.Count > 0)
                        {
                            expandchildnode = expandNodes.Dequeue();
                            search_que_loop.Enqueue(expandchildnode); // ビーム終了時点の、含みダメージを取得するときは、ここを回避する必要あるが。

                            // An all-delete child stops the whole search: the partly filled queue
                            // becomes the result source, and the outer loops exit on the flag.
                            if (expandchildnode.blAllDel && LayerService.blAllDel)
                            {

                                search_que = search_que_loop;
                                blAllDelFound = true;
                                break;
                            }
                        }
                    }
                    search_que = search_que_loop;

                }

                //後は探索済みのやーつ
                while (BestNodes.Count < 30)
                {
                    if (search_que.Count == 0)
                    {
                        break;
                    }
                    node = search_que.Dequeue();

                    BestNodes.Add(node);
                }

            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("ぷよっと解析くん GetBestRootsParallel_Detail", e.Message);
            }
            return BestNodes;
        }
    }
}
