/*
 * Part of the overlay service that lets the user drag and resize the capture frames, switches off
 * reward-unlocked modes whose saved expiry time has passed, and runs one screen analysis from
 * capture to best route. The touch handlers share the last raw finger position in o_x and o_y and
 * push their changed layout params to the window manager. AnalyzeStart takes a screenshot, then
 * AnalyzeInitCheck prepares the board rectangle, the cell points and the average colour, and
 * BitMapToResult reads the board and runs the route search. When the analysis is timer-driven, the
 * current reading is compared with the previous one and the search is skipped if nothing relevant
 * changed. After each analysis, CheckExpDate turns off expired modes and posts the matching chip
 * updates to the handler h.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.Chip;
using Google.Android.Material.SwitchMaterial;
using Xamarin.Google.MLKit.Vision.Text;
using Java.IO;
using Java.Text;
using Java.Util;
using System;
using System.Threading.Tasks;


namespace PuyottoAnlyzer
{
    public partial class LayerService : Service, View.IOnTouchListener
    {
        /// <summary>
        /// Resizes the board capture frame. Each Move adds the finger's travel since the previous
        /// touch event to the frame's width and height, keeps them within limits, and applies the
        /// new params to the overlay window.
        /// </summary>
        private void PuyoArea_tvSize_Touch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.ActionMasked)
            {
                case MotionEventActions.Down:
                    // While the frame is held it shows the rounded-corner drawable. On Up it
                    // returns to a yellow fill with alpha 127 out of 255, so the game stays
                    // visible through it.
                    overLayPuyoArea.SetBackgroundResource(Resource.Drawable.RoundCornerRectangle);
                    break;

                case MotionEventActions.Move:

                    // Raw coordinates are relative to the screen, not to the view, so the delta
                    // stays correct while the view itself moves. o_x and o_y are overwritten at
                    // the end of every event, Down included, so the first Move is measured from
                    // the touch-down point.
                    int moveX = (int)(e.Event.RawX - o_x);
                    int moveY = (int)(e.Event.RawY - o_y);

                    // Width is kept above a third of the screen width and at most the full width.
                    // On a 1080-wide screen, a width of 500 moved by -200 gives 300, which is at
                    // or below 360, so the width snaps to 360. A move that would go past 1080
                    // matches neither branch, and the width stays as it was.
                    if (paramPuyoArea.Width + moveX <= intHardwareWidth && paramPuyoArea.Width + moveX > intHardwareWidth / 3)
                    {
                        paramPuyoArea.Width += moveX;
                    }
                    else if (paramPuyoArea.Width + moveX <= intHardwareWidth / 3)
                    {
                        paramPuyoArea.Width = intHardwareWidth / 3;
                    }

                    if (manualSaveLayout.FindViewById<MaterialButton>(Resource.Id.btnNext).Checked)
                    {
                        // With the toggle checked, height follows width at a fixed 64:49 ratio and
                        // vertical drag is ignored. With integer division a width of 640 gives
                        // 640*49/64 = 490.
                        paramPuyoArea.Height = paramPuyoArea.Width * 49 / 64;
                    }
                    else
                    {
                        // Height uses the same clamp as width, with a fifth of the screen height
                        // as the floor. A move beyond the full screen height leaves the height
                        // unchanged.
                        if (paramPuyoArea.Height + moveY <= intHardwareHeight && paramPuyoArea.Height + moveY > intHardwareHeight / 5)
                        {
                            paramPuyoArea.Height += moveY;
                        }
                        else if (paramPuyoArea.Height + moveY <= intHardwareHeight / 5)
                        {
                            paramPuyoArea.Height = intHardwareHeight / 5;
                        }
                    }

                    // The changed params have no visible effect until they are passed to
                    // UpdateViewLayout for this overlay view.
                    windowManager.UpdateViewLayout(LayerService.overLayPuyoArea, paramPuyoArea);

                    break;

                case MotionEventActions.Up:
                    overLayPuyoArea.SetBackgroundColor(Color.Argb(127, 255, 255, 141));
                    break;
            }

            // The position is recorded after every action, so each Move delta is measured from the
            // previous event and not from the start of the drag.
            o_x = e.Event.RawX;
            o_y = e.Event.RawY;
        }

        /// <summary>
        /// Moves the board capture frame. Each axis moves on its own, and only when the whole frame
        /// would still lie strictly inside the screen.
        /// </summary>
        private void PuyoArea_tvPosition_Touch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.ActionMasked)
            {
                case MotionEventActions.Down:
                    overLayPuyoArea.SetBackgroundResource(Resource.Drawable.RoundCornerRectangle);
                    break;

                case MotionEventActions.Move:

                    int moveX = (int)(e.Event.RawX - o_x);
                    int moveY = (int)(e.Event.RawY - o_y);

                    // On a 1080-wide screen, with width 600 and X 470, a move of +20 gives 490 +
                    // 600 = 1090, which is not below 1080. X then stays at 470 while Y may still
                    // move. The strict test against 0 also rejects a move that lands exactly on
                    // the left or top edge.
                    if (paramPuyoArea.X + moveX > 0 && (paramPuyoArea.X + moveX) + paramPuyoArea.Width < intHardwareWidth)
                    {
                        paramPuyoArea.X += moveX;
                    }

                    if (paramPuyoArea.Y + moveY > 0 && (paramPuyoArea.Y + moveY) + paramPuyoArea.Height < intHardwareHeight)
                    {
                        paramPuyoArea.Y += moveY;
                    }

                    windowManager.UpdateViewLayout(LayerService.overLayPuyoArea, paramPuyoArea);

                    break;

                case MotionEventActions.Up:
                    overLayPuyoArea.SetBackgroundColor(Color.Argb(127, 255, 255, 141));
                    break;
            }
            o_x = e.Event.RawX;
            o_y = e.Event.RawY;
        }

        /// <summary>
        /// Works like the board-frame drag but moves the trace-count frame with its own params and
        /// view. It shares o_x and o_y with the other handlers.
        /// </summary>
        private void TraceNumArea_tvTraceNumPosition_Touch(object sender, View.TouchEventArgs e)
        {
            switch (e.Event.ActionMasked)
            {
                case MotionEventActions.Down:
                    overLayTraceNumArea.SetBackgroundResource(Resource.Drawable.RoundCornerRectangle);
                    break;

                case MotionEventActions.Move:

                    int moveX = (int)(e.Event.RawX - o_x);
                    int moveY = (int)(e.Event.RawY - o_y);

                    if (paramTraceNumArea.X + moveX > 0 && (paramTraceNumArea.X + moveX) + paramTraceNumArea.Width < intHardwareWidth)
                    {
                        paramTraceNumArea.X += moveX;
                    }

                    if (paramTraceNumArea.Y + moveY > 0 && (paramTraceNumArea.Y + moveY) + paramTraceNumArea.Height < intHardwareHeight)
                    {
                        paramTraceNumArea.Y += moveY;
                    }

                    windowManager.UpdateViewLayout(LayerService.overLayTraceNumArea, paramTraceNumArea);

                    break;

                case MotionEventActions.Up:
                    overLayTraceNumArea.SetBackgroundColor(Color.Argb(127, 255, 255, 141));
                    break;
            }
            o_x = e.Event.RawX;
            o_y = e.Event.RawY;
        }

        /// <summary>
        /// Checks each paid mode against its saved expiry time. For non-subscribers, each enabled
        /// mode that has expired is switched off, and its chip or buttons are unchecked and
        /// disabled on the handler's thread. One toast is shown if anything expired.
        /// </summary>
        private void CheckExpDate()
        {
            Locale locale = new Locale("ja", "JP", "JP");
            Calendar mCalendar = Calendar.GetInstance(locale);
            // mCalendar is set to one day before now and is used as the default for any expiry
            // date missing from preferences. An enabled mode with no saved date therefore counts
            // as already expired.
            mCalendar.Add(CalendarField.Date, -1);
            SimpleDateFormat mSimpleDateFormat = new SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            string viewExpDate;

            Java.Util.Date now = new Java.Util.Date();

            bool blExpFlag = false;

            try
            {

                Calendar mCalendarStart = Calendar.GetInstance(locale);
                // Parse throws if strStartDateTime does not match the "yyyy/MM/dd HH:mm:ss"
                // pattern. The exception lands in the catch below, and no mode is checked.
                mCalendarStart.Time = mSimpleDateFormat.Parse(strStartDateTime);
                mCalendarStart.Add(CalendarField.Hour, 1);

                // Until one hour after the recorded start time has passed, the method returns
                // without expiring anything.
                if (now.CompareTo(mCalendarStart.Time) < 0)
                {
                    return;
                }

                // Expiry dates are read as strings from the private "Rewarded" preferences and
                // must use the same pattern as mSimpleDateFormat.
                ISharedPreferences pref = GetSharedPreferences("Rewarded", FileCreationMode.Private);

                // The lookup falls back in order: the mode's own key, then the shared ViewExpDate
                // key, then the one-day-ago default.
                viewExpDate = pref.GetString("HeartDelModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                // Every check needs all three conditions: the user is not subscribed, the mode is
                // on, and now is strictly later than the expiry. A time equal to the expiry, to
                // the second, is still valid.
                if (!blSubs && blHeartDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_hearteffect_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipH);
                        chip_hearteffect_arrange.Checked = false;
                        chip_hearteffect_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    // The flag is cleared at once on the calling thread, while the chip change
                    // runs later when h processes the posted runnable.
                    blHeartDelMode = false;
                    blExpFlag = true;
                }

                // Unlike the neighbouring checks, this key has no ViewExpDate fallback and goes
                // straight to the one-day-ago default.
                viewExpDate = pref.GetString("NotHeartDelModeExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                if (!blSubs && blHeartNotDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_noteffect_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNH);
                        chip_noteffect_arrange.Checked = false;
                        chip_noteffect_arrange.Enabled = false; });
                    h.Post(runnable);
                    blHeartNotDelMode = false;
                    blExpFlag = true;
                }

                viewExpDate = pref.GetString("PrizmDelModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blPrizmDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_prizm_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipP);
                        chip_prizm_arrange.Checked = false;
                        chip_prizm_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    blPrizmDelMode = false;
                    blExpFlag = true;
                }

                viewExpDate = pref.GetString("ChancePuyoDelModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blChancePuyoDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_chancepuyo_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipC);
                        chip_chancepuyo_arrange.Checked = false;
                        chip_chancepuyo_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    blChancePuyoDelMode = false;
                    blExpFlag = true;
                }

                // Each no-trace mode is checked against its own key, then ViewExpDate, as
                // ViewModelHome.GetModeExpDate reads them.
                viewExpDate = pref.GetString("HeartNotTraceModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blHeartNotNazoriMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_noeffect_nonazori = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNN);
                        chip_noeffect_nonazori.Checked = false;
                        chip_noeffect_nonazori.Enabled = false;
                    });
                    h.Post(runnable);
                    blHeartNotNazoriMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("PrizmNotTraceModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blPrizmNotNazoriMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_prizm_nonazori = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNPN);
                        chip_prizm_nonazori.Checked = false;
                        chip_prizm_nonazori.Enabled = false;
                    });
                    h.Post(runnable);
                    blPrizmNotNazoriMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("ChancePuyoNotTraceModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blChancePuyoNotNazoriMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_chancepuyo_nonazori = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNCN);
                        chip_chancepuyo_nonazori.Checked = false;
                        chip_chancepuyo_nonazori.Enabled = false;
                    });
                    h.Post(runnable);
                    blChancePuyoNotNazoriMode = false;
                    blExpFlag = true;
                }
                // The obstacle-clear mode reads its own key, with no ViewExpDate fallback.
                viewExpDate = pref.GetString("OjamaDelModeExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                if (!blSubs && blOjamaPuyoDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_ojamapuyo_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipO);
                        chip_ojamapuyo_arrange.Checked = false;
                        chip_ojamapuyo_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    blOjamaPuyoDelMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("NazoriExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                if (!blSubs && ResultView.blNazorikesiAuto == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_nazoriauto_nonazori = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipAns);
                        chip_nazoriauto_nonazori.Checked = false;
                        chip_nazoriauto_nonazori.Enabled = false;
                    });
                    h.Post(runnable);
                    blNazorikesiAutoNinshikiMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("AutoAnalyzeModeExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                if (!blSubs && blAutoAnalyzeMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_auto_any = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipRT);
                        chip_auto_any.Checked = false;
                        chip_auto_any.Enabled = false;
                    });
                    h.Post(runnable);
                    blAutoAnalyzeMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("NazoriSupportModeExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                if (!blSubs && blNazoriSupportMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_nazorisupport_any = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipSpA);
                        chip_nazorisupport_any.Checked = false;
                        chip_nazorisupport_any.Enabled = false;
                    });
                    h.Post(runnable);
                    blNazoriSupportMode = false;
                    blExpFlag = true;
                }
                viewExpDate = pref.GetString("NurikaeSupportModeExpDate", mSimpleDateFormat.Format(mCalendar.Time));
                // Here the mode flag is cleared inside the posted runnable, not on the calling
                // thread, so it stays true until h runs the runnable. Expiry also checks the normal
                // search-mode button and disables both recolour-mode buttons.
                if (!blSubs && NazoriAnalyzeAI.blNurikaeSupportMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        NazoriAnalyzeAI.blNurikaeSupportMode = false;
                        overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPuyopuyoSKYModeChance).Checked = true;
                        MaterialButton button_nurikaeoff = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnSummonersWarModeChance);
                        MaterialButton button_nurikaeon = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnGourmetModeChance);
                        button_nurikaeoff.Enabled = false;
                        button_nurikaeon.Enabled = false;
                    });
                    h.Post(runnable);
                    blExpFlag = true;
                }

                // The simultaneous-mark mode and the one-chain check below use the same fallback
                // chain as the heart and prism checks.
                viewExpDate = pref.GetString("DoujiDelModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blDoujiDelMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_doujimark_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipDA);
                        chip_doujimark_arrange.Checked = false;
                        chip_doujimark_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    blDoujiDelMode = false;
                    blExpFlag = true;
                }

                viewExpDate = pref.GetString("OneRensaModeExpDate", pref.GetString("ViewExpDate", mSimpleDateFormat.Format(mCalendar.Time)));
                if (!blSubs && blOneChainMode == true && now.CompareTo(mSimpleDateFormat.Parse(viewExpDate)) > 0)
                {
                    // UIThread に処理を投げるハンドラ
                    Java.Lang.Runnable runnable = new Java.Lang.Runnable(() =>
                    {
                        Chip chip_1ren_arrange = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chip1);
                        chip_1ren_arrange.Checked = false;
                        chip_1ren_arrange.Enabled = false;
                    });
                    h.Post(runnable);
                    blOneChainMode = false;
                    blExpFlag = true;
                }

                // The preferences object is disposed only when every check has finished. An
                // exception earlier skips this line.
                pref.Dispose();

                if (blExpFlag)
                {
                    // One toast covers any number of modes that expired in this pass.
                    ToastAnywhere("有効期限が切れて使用できなくなったモードがあります。");
                }

            }
            catch (Exception e)
            {
                // A stored date that fails to parse stops all later checks, and modes already
                // switched off in this call stay off.
                ToastAnywhere("有効期限チェックに失敗しました" + e.Message);
            }

        }

        /// <summary>
        /// Runs one analysis and returns a status code. The code is 0 on success, 1 when no
        /// screenshot was obtained, or a nonzero code from AnalyzeInitCheck or BitMapToResult. ERR
        /// is returned when an exception escapes.
        /// </summary>
        private int AnalyzeStart(int intMode)
        {
            int result = ERR;
            Bitmap bitmap = null;

            try
            {
                // Screen projection and the virtual display are set up on first use and reused
                // while mVirtualDisplay stays non-null.
                if (mVirtualDisplay == null)
                {
                    SetUpMediaProjection(ApplicationContext, mResultData);
                    SetUpVirtualDisplay();
                }

                bitmap = GetScreenshot();

                if (bitmap == null)
                {
                    result = ERR_GET_SCREEN_SHOT;
                    return result;
                }

                // Area, coordinate and colour preparation must succeed before the board is read.
                // Its nonzero code is returned as is.
                result = AnalyzeInitCheck(intMode, bitmap);
                if (result != 0)
                {
                    return result;
                }

                result = BitMapToResult(intMode, bitmap);

                // The expiry check runs after every analysis that gets this far, whatever
                // BitMapToResult returned.
                CheckExpDate();

            }
            catch (Exception e)
            {
                ToastAnywhere("解析処理中に失敗しました。" + e.Message);
                result = ERR;
            }
            finally
            {
                // The finally block also runs on the early returns above, so the screenshot is
                // released on every path.
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Prepares calibration in a fixed order. The board rectangle comes first, because the cell
        /// points and the average colour are both derived from ResultView.rctPuyoArea.
        /// </summary>
        private int AnalyzeInitCheck(int intMode, Bitmap bitmap)
        {
            int intInit;

            intInit = GetPuyoArea(intMode, bitmap);
            if (intInit != 0)
            {
                // A failure to find the board area is returned at once, and the coordinates and
                // colour are not touched.
                return intInit;
            }

            GetPuyoCoordinate();

            // The average-colour step supplies the final result, so 2 here means no stored average
            // colour in modes 1 and 2.
            intInit = GetAverageColorPuyoRect(intMode, bitmap);

            return intInit;
        }

        /// <summary>
        /// Decides whether to re-detect the board rectangle. Modes 1 and 2 do so only when it is
        /// still empty, mode 3 always does with argument 0, and mode 4 always does with argument 1.
        /// Any other mode returns 0 without an update.
        /// </summary>
        private int GetPuyoArea(int intMode, Bitmap bitmap)
        {
            int result = 0;

            switch (intMode)
            {
                case 1:
                case 2:
                    if (ResultView.rctPuyoArea.Height() == 0 || ResultView.rctPuyoArea.Width() == 0)
                    {
                        result = ParamaterUpdate(bitmap, 0);
                    }
                    break;
                case 3:
                    result = ParamaterUpdate(bitmap, 0);
                    break;
                case 4:
                    result = ParamaterUpdate(bitmap, 1);
                    break;
            }

            return result;
        }

        private void GetPuyoCoordinate()
        {
            // Cell points are computed only while null. Once set, they are not recomputed here
            // even if rctPuyoArea later changes.
            if (ResultView.NextPuyoPoints == null)
            {
                ResultView.NextPuyoPoints = PuyoInfo.NextPuyoPosiDetermination(ResultView.rctPuyoArea);
            }

            if (ResultView.PuyoPoints == null)
            {
                ResultView.PuyoPoints = PuyoInfo.PuyoPosiDetermination(ResultView.rctPuyoArea);
            }
        }

        /// <summary>
        /// Modes 1 and 2 reuse intAverageColor and fail with 2 when it is still 0. In this file
        /// only modes 3 and 4 assign it, by measuring the current screenshot inside the board
        /// rectangle.
        /// </summary>
        private int GetAverageColorPuyoRect(int intMode, Bitmap bitmap)
        {
            int result = 0;
            switch (intMode)
            {
                case 1:
                case 2:
                    if (intAverageColor == 0)
                    {
                        result = ERR_NOT_SAVE;
                        return result;
                    }
                    break;
                case 3:
                case 4:
                    intAverageColor = mPuyoInfo.GetAverageColorPuyoRect(bitmap, ResultView.rctPuyoArea);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Reads the board and next pieces, gates timer-driven runs on change, applies the user's
        /// manual colour overrides, and then runs the route search (modes 1 and 2) or shows the
        /// detected board (modes 3 and 4). It returns 0 for done or skipped, 3 for no route, 4 for
        /// too little damage, or ERR.
        /// </summary>
        private int BitMapToResult(int intMode, Bitmap bitmap)
        {

            int retint = 0;

            int intChance = 0;
            int n;

            int puyocolor;

            // The three mode flags are cleared before detection, because GetPuyoMode sets the
            // chance flag only when the screen is not dark. Without this reset, a stale chance
            // flag would survive a dark frame.
            PuyoInfo.blChanceMode = false;
            PuyoInfo.blDarkMode = false;
            PuyoInfo.blSpecialMode = false;

            try
            {
                GetPuyoMode(bitmap);

                //現在の設置数取得
                GetNazorikeshiOCR(intMode, bitmap);

                n = 0;

                // A failed colour read silently ends a timer-driven run with 0. A manual run
                // carries on with whatever colours were read.
                if (!GetPuyoColor(bitmap, 1))
                {
                    if (blTimerAnalyzeNow)
                    {
                        return 0;
                    }
                }

                if (blTimerAnalyzeNow)
                {
                    bool retcheck = true;
                    // On the first timer run, empty 48-cell and 8-cell arrays are allocated and
                    // both "same" flags are set true. retcheck stays true, so analysis goes ahead.
                    if (BeforePuyoColors == null)
                    {
                        //初回解析時
                        BeforePuyoColors = new int[PuyoInfo.PUYO_XY];
                        BeforeNextPuyoColors = new int[PuyoInfo.PUYO_X];
                        blSame = true;
                        blNextSame = true;
                    }
                    else
                    {
                        // Compares the current board and next pieces with the stored previous
                        // readings. blSame and blNextSame feed the decision table below.
                        blSame = CheckPuyoColors(BeforePuyoColors, resultView.PuyoColors);
                        blNextSame = CheckNextPuyoColors(BeforeNextPuyoColors, resultView.NextPuyoColors);

                        // Decision table keyed on the previous timing (intBeforeTiming) and the
                        // current timing (intTiming): 0 is normal, 1 is chance and 2 is dark, as
                        // set by GetPuyoMode. A dark current frame never triggers analysis.
                        switch (intBeforeTiming)
                        {
                            case 0:
                                switch (intTiming)
                                {
                                    case 0:
                                        // From normal to normal, analysis runs only when the board
                                        // is unchanged and the next pieces have changed. For
                                        // example, blSame true with blNextSame false gives
                                        // retcheck true.
                                        if (blSame == true && blNextSame == true)
                                        {
                                            retcheck = false;
                                        }
                                        else if (blSame == true && blNextSame == false)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == false && blNextSame == true)
                                        {
                                            retcheck = false;
                                        }
                                        else if (blSame == false && blNextSame == false)
                                        {
                                            retcheck = false;
                                        }
                                        break;
                                    case 1:
                                        // From normal to chance, analysis runs whenever the board
                                        // is unchanged, whatever the next pieces show.
                                        if (blSame == true && blNextSame == true)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == true && blNextSame == false)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == false && blNextSame == true)
                                        {
                                            retcheck = false;
                                        }
                                        else if (blSame == false && blNextSame == false)
                                        {
                                            retcheck = false;
                                        }
                                        break;
                                    case 2:
                                        retcheck = false;
                                        break;
                                }
                                break;
                            case 1:
                                switch (intTiming)
                                {
                                    case 0:
                                        // From chance back to normal, analysis always runs,
                                        // whatever the comparison shows.
                                        if (blSame == true && blNextSame == true)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == true && blNextSame == false)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == false && blNextSame == true)
                                        {
                                            retcheck = true;
                                        }
                                        else if (blSame == false && blNextSame == false)
                                        {
                                            retcheck = true;
                                        }
                                        break;
                                    case 1:
                                        if (blSame == true && blNextSame == true)
                                        {
                                            // From chance to chance with an unchanged board,
                                            // analysis runs only if the previous comparison saw a
                                            // change (blBeforeSame false).
                                            if (blBeforeSame == false)
                                            {
                                                retcheck = true;
                                            }
                                            else
                                            {
                                                retcheck = false;
                                            }

                                        }
                                        else if (blSame == true && blNextSame == false)
                                        {
                                            if (blBeforeSame == false)
                                            {
                                                retcheck = true;
                                            }
                                            else
                                            {
                                                retcheck = false;
                                            }
                                        }
                                        else if (blSame == false && blNextSame == true)
                                        {
                                            retcheck = false;
                                        }
                                        else if (blSame == false && blNextSame == false)
                                        {
                                            retcheck = false;
                                        }
                                        break;
                                    case 2:
                                        retcheck = false;
                                        break;
                                }
                                break;
                            case 2:
                                // Leaving a dark frame for a normal or chance frame always
                                // analyzes.
                                switch (intTiming)
                                {
                                    case 0:
                                        retcheck = true;
                                        break;
                                    case 1:
                                        retcheck = true;
                                        break;
                                    case 2:
                                        retcheck = false;
                                        break;
                                }
                                break;
                        }

                    }

                    // This override runs after the table. When both the previous and the current
                    // comparison found the board unchanged and the timing stayed 0→0 or 1→1, the
                    // run is skipped. For example, a 0→0 case with a changed next that the table
                    // allowed becomes a skip if blBeforeSame is true.
                    if (blBeforeSame == true && blSame == true)
                    {
                        if ((intBeforeTiming == 0 && intTiming == 0)
                            || (intBeforeTiming == 1 && intTiming == 1))
                        {
                            retcheck = false;
                        }
                    }

                    // A skipped timer run returns 0, the same value as success, so callers cannot
                    // tell the two apart by the code.
                    if (retcheck == false)
                    {
                        retint = 0;
                        return retint;
                    }

                    // The start toast appears only for timer runs that pass the gate. Manual runs
                    // skip this block entirely.
                    ToastAnywhere("解析を開始します。");

                }

                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    for (int y = 0; y < PuyoInfo.PUYO_Y; y++)
                    {
                        // Cells are indexed as x + 8*y with x from 0 to 7 and y from 0 to 5,
                        // covering 0 to 47. For example, x=3, y=2 gives index 19.
                        n = x + (PuyoInfo.PUYO_X * y);

                        // A nonzero manual override replaces the detected colour in that cell, and
                        // 0 leaves the detected colour in place.
                        puyocolor = ResultView.ChangePuyoColors[n];

                        if (puyocolor != 0)
                        {
                            resultView.PuyoColors[n] = puyocolor;
                        }

                        // Counts cells marked in the chance array, for the reset test below.
                        if (ResultView.ChancePuyoColors[n] != 0)
                        {
                            intChance++;
                        }
                    }
                }

                for (int x = 0; x < PuyoInfo.PUYO_X; x++)
                {
                    // The next-piece overrides work the same way over all 8 slots.
                    puyocolor = ResultView.ChangeNextPuyoColors[x];

                    if (puyocolor != 0)
                    {
                        resultView.NextPuyoColors[x] = puyocolor;
                    }
                }

                //チャンス消し時に前回盤面と大きく異なる場合はチャンス消しリセット
                if (intChance > (6 * 4))
                {
                    // The reset happens when more than 24 of the 48 cells are marked, that is, 25
                    // or more. Both chance arrays are replaced with zero-filled ones.
                    ResultView.ChancePuyoColors = new int[PuyoInfo.PUYO_XY];
                    ResultView.ChanceNextPuyoColors = new int[PuyoInfo.PUYO_X];
                }

                switch (intMode)
                {
                    case 1:
                    case 2:
                        // Search mode 0 runs the parallel route search and blocks on Wait. A fault
                        // inside the task surfaces as an exception and lands in the catch, which
                        // returns ERR.
                        if (NazoriAnalyzeAI.intMode == 0)
                        {
                            Task<PuyoNode> tskBestNode = mNazoriAnalyzeAI.GetBestRootsParallel(resultView.PuyoColors, resultView.NextPuyoColors);
                            tskBestNode.Wait();
                            resultView.BestNode = tskBestNode.Result;
                        }

                        if (NazoriAnalyzeAI.intMode == 1)
                        {
                            // The chosen colour is the first index below 8 whose display state is
                            // true. Entries that are not true reset it to 0 and the scan
                            // continues. If nothing qualifies, the toast is shown and 0 is
                            // returned with no route.
                            for (int i = 0; i < DispStatesNurikae.Length; i++)
                            {
                                if (DispStatesNurikae[i] == true && i < 8)
                                {
                                    ResultView.NurikaePuyoColor = i;
                                    break;
                                }
                                else
                                {
                                    ResultView.NurikaePuyoColor = 0;
                                }
                            }

                            if (ResultView.NurikaePuyoColor == 0)
                            {
                                ToastAnywhereShort("ぬり消しするぷよが選択されていません。");
                                return 0;
                            }

                            Task<PuyoNode> tskBestNode = mNazoriAnalyzeAI.GetBestRootsParallel(resultView.PuyoColors, resultView.NextPuyoColors);
                            tskBestNode.Wait();
                            resultView.BestNode = tskBestNode.Result;
                        }

                        // The 48-cell repaint result array is cleared before every search,
                        // whichever search mode is active.
                        ResultView.NurikaePuyoColors = new int[PuyoInfo.PUYO_XY];

                        if (NazoriAnalyzeAI.intMode == 2)
                        {
                            for (int i = 0; i < DispStatesNurikae.Length; i++)
                            {
                                if (DispStatesNurikae[i] == true && i < 8)
                                {
                                    ResultView.NurikaePuyoColor = i;
                                    break;
                                }
                                else
                                {
                                    ResultView.NurikaePuyoColor = 0;
                                }
                            }

                            if (ResultView.NurikaePuyoColor == 0)
                            {
                                ToastAnywhereShort("ぬりかえするぷよが選択されていません。");
                                return 0;
                            }
                            // The repaint search is called directly and returns its node without a
                            // Task. If NazoriAnalyzeAI.intMode is none of 0, 1 or 2, BestNode
                            // keeps whatever it held before.
                            resultView.BestNode = mNazoriAnalyzeAI.GetBestRootsParallel_Nurikae(resultView.PuyoColors, resultView.NextPuyoColors);
                        }

                        // No route gives code 3. A route whose intDamage is below 1000 gives code
                        // 4, and in both cases no result is shown.
                        if (resultView.BestNode == null)
                        {
                            retint = ERR_NOT_RESULT;
                            return retint;
                        }
                        else if (resultView.BestNode.intDamage < 1000)
                        {
                            retint = ERR_BAD_ANALYZE;
                            return retint;
                        }
                        resultView.SetAnalyzeResult(intMode);
                        break;
                    case 3:
                    case 4:
                        // Modes 3 and 4 skip the search and only show the detected board.
                        resultView.SetAnalyzeResult(intMode);

                        // The screenshot is saved only when the setting holds exactly the string
                        // "true", and this happens before the finally block disposes the bitmap.
                        if (m_strScreenShotSave == "true")
                        {
                            SaveToFile(bitmap);
                        }
                        break;
                }

                retint = 0;
            }
            catch (Exception e)
            {
                ToastAnywhere("画像解析に失敗しました。" + e.Message);
                retint = ERR;
            }
            finally
            {
                // The bitmap is disposed and a full garbage collection is forced after every call,
                // whether it succeeded or failed.
                bitmap?.Dispose();
                System.GC.Collect();
            }

            return retint;
        }

        //モード判断
        private void GetPuyoMode(Bitmap bitmap)
        {
            // Special mode is read first and does not affect intTiming.
            PuyoInfo.blSpecialMode = mPuyoInfo.GetSpecialMode(bitmap, ResultView.rctPuyoArea);

            // Chance mode is tested only on a non-dark screen. In that case a timer run starts
            // from timing 0.
            PuyoInfo.blDarkMode = mPuyoInfo.GetDarkMode(bitmap, ResultView.rctPuyoArea);
            if (PuyoInfo.blDarkMode == false)
            {
                if (blTimerAnalyzeNow)
                {
                    intTiming = 0;
                }

                PuyoInfo.blChanceMode = mPuyoInfo.GetChanceMode(bitmap, ResultView.PuyoPoints, ResultView.rctPuyoArea);
            }

            // Precedence is dark (2) over chance (1) over normal (0). Dark is assigned last, so it
            // wins when both dark and special apply.
            if (PuyoInfo.blChanceMode && blTimerAnalyzeNow)
            {
                intTiming = 1;
            }

            if (PuyoInfo.blDarkMode && blTimerAnalyzeNow)
            {
                intTiming = 2;
            }
        }
    }
}
