/*
 * Builds and drives the overlay's change menu and the real-time analysis loop.
 * SetupChangeMenuDisplay wires radio buttons and chips so that menu choices set intChangeMode,
 * intChangeColor and the static mode flags on NazoriAnalyzeAI and ResultView, then loads the
 * chips' enabled and checked states. TimerAnalyze starts or stops a repeating System.Timers.Timer
 * whose ticks await pActivity.TimerMode, decide from the result code whether to keep running, and
 * then pass to TimerAnalyzeOK or TimerAnalyzeOK_Nazori. Those two compare the current board and
 * next pieces with earlier ticks and call SendMyAccessibilityEvent only when the comparison flags
 * agree. The timer, the guard flags, the blSame/blBeforeSame family, intTiming and the
 * Before*Colors snapshots are shared by these methods, and TimerAnalyzeStop resets them.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Display;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Chip;
using Java.Lang;
using Rect = Android.Graphics.Rect;
using Color = Android.Graphics.Color;
using TextView = Android.Widget.TextView;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Text;
using Xamarin.Google.MLKit.Vision.Text.Japanese;

namespace PuyottoAnlyzer
{
    public partial class LayerService : Service, View.IOnTouchListener
    {
        //変更メニュー表示を設定
        private void SetupChangeMenuDisplay()
        {
            // Everything below runs inside one try, so if a lookup or handler registration throws,
            // the remaining wiring is skipped and only the toast at the catch reports it; the menu
            // can then be partly set up.
            try
            {
                // ChangeMenuLayout_Touch handles touches on the menu panel.
                changeMenuLayout = overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.changeMenu);
                changeMenuLayout.Touch += ChangeMenuLayout_Touch;
                // selectMode1 and selectMode2 are two RadioGroups that act as one group, so that
                // rb2, rb4, rbH and rbNH can be split across two rows while still excluding each
                // other.
                Android.Widget.RadioGroup rdgMode1 = overLayChangeMenu.FindViewById<Android.Widget.RadioGroup>(Resource.Id.selectMode1);
                Android.Widget.RadioGroup rdgMode2 = overLayChangeMenu.FindViewById<Android.Widget.RadioGroup>(Resource.Id.selectMode2);

                //RadioGroup内の選択のみ有効とする
                rdgMode1.CheckedChange += (sender, e) =>
                {
                    // -1 is the RadioGroup id for "nothing checked". Clearing the other group
                    // raises its CheckedChange with -1, and this guard ignores that event, so the
                    // two handlers do not keep clearing each other.
                    if (e.CheckedId != -1)
                    {
                        rdgMode2.Check(-1);
                        rdgMode1.Check(e.CheckedId);
                    }
                };
                rdgMode2.CheckedChange += (sender, e) =>
                {
                    if (e.CheckedId != -1)
                    {
                        rdgMode1.Check(-1);
                        rdgMode2.Check(e.CheckedId);
                    }
                };
                TextView tvChangeMenuTip = overLayChangeMenu.FindViewById<TextView>(Resource.Id.tvChangeMenuTip);
                RadioButton rbn2 = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rb2);

                // Each mode button sets intChangeMode and chooses which panel is shown. Example:
                // tapping rb4 sets intChangeMode to 1, hides layoutSubordinate (the chips) and
                // shows layoutRadioGroup (the colour buttons). Tapping rbH or rbNH (modes 2 and 3)
                // hides both panels.
                rbn2.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeMode = 0;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutSubordinate).Visibility = ViewStates.Visible;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutRadioGroup).Visibility = ViewStates.Gone;
                        tvChangeMenuTip.Text = "各モードの有効/無効を一時的に変更できます";
                    }
                };

                RadioButton rbn4 = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rb4);

                rbn4.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeMode = 1;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutSubordinate).Visibility = ViewStates.Gone;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutRadioGroup).Visibility = ViewStates.Visible;
                        tvChangeMenuTip.Text = "誤認識したぷよをタッチで変更します";
                    }
                };

                RadioButton rbnH = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbH);

                rbnH.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeMode = 2;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutSubordinate).Visibility = ViewStates.Gone;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutRadioGroup).Visibility = ViewStates.Gone;
                        tvChangeMenuTip.Text = "選択したぷよをなぞり以外で優先的消します";
                    }
                };

                RadioButton rbnNH = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbNH);

                rbnNH.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeMode = 3;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutSubordinate).Visibility = ViewStates.Gone;
                        overLayChangeMenu.FindViewById<LinearLayout>(Resource.Id.layoutRadioGroup).Visibility = ViewStates.Gone;
                        tvChangeMenuTip.Text = "選択したぷよをなぞり消さないようにします";
                    }
                };
                // The handlers are registered first, so setting rb2 here runs its handler and
                // applies mode 0's panels. If rb2 is already checked in the layout, no change
                // event fires, so the mode is also assigned directly. In that case the panel
                // visibility stays as the layout declares it.
                rbn2.Checked = true;
                intChangeMode = 0;

                Chip chipH = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipH);
                Chip chipNH = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNH);
                Chip chipNN = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNN);
                Chip chipP = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipP);
                Chip chipNPN = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNPN);
                Chip chipC = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipC);
                Chip chipNCN = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipNCN);
                Chip chipO = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipO);
                Chip chipAns = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipAns);
                Chip chipRT = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipRT);
                Chip chipDA = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipDA);
                Chip chip1 = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chip1);
                Chip chipH1 = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipH1);
                Chip chipSpA = overLayChangeMenu.FindViewById<Chip>(Resource.Id.chipSpA);

                // Each chip handler below copies IsChecked into a static flag, so each one amounts
                // to flag = e.IsChecked. Because the flags are static, a change takes effect at
                // once for every reader of NazoriAnalyzeAI or ResultView, not just for this
                // service.
                chipH.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blHeartDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blHeartDelMode = false;
                    }
                };
                chipNH.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blHeartNotDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blHeartNotDelMode = false;
                    }
                };
                chipNN.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blHeartNotNazoriMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blHeartNotNazoriMode = false;
                    }
                };

                chipP.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blPrizmDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blPrizmDelMode = false;
                    }
                };
                chipNPN.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blPrizmNotNazoriMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blPrizmNotNazoriMode = false;
                    }
                };

                chipC.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blChancePuyoDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blChancePuyoDelMode = false;
                    }
                };
                chipNCN.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blChancePuyoNotNazoriMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blChancePuyoNotNazoriMode = false;
                    }
                };
                chipO.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blOjamaPuyoDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blOjamaPuyoDelMode = false;
                    }
                };
                // Unlike the other chips, chipAns writes to ResultView rather than
                // NazoriAnalyzeAI.
                chipAns.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        ResultView.blNazorikesiAuto = true;
                    }
                    else
                    {
                        ResultView.blNazorikesiAuto = false;
                    }
                };
                // chipRT does not set a flag. It swaps the one-shot analyse button (fab_camera) and
                // its caption for the real-time button (fab_camera_auto) and its caption. When it
                // is unchecked while a timer exists, it also stops the loop in place: it sets the
                // label to OFF, clears blAction, stops, disposes and drops the timer, and resets the
                // timing state and blTimerNazoriOK as TimerAnalyzeStop does.
                chipRT.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        overLayView.FindViewById(Resource.Id.btnAnalyze).Visibility = ViewStates.Gone;
                        overLayView.FindViewById(Resource.Id.btnAnalyzeRT).Visibility = ViewStates.Visible;
                        overLayView.FindViewById(Resource.Id.fab_camera).Visibility = ViewStates.Gone;
                        overLayView.FindViewById(Resource.Id.fab_camera_auto).Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        overLayView.FindViewById(Resource.Id.btnAnalyze).Visibility = ViewStates.Visible;
                        overLayView.FindViewById(Resource.Id.btnAnalyzeRT).Visibility = ViewStates.Gone;
                        overLayView.FindViewById(Resource.Id.fab_camera).Visibility = ViewStates.Visible;
                        overLayView.FindViewById(Resource.Id.fab_camera_auto).Visibility = ViewStates.Gone;
                        if (timer != null)
                        {
                            overLayView.FindViewById<Button>(Resource.Id.btnAnalyzeRT).Text = "解析\nOFF";
                            MyAccessibilityService.blAction = false;
                            timer.Stop();
                            timer.Dispose();
                            timer = null;
                            intTiming = 0;
                            intBeforeTiming = 0;
                            blTimerNazoriOK = false;
                        }
                        else
                        {
                            overLayView.FindViewById<Button>(Resource.Id.btnAnalyzeRT).Text = "解析\nON";
                        }
                    }
                };

                chipDA.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blDoujiDelMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blDoujiDelMode = false;
                    }
                };

                chip1.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blOneChainMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blOneChainMode = false;
                    }
                };

                chipSpA.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blNazoriSupportMode = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blNazoriSupportMode = false;
                    }
                };

                chipH1.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        NazoriAnalyzeAI.blSpecialModeHandan = true;
                    }
                    else
                    {
                        NazoriAnalyzeAI.blSpecialModeHandan = false;
                    }
                };

                // selectColor1 and selectColor2 use the same two-group exclusivity as the mode
                // groups above, with the -1 guard doing the same job.
                Android.Widget.RadioGroup rdgColor1 = overLayChangeMenu.FindViewById<Android.Widget.RadioGroup>(Resource.Id.selectColor1);
                Android.Widget.RadioGroup rdgColor2 = overLayChangeMenu.FindViewById<Android.Widget.RadioGroup>(Resource.Id.selectColor2);

                rdgColor1.CheckedChange += (sender, e) =>
                {
                    if (e.CheckedId != -1)
                    {
                        rdgColor2.Check(-1);
                        rdgColor1.Check(e.CheckedId);
                    }
                };
                rdgColor2.CheckedChange += (sender, e) =>
                {
                    if (e.CheckedId != -1)
                    {
                        rdgColor1.Check(-1);
                        rdgColor2.Check(e.CheckedId);
                    }
                };

                // The colour buttons map to fixed codes in intChangeColor: rb1=1, rb8=2, rb9=3,
                // rbR=4, rbG=5, rbB=6, rbP=7, rbC=8, rbYw=9 and rbX=0. Example: tapping rbG clears
                // the other group and sets intChangeColor to 5.
                RadioButton rbn1 = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rb1);

                rbn1.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 1;
                    }
                };

                RadioButton rb8 = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rb8);

                rb8.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 2;
                    }
                };

                RadioButton rb9 = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rb9);

                rb9.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 3;
                    }
                };

                RadioButton rbnR = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbR);

                rbnR.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 4;
                    }
                };

                RadioButton rbnG = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbG);

                rbnG.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 5;
                    }
                };

                RadioButton rbnB = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbB);

                rbnB.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 6;
                    }
                };

                RadioButton rbnP = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbP);

                rbnP.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 7;
                    }
                };

                RadioButton rbnC = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbC);

                rbnC.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 8;
                    }
                };

                RadioButton rbnYw = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbYw);

                rbnYw.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 9;
                    }
                };

                RadioButton rbnX = overLayChangeMenu.FindViewById<RadioButton>(Resource.Id.rbX);

                rbnX.CheckedChange += (sender, e) =>
                {
                    if (e.IsChecked)
                    {
                        intChangeColor = 0;
                    }
                };

                // The change button hands the chosen intChangeMode and intChangeColor over to
                // LayerService_Click_Change.
                overLayChangeMenu.FindViewById<Button>(Resource.Id.bt_change).Click += LayerService_Click_Change;//変更ボタン

                //パーツの有効/無効の初期状態
                if (blHeartNotDelMode)
                {
                    // Enabled is read from this service's own bl* fields, while Checked is read
                    // further below from the NazoriAnalyzeAI and ResultView statics. So a chip can
                    // be checked yet disabled, and the user then cannot toggle it. Each if/else
                    // here amounts to chip.Enabled = field.
                    chipNH.Enabled = true;
                }
                else
                {
                    chipNH.Enabled = false;
                }
                if (blHeartDelMode)
                {
                    chipH.Enabled = true;
                }
                else
                {
                    chipH.Enabled = false;
                }
                if (blHeartNotNazoriMode)
                {
                    chipNN.Enabled = true;
                }
                else
                {
                    chipNN.Enabled = false;
                }
                if (blPrizmDelMode)
                {
                    chipP.Enabled = true;
                }
                else
                {
                    chipP.Enabled = false;
                }
                if (blPrizmNotNazoriMode)
                {
                    chipNPN.Enabled = true;
                }
                else
                {
                    chipNPN.Enabled = false;
                }
                if (blChancePuyoDelMode)
                {
                    chipC.Enabled = true;
                }
                else
                {
                    chipC.Enabled = false;
                }
                if (blChancePuyoNotNazoriMode)
                {
                    chipNCN.Enabled = true;
                }
                else
                {
                    chipNCN.Enabled = false;
                }
                if (blOjamaPuyoDelMode)
                {
                    chipO.Enabled = true;
                }
                else
                {
                    chipO.Enabled = false;
                }
                // chipAns is enabled by blNazorikesiAutoNinshikiMode, which differs in name from
                // the ResultView.blNazorikesiAuto flag the chip toggles.
                if (blNazorikesiAutoNinshikiMode)
                {
                    chipAns.Enabled = true;
                }
                else
                {
                    chipAns.Enabled = false;
                }
                // chipRT is enabled by this service's blAutoAnalyzeMode, but its checked state is
                // loaded from NazoriAnalyzeAI.blAutoAnalyzeMode below.
                if (blAutoAnalyzeMode)
                {
                    chipRT.Enabled = true;
                }
                else
                {
                    chipRT.Enabled = false;
                }
                if (blDoujiDelMode)
                {
                    chipDA.Enabled = true;
                }
                else
                {
                    chipDA.Enabled = false;
                }
                if (blOneChainMode)
                {
                    chip1.Enabled = true;
                }
                else
                {
                    chip1.Enabled = false;
                }
                if (blNazoriSupportMode)
                {
                    chipSpA.Enabled = true;
                }
                else
                {
                    chipSpA.Enabled = false;
                }
                // chipH1 is the only chip that is always enabled, whatever the stored flags hold.
                chipH1.Enabled = true;

                //保存値の初期状態
                rbnX.Checked = true;
                // Checking rbX runs its handler (code 0) only if rbX was not already checked, so
                // the reset to 0 is also done directly.
                intChangeColor = 0;
                // Setting Checked runs the handlers above only when the value actually changes,
                // and for the flag chips this just writes the same value back. For chipRT it
                // matters more: checking it here applies the button swap. If it is already
                // unchecked, no event fires and the two analyse buttons keep their layout
                // visibility.
                if (NazoriAnalyzeAI.blHeartDelMode)
                {
                    chipH.Checked = true;
                }
                else
                {
                    chipH.Checked = false;
                }

                if (NazoriAnalyzeAI.blHeartNotDelMode)
                {
                    chipNH.Checked = true;
                }
                else
                {
                    chipNH.Checked = false;
                }

                if (NazoriAnalyzeAI.blHeartNotNazoriMode)
                {
                    chipNN.Checked = true;
                }
                else
                {
                    chipNN.Checked = false;
                }
                if (NazoriAnalyzeAI.blPrizmDelMode)
                {
                    chipP.Checked = true;
                }
                else
                {
                    chipP.Checked = false;
                }
                if (NazoriAnalyzeAI.blPrizmNotNazoriMode)
                {
                    chipNPN.Checked = true;
                }
                else
                {
                    chipNPN.Checked = false;
                }

                if (NazoriAnalyzeAI.blChancePuyoDelMode)
                {
                    chipC.Checked = true;
                }
                else
                {
                    chipC.Checked = false;
                }

                if (NazoriAnalyzeAI.blChancePuyoNotNazoriMode)
                {
                    chipNCN.Checked = true;
                }
                else
                {
                    chipNCN.Checked = false;
                }
                if (NazoriAnalyzeAI.blOjamaPuyoDelMode)
                {
                    chipO.Checked = true;
                }
                else
                {
                    chipO.Checked = false;
                }

                if (ResultView.blNazorikesiAuto)
                {
                    chipAns.Checked = true;
                }
                else
                {
                    chipAns.Checked = false;
                }

                // NazoriAnalyzeAI.blAutoAnalyzeMode is only read here. chipRT's handler never
                // writes it, so toggling the chip later does not change it.
                if (NazoriAnalyzeAI.blAutoAnalyzeMode)
                {
                    chipRT.Checked = true;
                }
                else
                {
                    chipRT.Checked = false;
                }

                if (NazoriAnalyzeAI.blDoujiDelMode)
                {
                    chipDA.Checked = true;
                }
                else
                {
                    chipDA.Checked = false;
                }

                if (NazoriAnalyzeAI.blOneChainMode)
                {
                    chip1.Checked = true;
                }
                else
                {
                    chip1.Checked = false;
                }
                if (NazoriAnalyzeAI.blNazoriSupportMode)
                {
                    chipSpA.Checked = true;
                }
                else
                {
                    chipSpA.Checked = false;
                }
                // The flag is forced on before the chip is checked, so chipH1 starts checked on
                // every setup whatever the flag held before. The handler then writes true back.
                NazoriAnalyzeAI.blSpecialModeHandan = true;
                chipH1.Checked = true;
            }
            catch (System.Exception ex)
            {
                // Failures during setup are only shown as a toast and are not rethrown.
                ToastAnywhere("変更画面設定に失敗しました。" + ex.Message);
            }
        }
        
        //表示を初期設定する
        private void ClearDisplay()
        {
            // Returns the display to its default state: it clears the result view and hides the
            // lock panel and the colour-change result area if they are showing. The btnLock
            // caption is reset to match the hidden lock panel.
            resultView.ClearResult();
            Button btnLock = (Button)overLayScaling.FindViewById(Resource.Id.btnLock);
            //Lockが有効状態のとき初期状態にする
            if (overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility == ViewStates.Visible)
            {
                overLayLock.FindViewById(Resource.Id.LLResultDisp).Visibility = ViewStates.Invisible; //Lockを表示から非表示に変更
                btnLock.Text = "Lock"; //ボタン名を変更
            }
            //配色変更が有効状態のとき初期状態にする
            if (overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility == ViewStates.Visible)
            {
                overLayChange.FindViewById(Resource.Id.LLResultItemArea).Visibility = ViewStates.Invisible; //配色変更を表示から非表示に変更
            }
            // Both overlay windows are re-applied through the WindowManager with their stored
            // params. Android throws if a view passed to UpdateViewLayout is not attached to the
            // window manager, and this method has no catch.
            windowManager.UpdateViewLayout(overLayLock, paramLock);
            windowManager.UpdateViewLayout(overLayChange, paramChange);
        }
             
        //リアルタイムで解析を行うためのメソッド
        public void TimerAnalyze(int intMode) //Realボタン
        {
            // Each call toggles the loop. With no timer it starts one, and when a timer exists it
            // stops it, so the Real button calls this one method for both.
            try
            {
                overLayView.FindViewById<Button>(Resource.Id.btnAnalyzeRT).Text = "解析\nON";
                int intPopCnt = 0;
                // The tick interval is 100 ms. Ticks that arrive while an earlier one is still
                // awaiting TimerMode are skipped by the blTimerAnalyzeNow guard, so the real rate
                // depends on how long analysis takes.
                double interval = 100;
                if (timer == null)
                {
                    // Setting Enabled = true in the initializer already starts the timer.
                    // AutoReset makes it repeat until Stop or Dispose.
                    timer = new System.Timers.Timer() { Enabled = true, AutoReset = true, Interval = interval };
                    // Clearing the snapshots and comparison flags means the first ticks of a new
                    // run cannot satisfy the four-way agreement in TimerAnalyzeOK using results
                    // left over from an earlier run.
                    BeforePuyoColors = null;
                    BeforeNextPuyoColors = null;
                    blBeforeSame = false;
                    blSame = false;
                    blBeforeNextSame = false;
                    blNextSame = false;
                    // Elapsed runs on a thread-pool thread because no SynchronizingObject is set,
                    // and the async lambda lets the tick await TimerMode without blocking that
                    // thread.
                    timer.Elapsed += async (sender, e) =>
                    {
                        // Re-entry guard: ticks that find it set return at once, so only one
                        // analysis is in flight at a time.
                        if(blTimerAnalyzeNow == false)
                        {
                            blTimerAnalyzeNow = true;
                            try
                            {
                                // The result code decides everything that follows. In support mode
                                // TimerAnalyzeNG maps codes 0, 3 and 4 to "continue" and every other
                                // code to "stop". Otherwise TimerAnalyzeStopTogu makes that choice.
                                int intResult = await pActivity.TimerMode(intMode);
                                bool blNazoriTimerAnalyzeOk;
                                // In both branches, true means the loop keeps running.
                                if (NazoriAnalyzeAI.blNazoriSupportMode)
                                {
                                    blNazoriTimerAnalyzeOk = TimerAnalyzeNG(intResult);
                                }
                                else
                                {
                                    blNazoriTimerAnalyzeOk = TimerAnalyzeStopTogu(intResult);
                                }                                      
                                if (blNazoriTimerAnalyzeOk)
                                {                                                                                                  
                                    // Support mode uses alternate ticks. A tick with blTimerNazoriOK
                                    // false flips intTiming between 0 and 1, clears the next-piece
                                    // flags and sets blTimerNazoriOK. The next tick that continues
                                    // then runs TimerAnalyzeOK_Nazori and clears it. Example: tick A
                                    // turns intTiming from 0 to 1 and arms; tick B runs the screen
                                    // check; tick C turns intTiming back to 0.
                                    if (NazoriAnalyzeAI.blNazoriSupportMode)
                                    {                                    
                                        if (blTimerNazoriOK)
                                        {
                                            TimerAnalyzeOK_Nazori();
                                            blTimerNazoriOK = false;
                                        }
                                        else
                                        {
                                            if (intTiming == 0)
                                            {
                                                intTiming = 1;
                                            }
                                            else
                                            {
                                                intTiming = 0;
                                            }
                                            blBeforeNextSame = false;
                                            blNextSame = false;
                                            blTimerNazoriOK = true;
                                        }
                                    }
                                    else
                                    {
                                        TimerAnalyzeOK();
                                    }
                                }
                                else
                                {
                                    // A false result ends the loop from inside the tick. The timer is
                                    // disposed while this handler is still running, and the guard is
                                    // released just after.
                                    TimerAnalyzeStop(); //定期解析を終了                                
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // An exception must not escape this async handler, where it would
                                // end the process; it is shown and the guard below is released.
                                ToastAnywhere("リアル解析に失敗しました。" + ex.Message);
                            }
                            blTimerAnalyzeNow = false;
                        }                        
                    };
                    timer.Start();
                }
                else
                {
                    // A call made while a timer exists is treated as the OFF press.
                    TimerAnalyzeStop(); //定期解析を終了
                }
            }
            catch (System.Exception ex)
            {
                // A failure while starting clears both guard flags so that a later start does not
                // find them stuck true.
                ToastAnywhere("リアル解析に失敗しました。" + ex.Message);
                blTimerAnalyzeNow = false;
                blTimerNazoriOK = false;
            }
        }

        private void TimerAnalyzeOK_Nazori()
        {
            // TimerAnalyze already checks blTimerNazoriOK before calling this, so the early return
            // only matters if the flag is cleared between that check and this call.
            if(blTimerNazoriOK == false)
            {
                return;
            }
            // One screenshot is used for both readings, so the board and the next pieces come from
            // the same frame. The bitmap is disposed straight after both reads, because nothing
            // later in this method uses it.
            Bitmap bmap = GetScreenshot();
            int[] iProvisionalNextPuyoColors = mPuyoInfo.NextPuyoColorDetermination(bmap, ResultView.NextPuyoPoints, true);
            int[] iProvisionalPuyoColors = mPuyoInfo.PuyoColorDetermination(bmap, ResultView.PuyoPoints, true);
            bmap.Dispose();
            // The new readings are compared with the colours resultView currently holds. Both must
            // pass before a move is sent.
            bool blCheckPuyoOk = CheckPuyoColors(resultView.PuyoColors, iProvisionalPuyoColors);
            bool blCheckNextPuyoOk = CheckNextPuyoColors(resultView.NextPuyoColors, iProvisionalNextPuyoColors);
            if (blCheckPuyoOk)
            {
                if (blCheckNextPuyoOk)
                {
                    // blAction false is required, so no new event is sent while a previous one is
                    // still marked in progress. TimerAnalyzeStop and chipRT's off path clear it.
                    if (MyAccessibilityService.blAction == false)
                    {
                        SendMyAccessibilityEvent();
                        // After a send, the comparison flags are cleared so that the next move
                        // needs fresh agreement.
                        if (NazoriAnalyzeAI.blNazoriSupportMode)
                        {
                            blBeforeSame = false;
                            blSame = false;
                            blBeforeNextSame = false;
                            blNextSame = false;
                        }
                    }
                }
            }
            // Array.Copy writes into the existing arrays, so the snapshot is taken only when both
            // destinations exist. Each must be at least as long as its source, or Copy throws.
            if (BeforePuyoColors != null && BeforeNextPuyoColors != null)
            {
                // The current flags and timing shift into the "before" slots, so the next tick
                // compares against this one.
                blBeforeSame = blSame;
                blBeforeNextSame = blNextSame;
                intBeforeTiming = intTiming;
                Array.Copy(resultView.PuyoColors, BeforePuyoColors, resultView.PuyoColors.Length);
                Array.Copy(resultView.NextPuyoColors, BeforeNextPuyoColors, resultView.NextPuyoColors.Length);
            }
        }

        private void TimerAnalyzeOK()
        {
            // A move is sent only when the board and the next pieces both matched on the previous
            // tick and on this one. Example: blBeforeSame, blSame, blBeforeNextSame and blNextSame
            // all true, with intBeforeTiming 1 and intTiming 1, leads to a send; with timings 0
            // and 1, nothing is sent and the snapshot just shifts.
            if ((blBeforeSame == true && blSame == true && blBeforeNextSame == true && blNextSame == true)){
               
                // For timing values limited to 0 and 1, this test amounts to intBeforeTiming ==
                // intTiming.
                if ((intBeforeTiming == 0 && intTiming == 0) || (intBeforeTiming == 1 && intTiming == 1)){
                   
                    if (MyAccessibilityService.blAction == false)
                    {                        
                        SendMyAccessibilityEvent();
                        // When support mode is on at this point, the flags are cleared and the
                        // return skips the snapshot shift below, so the next comparison starts
                        // from nothing.
                        if (NazoriAnalyzeAI.blNazoriSupportMode)
                        {
                            blBeforeSame = false;
                            blSame = false;
                            blBeforeNextSame = false;
                            blNextSame = false;
                            return;
                        }
                    }
                    
                }                
            }

            if (BeforePuyoColors != null && BeforeNextPuyoColors != null)
            {
                blBeforeSame = blSame;
                blBeforeNextSame = blNextSame;
                intBeforeTiming = intTiming;
                Array.Copy(resultView.PuyoColors, BeforePuyoColors, resultView.PuyoColors.Length);
                Array.Copy(resultView.NextPuyoColors, BeforeNextPuyoColors, resultView.NextPuyoColors.Length);
            }
        }

        /// <summary>
        /// Maps a TimerMode result code to keep-running (true) or stop (false). Every stop code
        /// except 6 and default shows its own toast.
        /// </summary>
        private bool TimerAnalyzeNG(int intResult)
        {
            switch (intResult)
            {
                case ERR_GET_SCREEN_SHOT:
                    ToastAnywhere("スクリーンショットが取得できませんでした。解析結果を終了します。");
                    return false; //ここを消したら定期解析が止まらなくなってしまう！
                case ERR_NOT_SAVE:
                    ToastAnywhere("「設定」ボタンから保存を行ってください。解析結果を終了します。");
                    return false;
                // Code 0 (analysed or skipped) and code 3 continue silently; support mode's next
                // tick checks the screen against the analysed board before it traces.
                case 0:
                case ERR_NOT_RESULT: // なぞり
                    return true; 
                // Code 4 continues either way, but the toast depends on DispStates[1] to [5]. The
                // first time, any false entry means all five are set true without a toast. After
                // that, each tick that returns 4 shows the toast. Example: two results of 4 in a
                // row give no toast and then one toast. DispStates must have at least six entries.
                case ERR_BAD_ANALYZE:                    
                    if (DispStates[1] && DispStates[2] && DispStates[3] && DispStates[4] && DispStates[5])
                    {
                        ToastAnywhere("ぷよが消えるパターンが見つかりませんでした。");
                        return true;
                    }
                    DispStates[1] = true;
                    DispStates[2] = true;
                    DispStates[3] = true;
                    DispStates[4] = true;
                    DispStates[5] = true;
                    return true;
                case ERR_BAD_AREA:
                    ToastAnywhere("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。");
                    return false;
                // Code 6 and any code not listed above both stop the loop with the generic error
                // toast.
                case ERR_NOT_ANALYZE:                    
                default:
                    ToastAnywhere("予期せぬエラーが発生しました。");
                    return false;
            }
        }

        /// <summary>
        /// Calling this with no timer does nothing, so repeated stops are harmless. It resets
        /// blAction so that a later run can send again, disposes the timer, and zeroes the timing
        /// and comparison state. blTimerAnalyzeNow is left for the in-flight tick to clear.
        /// </summary>
        private void TimerAnalyzeStop()
        {
            if (timer != null)
            {
                // A timer tick calls this from a pool thread, so the label is set on the main looper.
                h.Post(new Java.Lang.Runnable(() => overLayView.FindViewById<Button>(Resource.Id.btnAnalyzeRT).Text = "解析\nOFF"));
                MyAccessibilityService.blAction = false;
                timer.Stop();
                timer.Dispose();
                timer = null;
                intTiming = 0;
                intBeforeTiming = 0;
                blSame = false;
                blBeforeSame = false;
                blNextSame = false;
                blBeforeNextSame = false;
                // blTimerNazoriOK is cleared so that a new run in support mode starts on the
                // arming tick rather than the checking tick.
                blTimerNazoriOK = false;
            }
        }
    }
}
