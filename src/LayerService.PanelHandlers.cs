/*
 * Handles taps, long presses and drags on the service's floating overlay panels. The board
 * rectangle that the user frames on screen is turned into screen coordinates and stored in static
 * fields of ResultView. That rectangle is used to align the lock and change layers, then
 * AnalyzeStart runs on a worker task, and AreaSave persists the area only when analysis returns 0.
 * Toggle handlers show one editing layer at a time and re-apply each panel's WindowManager params
 * after changing visibility. Touch handlers hit-test raw screen taps against ResultView.PuyoPoints
 * to flip per-cell flags or colours, and the drag handlers share the _ox/_oy last-touch fields.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using static Google.Android.Material.Button.MaterialButton;
using Color = Android.Graphics.Color;

namespace PuyottoAnlyzer
{
    public partial class LayerService : Service, View.IOnTouchListener
    {
        /// <summary>
        /// Long-press route to the same capture, align, analyse and save sequence as
        /// LayerService_Click_btnManualSave. Unlike that handler, it does not first check that the
        /// area frame is already hidden, so it runs from any state.
        /// </summary>
        private async void LayerService_LongClick_ManualSave(object? sender, View.LongClickEventArgs e)
        {
            try
            {
                // Converts the framed area into screen coordinates by adding the window's X/Y
                // offset to the view's own Left/Top/Right/Bottom inside that window. Example: a
                // window at X=40, Y=300 whose view spans 0,0 to 600,460 gives Rect(40, 300, 640,
                // 760).
                ResultView.rctPuyoArea = new Rect(overLayPuyoArea.Left + paramPuyoArea.X, overLayPuyoArea.Top + paramPuyoArea.Y, overLayPuyoArea.Right + paramPuyoArea.X, overLayPuyoArea.Bottom + paramPuyoArea.Y);
                ResultView.rctNazorikesiArea = new Rect(overLayTraceNumArea.Left + paramTraceNumArea.X, overLayTraceNumArea.Top + paramTraceNumArea.Y, overLayTraceNumArea.Right + paramTraceNumArea.X, overLayTraceNumArea.Bottom + paramTraceNumArea.Y);

                // Clearing both point arrays drops the cell centres found for the previous
                // rectangle. The lock and change layers ignore taps until the next analysis fills
                // them again.
                ResultView.NextPuyoPoints = null;
                ResultView.PuyoPoints = null;

                // Frames are hidden with Invisible rather than Gone, so they keep their size and
                // place but no longer draw over the board. Each change is followed by
                // UpdateViewLayout on that frame's window.
                if (overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility == ViewStates.Visible)
                {
                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                }
                windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
                if (overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility == ViewStates.Visible)
                {
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                }
                windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);

                // The lock and change layers are resized to cover exactly the captured board
                // rectangle. Their raw touch coordinates then share the screen space of the cell
                // centres in ResultView.PuyoPoints.
                paramLock.X = ResultView.rctPuyoArea.Left;
                paramLock.Y = ResultView.rctPuyoArea.Top;
                paramLock.Width = ResultView.rctPuyoArea.Width();
                paramLock.Height = ResultView.rctPuyoArea.Height();
                windowManager.UpdateViewLayout(overLayLock, paramLock);

                paramChange.X = ResultView.rctPuyoArea.Left;
                paramChange.Y = ResultView.rctPuyoArea.Top;
                paramChange.Width = ResultView.rctPuyoArea.Width();
                paramChange.Height = ResultView.rctPuyoArea.Height();
                windowManager.UpdateViewLayout(overLayChange, paramChange);

                // Clears the previous result before a new analysis starts.
                ClearDisplay();

                ToastAnywhereShort("解析中です…");
                // Analysis runs on a thread-pool task so the UI thread stays free. It returns an
                // int status, and 0 means success.
                int intReturn = await Task.Run(() => AnalyzeStart(4));

                // Any nonzero status stops before AreaSave, so a failed analysis never overwrites
                // the stored area. Status 5 shows a message asking the user to check where the
                // board area was saved. Every other nonzero value shows a generic unexpected-error
                // message.
                if (intReturn != 0)
                {
                    if (intReturn == ERR_BAD_AREA)
                    {
                        ToastAnywhere("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。");
                    }
                    else
                    {
                        ToastAnywhere("予期せぬエラーが発生しました。");
                    }
                    return;
                }

                // Persists the captured area under the "pref" key, reached only after a successful
                // analysis.
                AreaSave("pref");
            }
            catch (Exception exc)
            {
                // Any exception, including one rethrown from the awaited task, ends in a toast
                // with its message rather than escaping this async void handler.
                ToastAnywhere("設定の保存に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Toggles the detailed-settings block between Gone and Visible and swaps the button
        /// caption to match. Gone, unlike Invisible, drops the block from layout, so the settings
        /// window shrinks when UpdateViewLayout re-measures it.
        /// </summary>
        private void LayerService_Click_Option(object? sender, EventArgs e)
        {
            try
            {
                if (overLaySetting.FindViewById(Resource.Id.overLaySettingLayout).Visibility == ViewStates.Gone)
                {
                    overLaySetting.FindViewById(Resource.Id.overLaySettingLayout).Visibility = ViewStates.Visible;
                    overLaySetting.FindViewById<Button>(Resource.Id.btnOptionShow).Text = "閉じる▲";
                }
                else
                {
                    overLaySetting.FindViewById(Resource.Id.overLaySettingLayout).Visibility = ViewStates.Gone;
                    overLaySetting.FindViewById<Button>(Resource.Id.btnOptionShow).Text = "詳細設定▼";
                }

                windowManager.UpdateViewLayout(overLaySetting, paramSetting);
            }
            catch (Exception exc)
            {
                ToastAnywhere("詳細設定画面表示に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Thin wrapper that turns any exception from ClearSetting into a toast.
        /// </summary>
        private void LayerService_Click_ClearSetting(object? sender, EventArgs e)
        {
            try
            {
                ClearSetting();
            }
            catch (Exception exc)
            {
                ToastAnywhere("設定のクリアに失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Flips switchSetting between Visible and Invisible. Any state other than Invisible,
        /// including Gone, ends up Invisible. The settings window is then re-laid out.
        /// </summary>
        private void LayerService_Click_Setting(object? sender, EventArgs e)
        {
            try
            {
                if (overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility == ViewStates.Invisible)
                {
                    overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility = ViewStates.Visible;
                }
                else
                {
                    overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility = ViewStates.Invisible;
                }

                windowManager.UpdateViewLayout(overLaySetting, paramSetting);
            }
            catch (Exception exc)
            {
                ToastAnywhere("設定画面表示処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// First step of manual saving. If the area frame is still shown, this captures the same
        /// screen rectangle as the save handlers and hides both frames.
        /// LayerService_Click_btnManualSave later checks for that hidden frame before it allows
        /// saving. SetAnalyzeResult(98) is called in either case.
        /// </summary>
        private void LayerService_Click_btnDecide(object? sender, EventArgs e)
        {
            try
            {
                if (overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility == ViewStates.Visible)
                {
                    // Same screen-coordinate conversion as in the save handlers: the view's
                    // position inside the window plus the window's offset.
                    ResultView.rctPuyoArea = new Rect(overLayPuyoArea.Left + paramPuyoArea.X, overLayPuyoArea.Top + paramPuyoArea.Y, overLayPuyoArea.Right + paramPuyoArea.X, overLayPuyoArea.Bottom + paramPuyoArea.Y);
                    ResultView.rctNazorikesiArea = new Rect(overLayTraceNumArea.Left + paramTraceNumArea.X, overLayTraceNumArea.Top + paramTraceNumArea.Y, overLayTraceNumArea.Right + paramTraceNumArea.X, overLayTraceNumArea.Bottom + paramTraceNumArea.Y);

                    ResultView.NextPuyoPoints = null;
                    ResultView.PuyoPoints = null;

                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                    windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                    windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);
                }
                resultView.SetAnalyzeResult(98);

                // The toast tells the user to adjust first and press save last, matching the
                // required order of Decide and then Save.
                ToastAnywhere("調整できたら最後に保存ボタンを押してください。");
            }
            catch (Exception exc)
            {
                ToastAnywhere("確定処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Button route to saving. The area frame must already be hidden, which
        /// LayerService_Click_btnDecide does. If the frame is still visible, the user is told to
        /// press Decide first, and nothing is captured or saved.
        /// </summary>
        private async void LayerService_Click_btnManualSave(object? sender, EventArgs e)
        {
            try
            {
                if (overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility != ViewStates.Visible)
                {
                    // The rectangle is read again from the windows' current params and view
                    // bounds; the hidden frames keep their layout while Invisible.
                    ResultView.rctPuyoArea = new Rect(overLayPuyoArea.Left + paramPuyoArea.X, overLayPuyoArea.Top + paramPuyoArea.Y, overLayPuyoArea.Right + paramPuyoArea.X, overLayPuyoArea.Bottom + paramPuyoArea.Y);
                    ResultView.rctNazorikesiArea = new Rect(overLayTraceNumArea.Left + paramTraceNumArea.X, overLayTraceNumArea.Top + paramTraceNumArea.Y, overLayTraceNumArea.Right + paramTraceNumArea.X, overLayTraceNumArea.Bottom + paramTraceNumArea.Y);

                    ResultView.NextPuyoPoints = null;
                    ResultView.PuyoPoints = null;

                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                    // Besides hiding both frames, this closes the manual-save panel and shows
                    // switchSetting again, returning the overlay to its normal state before
                    // analysis.
                    overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Invisible;
                    overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility = ViewStates.Visible;

                    windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
                    windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);
                    windowManager.UpdateViewLayout(overLayManualSave, paramManualSave);
                    windowManager.UpdateViewLayout(overLaySetting, paramSetting);
                }
                else
                {
                    ToastAnywhere("確定ボタンを押してから保存ボタンを押してください。");
                    return;
                }

                // Aligns the lock and change layers to the board rectangle, as the long-press
                // route does.
                paramLock.X = ResultView.rctPuyoArea.Left;
                paramLock.Y = ResultView.rctPuyoArea.Top;
                paramLock.Width = ResultView.rctPuyoArea.Width();
                paramLock.Height = ResultView.rctPuyoArea.Height();
                windowManager.UpdateViewLayout(overLayLock, paramLock);

                paramChange.X = ResultView.rctPuyoArea.Left;
                paramChange.Y = ResultView.rctPuyoArea.Top;
                paramChange.Width = ResultView.rctPuyoArea.Width();
                paramChange.Height = ResultView.rctPuyoArea.Height();
                windowManager.UpdateViewLayout(overLayChange, paramChange);

                ClearDisplay();

                ToastAnywhereShort("解析中です…");
                // Result handling matches the long-press route: 0 leads to saving, while 5 and
                // other codes show different messages and skip saving.
                int intReturn = await Task.Run(() => AnalyzeStart(4));

                if (intReturn != 0)
                {
                    if (intReturn == ERR_BAD_AREA)
                    {
                        ToastAnywhere("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。");
                    }
                    else
                    {
                        ToastAnywhere("予期せぬエラーが発生しました。");
                    }
                    return;
                }

                AreaSave("pref");
            }
            catch (Exception exc)
            {
                ToastAnywhere("設定の保存に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Abandons manual saving. It hides both frames and the manual-save panel, shows
        /// switchSetting again and clears the display. ResultView's rectangles and points are left
        /// as they were, and nothing is saved.
        /// </summary>
        private void LayerService_Click_btnCancel(object? sender, EventArgs e)
        {
            try
            {
                overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Invisible;
                overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility = ViewStates.Visible;

                windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
                windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);
                windowManager.UpdateViewLayout(overLayManualSave, paramManualSave);
                windowManager.UpdateViewLayout(overLaySetting, paramSetting);
                ClearDisplay();
            }
            catch (Exception exc)
            {
                ToastAnywhere(" ﾏﾆｭｱﾙ保存のキャンセルに失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Collapses or expands the whole overlay. The main layout's visibility is the toggle
        /// state, and Invisible means collapsed.
        /// </summary>
        private void LayerService_Click_Scaling(object? sender, EventArgs e)
        {
            try
            {
                Button btnScale = (Button)overLayScaling.FindViewById(Resource.Id.btnSCale);
                Button btnLayActiveSetting = (Button)overLayScaling.FindViewById(Resource.Id.btnLayActiveSetting);
                Button btnLayLock = (Button)overLayScaling.FindViewById(Resource.Id.btnLock);
                Button btnLayPreset = (Button)overLayScaling.FindViewById(Resource.Id.btnLayPreset);
                Button btnLayManualSave = (Button)overLayScaling.FindViewById(Resource.Id.btnLayManualSave);

                if (overLayView.FindViewById(Resource.Id.overLayViewLayout).Visibility == ViewStates.Invisible)
                {
                    // Expanding shows the main layout and the settings, lock, preset and
                    // manual-save buttons, and relabels the scale button.
                    overLayView.FindViewById(Resource.Id.overLayViewLayout).Visibility = ViewStates.Visible;
                    btnScale.Text = "縮小";
                    btnLayActiveSetting.Visibility = ViewStates.Visible;
                    btnLayLock.Visibility = ViewStates.Visible;
                    btnLayPreset.Visibility = ViewStates.Visible;
                    btnLayManualSave.Visibility = ViewStates.Visible;
                }
                else
                {

                    // Collapsing hides every panel and editing layer, the area frames included, so
                    // only the scaling panel stays on screen.
                    overLayView.FindViewById(Resource.Id.overLayViewLayout).Visibility = ViewStates.Invisible;

                    overLaySetting.FindViewById(Resource.Id.switchSetting).Visibility = ViewStates.Invisible;
                    overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Invisible;
                    overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Invisible;
                    overLayChangeMenu.FindViewById(Resource.Id.overLayChangeMenuLayout).Visibility = ViewStates.Invisible;
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Invisible;
                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                    overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Invisible;

                    btnScale.Text = "表示";
                    // These buttons are set to Gone rather than Invisible so they leave the
                    // scaling panel's layout, which shrinks that window down to the scale button.
                    btnLayActiveSetting.Visibility = ViewStates.Gone;
                    btnLayLock.Visibility = ViewStates.Gone;
                    btnLayPreset.Visibility = ViewStates.Gone;
                    btnLayManualSave.Visibility = ViewStates.Gone;
                }

                // Only the main and scaling windows get UpdateViewLayout here; the visibility
                // changes in the other windows are made directly on their child views.
                windowManager.UpdateViewLayout(overLayView, paramMain);
                windowManager.UpdateViewLayout(overLayScaling, paramScaling);

            }
            catch (Exception exc)
            {
                ToastAnywhere("画面縮小表示処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Shows or hides the lock layer. Showing it also hides the change layer, its menu and the
        /// preset panel, so only one layer over the board takes taps. The lock button's caption
        /// switches between Lock and a two-line Un/Lock.
        /// </summary>
        private void LayerService_Click_Lock(object? sender, EventArgs e)
        {
            try
            {
                Button btnLayLock = (Button)overLayScaling.FindViewById(Resource.Id.btnLock);

                if (overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility == ViewStates.Invisible)
                {
                    overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Visible;
                    overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Invisible;
                    overLayChangeMenu.FindViewById(Resource.Id.overLayChangeMenuLayout).Visibility = ViewStates.Invisible;
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Invisible;
                    btnLayLock.Text = "Un\nLock";
                }
                else
                {

                    overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Invisible;
                    btnLayLock.Text = "Lock";
                }

                windowManager.UpdateViewLayout(overLayLock, paramLock);
            }
            catch (Exception exc)
            {
                ToastAnywhere("Lock画面表示処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Toggles the keep flag in ResultView.NotDelPuyoPoints for the board cell under a tap.
        /// Uses PuyoPoints' 48 screen-space cell centres; while they are cleared, a tap does nothing.
        /// </summary>
        private void LockLayout_Touch(object? sender, View.TouchEventArgs e)
        {
            if (ResultView.PuyoPoints == null)
                return;
            // Half the spacing between neighbouring centres. Index 8 is the first cell of the next
            // group of eight, and index 1 is the next cell in the same group. Example: centres
            // (100,500), (180,500) and (100,580) give 40 for both values.
            int tmpHeight = (ResultView.PuyoPoints[PuyoInfo.PUYO_X].Y - ResultView.PuyoPoints[0].Y) / 2;
            int tmpWidth = (ResultView.PuyoPoints[1].X - ResultView.PuyoPoints[0].X) / 2;

            // Raw coordinates are screen-based, the same space as the PuyoPoints centres, because
            // this layer is placed over the captured board rectangle.
            int intClickX = (int)e.Event.RawX;
            int intClickY = (int)e.Event.RawY;

            // Only the initial press counts; Move and every other action return at once. A drag
            // across a cell therefore flips it only once.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Move:
                    return;
                default:
                    return;
            }

            // Walks all 48 cells as index i + 8 * j, eight per group over six groups. A cell is
            // hit when the tap lies strictly inside a box of half-spacings around its centre. With
            // the example values, a tap at (120,510) falls within 60..140 by 460..540 and hits
            // cell 0, while a tap exactly on x=140 hits neither cell 0 nor cell 1.
            for (int i = 0; i < PuyoInfo.PUYO_X; i++)
            {

                for (int j = 0; j < PuyoInfo.PUYO_Y; j++)
                {
                    if (ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].X - tmpWidth < intClickX && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].X + tmpWidth > intClickX && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].Y - tmpHeight < intClickY && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].Y + tmpHeight > intClickY)
                    {
                        // Each hit flips the flag, so a second tap on the same cell undoes the
                        // first.
                        if (ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)])
                        {
                            ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = false;
                        }
                        else
                        {
                            ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = true;
                        }
                    }
                }
            }
            // Passes the updated flags back to resultView through SetAnalyzeResult(97).
            resultView.SetAnalyzeResult(97);
        }

        /// <summary>
        /// Shows or hides the change layer together with its floating menu. Showing it hides the
        /// lock layer and the preset panel.
        /// </summary>
        private void LayerService_Click_Change(object? sender, EventArgs e)
        {
            try
            {
                Button btnLayActiveSetting = (Button)overLayScaling.FindViewById(Resource.Id.btnLayActiveSetting);

                if (overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility == ViewStates.Invisible)
                {
                    overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Visible;
                    overLayChangeMenu.FindViewById(Resource.Id.overLayChangeMenuLayout).Visibility = ViewStates.Visible;
                    overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Invisible;
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Invisible;
                }
                else
                {
                    overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Invisible;
                    overLayChangeMenu.FindViewById(Resource.Id.overLayChangeMenuLayout).Visibility = ViewStates.Invisible;
                }

                windowManager.UpdateViewLayout(overLayChange, paramChange);
            }
            catch (Exception exc)
            {
                ToastAnywhere("変更画面表示処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Edits the cell under a tap according to intChangeMode: 1 writes intChangeColor into
        /// ChangePuyoColors, 2 flips DelPuyoPoints, 3 flips NotDelPuyoPoints and 0 does nothing.
        /// Next-piece cells react only to mode 1, which writes ChangeNextPuyoColors. While
        /// PuyoPoints or NextPuyoPoints is cleared, a tap does nothing.
        /// </summary>
        private void ChangeLayout_Touch(object? sender, View.TouchEventArgs e)
        {
            if (ResultView.PuyoPoints == null || ResultView.NextPuyoPoints == null)
                return;
            int tmpHeight = (ResultView.PuyoPoints[PuyoInfo.PUYO_X].Y - ResultView.PuyoPoints[0].Y) / 2;
            int tmpWidth = (ResultView.PuyoPoints[1].X - ResultView.PuyoPoints[0].X) / 2;
            // Hit-box half-size for next-piece cells: the vertical distance from the first board
            // centre to the first next centre, minus half a board cell. Example: board cell 0 at
            // Y=500, next cell 0 at Y=380 and a half-height of 40 give 500 - 380 - 40 = 80.
            int tmpHeight_Next = ResultView.PuyoPoints[0].Y - ResultView.NextPuyoPoints[0].Y - tmpHeight;
            // Half the spacing between the first two next-piece centres.
            int tmpWidth_Next = (ResultView.NextPuyoPoints[1].X - ResultView.NextPuyoPoints[0].X) / 2;

            int intClickX = (int)e.Event.RawX;
            int intClickY = (int)e.Event.RawY;

            // As with the lock layer, only the initial press edits, so one tap changes each
            // matching cell once.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Move:
                    return;
                default:
                    return;
            }

            for (int i = 0; i < PuyoInfo.PUYO_X; i++)
            {
                for (int j = 0; j < PuyoInfo.PUYO_Y; j++)
                {
                    if (ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].X - tmpWidth < intClickX && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].X + tmpWidth > intClickX && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].Y - tmpHeight < intClickY && ResultView.PuyoPoints[i + (PuyoInfo.PUYO_X * j)].Y + tmpHeight > intClickY)
                    {
                        switch (intChangeMode)
                        {
                            case 0:
                                break;
                            case 1:
                                ResultView.ChangePuyoColors[i + (PuyoInfo.PUYO_X * j)] = intChangeColor;
                                break;
                            case 2:
                                if (ResultView.DelPuyoPoints[i + (PuyoInfo.PUYO_X * j)])
                                {
                                    ResultView.DelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = false;
                                }
                                else
                                {
                                    ResultView.DelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = true;
                                }
                                break;
                            case 3:
                                if (ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)])
                                {
                                    ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = false;
                                }
                                else
                                {
                                    ResultView.NotDelPuyoPoints[i + (PuyoInfo.PUYO_X * j)] = true;
                                }
                                break;
                        }
                    }
                }
                // Next-piece cells are tested inside the outer loop with the same i, so
                // NextPuyoPoints indices 0 to 7 are each checked once per tap.
                if (ResultView.NextPuyoPoints[i].X - tmpWidth_Next < intClickX && ResultView.NextPuyoPoints[i].X + tmpWidth_Next > intClickX && ResultView.NextPuyoPoints[i].Y - tmpHeight_Next < intClickY && ResultView.NextPuyoPoints[i].Y + tmpHeight_Next > intClickY)
                {
                    switch (intChangeMode)
                    {
                        case 0:
                            break;
                        case 1:
                            ResultView.ChangeNextPuyoColors[i] = intChangeColor;
                            break;
                        case 2:
                            break;
                        case 3:
                            break;
                    }
                }
            }
            resultView.SetAnalyzeResult(97);
        }

        /// <summary>
        /// Shows or hides the preset panel. Opening it also hides the lock and change layers, the
        /// change menu, both area frames and the manual-save panel.
        /// </summary>
        private void LayerService_Click_Preset(object? sender, EventArgs e)
        {
            try
            {
                Button btnLayPreset = (Button)overLayScaling.FindViewById(Resource.Id.btnLayPreset);

                if (overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility == ViewStates.Invisible)
                {
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Visible;
                    overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Invisible;
                    overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Invisible;
                    overLayChangeMenu.FindViewById(Resource.Id.overLayChangeMenuLayout).Visibility = ViewStates.Invisible;
                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                    overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Invisible;
                }
                else
                {
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Invisible;
                }

                windowManager.UpdateViewLayout(overLayPreset, paramPreset);
            }
            catch (Exception exc)
            {
                ToastAnywhere("プリセット画面表示処理に失敗しました。" + exc.Message);
            }
        }

        /// <summary>
        /// Drags the preset panel. Down darkens it, Move shifts the window by the change since the
        /// previous event, and Up restores the half-transparent background. Up also stores the
        /// final X and Y through PositionSave under "paramPreset".
        /// </summary>
        private void PresetLayout_Touch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    overLayPreset.SetBackgroundColor(Color.DimGray);
                    break;
                case MotionEventActions.Move:
                    // _ox and _oy hold the previous raw position and are shared by every drag
                    // handler. They are refreshed after every event, Down included, so each Move
                    // adds only its own step. Example: previous 200,300 and now 212,295 shift the
                    // panel 12 right and 5 up.
                    int dx = (int)e.Event.RawX - _ox;
                    int dy = (int)e.Event.RawY - _oy;
                    paramPreset.X = paramPreset.X + dx;
                    paramPreset.Y = paramPreset.Y + dy;
                    windowManager.UpdateViewLayout(overLayPreset, paramPreset);
                    break;
                case MotionEventActions.Up:
                    overLayPreset.SetBackgroundColor(Color.Argb(127, 255, 255, 141));
                    PositionSave("paramPreset", paramPreset.X, paramPreset.Y);
                    break;
            }
            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
        }

        /// <summary>
        /// Drags the change-menu window with the same delta scheme. Down and Up only let the
        /// trailing lines record the position, and the menu's place is not persisted.
        /// </summary>
        private void ChangeMenuLayout_Touch(object? sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Move:
                    int dx = (int)e.Event.RawX - _ox;
                    int dy = (int)e.Event.RawY - _oy;
                    paramChangeMenu.X = paramChangeMenu.X + dx;
                    paramChangeMenu.Y = paramChangeMenu.Y + dy;
                    windowManager.UpdateViewLayout(overLayChangeMenu, paramChangeMenu);
                    break;
                case MotionEventActions.Down:
                    break;
                case MotionEventActions.Up:
                    break;
            }
            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
        }

        /// <summary>
        /// Drags the manual-save panel like the preset panel, except that its final position is not
        /// saved and the background restored on Up is fully opaque.
        /// </summary>
        private void ManualSaveLayout_Touch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    manualSaveLayout.SetBackgroundColor(Color.DimGray);
                    break;
                case MotionEventActions.Move:
                    int dx = (int)e.Event.RawX - _ox;
                    int dy = (int)e.Event.RawY - _oy;
                    paramManualSave.X = paramManualSave.X + dx;
                    paramManualSave.Y = paramManualSave.Y + dy;
                    windowManager.UpdateViewLayout(overLayManualSave, paramManualSave);
                    break;
                case MotionEventActions.Up:
                    manualSaveLayout.SetBackgroundColor(Color.Argb(255, 255, 255, 141));
                    break;
            }
            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
        }

        /// <summary>
        /// Nudges the board-area window by one pixel per call in the direction named by strMode
        /// ("up", "down", "left", "right"). Any other string leaves both steps at 0, but the
        /// display is still cleared and the frames are still shown.
        /// </summary>
        private void ManualSavePanelMove(string strMode)
        {
            int intAdjustWidth = 0;
            int intAdjustHeight = 0;
            switch (strMode)
            {
                case "up":
                    intAdjustHeight = -1;
                    break;
                case "down":
                    intAdjustHeight = 1;
                    break;
                case "left":
                    intAdjustWidth = -1;
                    break;
                case "right":
                    intAdjustWidth = 1;
                    break;
            }
            // Clears the previous result and reveals both frames so the user can see the rectangle
            // being adjusted.
            ClearDisplay();

            if (overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility != ViewStates.Visible)
            {
                overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Visible;
            }
            if (overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility != ViewStates.Visible)
            {
                overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Visible;
            }

            var btnSizeOne = manualSaveLayout.FindViewById<MaterialButton>(Resource.Id.btnSizeOne);
            var btnNext = manualSaveLayout.FindViewById<MaterialButton>(Resource.Id.btnNext);
            // With btnSizeOne unchecked the window moves; when it is checked the window is resized
            // instead.
            if (!btnSizeOne.Checked)
            {
                // A move is applied only while the window stays strictly inside the screen on that
                // axis: X must stay above 0, and X plus the width must stay below
                // intHardwareWidth. Example: on a 1080-wide screen with width 600, X can range
                // from 1 to 479.
                if (paramPuyoArea.X + intAdjustWidth > 0 && paramPuyoArea.X + intAdjustWidth + paramPuyoArea.Width < intHardwareWidth)
                {
                    paramPuyoArea.X = paramPuyoArea.X + intAdjustWidth;
                }
                if (paramPuyoArea.Y + intAdjustHeight > 0 && paramPuyoArea.Y + intAdjustHeight + paramPuyoArea.Height < intHardwareHeight)
                {
                    paramPuyoArea.Y = paramPuyoArea.Y + intAdjustHeight;
                }
            }
            else
            {
                // Width stays above intHardwareWidth / 3 and at most intHardwareWidth, and a step
                // that would reach the lower bound snaps the width to exactly one third. Example:
                // with 1080 the floor is 360, so shrinking from 361 gives 360 and later shrink
                // steps keep it at 360. A step past the upper bound is ignored.
                if (paramPuyoArea.Width + intAdjustWidth <= intHardwareWidth && paramPuyoArea.Width + intAdjustWidth > intHardwareWidth / 3)
                {
                    paramPuyoArea.Width += intAdjustWidth;
                }
                else if (paramPuyoArea.Width + intAdjustWidth <= intHardwareWidth / 3)
                {
                    paramPuyoArea.Width = intHardwareWidth / 3;
                }

                // With btnNext checked, height ignores the vertical step and follows width
                // at 49:64 in integer maths, so 640 wide gives 490 and 600 wide gives 459.
                // Otherwise height is bounded like width, by intHardwareHeight / 5 and
                // intHardwareHeight.
                if (btnNext.Checked)
                {
                    paramPuyoArea.Height = paramPuyoArea.Width * 49 / 64;
                }
                else if (paramPuyoArea.Height + intAdjustHeight <= intHardwareHeight && paramPuyoArea.Height + intAdjustHeight > intHardwareHeight / 5)
                {
                    paramPuyoArea.Height = paramPuyoArea.Height + intAdjustHeight;
                }
                else if (paramPuyoArea.Height + intAdjustHeight <= intHardwareHeight / 5)
                {
                    paramPuyoArea.Height = intHardwareHeight / 5;
                }
            }
            // paramTraceNumArea is not changed here; re-laying out its window only applies that
            // frame's new visibility.
            windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
            windowManager.UpdateViewLayout(overLayTraceNumArea, paramTraceNumArea);
        }
    }
}
