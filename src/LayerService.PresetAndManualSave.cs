/*
 * Sets up three parts of the floating overlay: seven recolour switches kept to at most one on, a
 * preset panel whose six radio buttons are split across two radio groups, and a manual-save panel
 * with four direction buttons and two toggle groups. Each setup method looks up its views once,
 * attaches lambdas that capture those views. Choosing a preset passes one of the keys pref to
 * pref6 to SettingLoad and AreaLoad and then calls ParamSetting(1) and UpdateWindowManager(1). Save
 * passes the checked preset's key to SettingSave. In the manual-save panel the toggle groups change
 * the labels and visibility of the direction buttons, ManualSavePanelMove reads their checked
 * buttons, and each direction button always sends the same word to it.
 */
using Android;
using Android.Annotations;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Gms.Ads;
using Android.Gms.Ads.RewardedAds;
using Android.Icu.Text;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.Button;
using Xamarin.Google.MLKit.Vision.Text;
using Xamarin.Google.MLKit.Vision.Text.Japanese;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using System;
using Google.Android.Material.TextField;
using Android.Text;

namespace PuyottoAnlyzer
{
    public partial class LayerService : Service, View.IOnTouchListener
    {
        /// <summary>
        /// Nurikae_Colorの変更チェックのセットアップ
        /// </summary>
        /// <param name="NurikaeColor">変更チェックしたいColor設定</param>
        /// <param name="blChecked">変更後のチェック状態</param>
        private void ChangeNurikaeColor(int NurikaeColor, bool blChecked)
        {
            // The switches are looked up on every call, not cached.
            MaterialSwitch swcRE = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi1);
            MaterialSwitch swcCY = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi2);
            MaterialSwitch swcBG = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi3);
            MaterialSwitch swcGE = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi4);
            MaterialSwitch swcMA = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi5);
            MaterialSwitch swcWH = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi6);
            MaterialSwitch swcYE = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.nurikaeswi7);

            // Code N is nurikaeswiN (1 to 7). Each case clears the six other switches and never
            // touches the chosen one. For example, NurikaeColor 4 clears switches 1, 2, 3, 5, 6
            // and 7 and leaves switch 4 as it was.
            switch (NurikaeColor)
            {
                case 1: //赤
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 2: //青
                    swcRE.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 3: //透
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 4: //緑
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 5: //紫
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 6: //白
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcYE.Checked = false;
                    break;

                case 7: //黄
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    break;

                // Any code outside 1 to 7, such as 0 or a negative number, clears all seven
                // switches.
                default:
                    swcRE.Checked = false;
                    swcCY.Checked = false;
                    swcBG.Checked = false;
                    swcGE.Checked = false;
                    swcMA.Checked = false;
                    swcWH.Checked = false;
                    swcYE.Checked = false;
                    break;
            }
        }

        /// <summary>
        /// プリセット画面おまじない
        /// </summary>
        private void SetupPresetDisplay()
        {
            try
            {
                // presetLayout is a field, so PresetLayout_Touch can reach it.
                presetLayout = (LinearLayout)overLayPreset.FindViewById(Resource.Id.linearLayout0);
                presetLayout.Touch += PresetLayout_Touch;
                // A RadioGroup keeps only one checked button among its own children. Because the
                // six presets are split across two groups, the two handlers below clear the other
                // row by hand so that only one preset is selected across both rows.
                RadioGroup rdgRow1 = overLayPreset.FindViewById<RadioGroup>(Resource.Id.rdgrp_row1);
                RadioGroup rdgRow2 = overLayPreset.FindViewById<RadioGroup>(Resource.Id.rdgrp_row2);
                rdgRow1.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) =>
                {
                    // Calling Check(-1) on the other row raises that row's CheckedChange with id
                    // -1. This guard ignores that call, so it never clears this row in turn and
                    // the rows do not clear each other in a loop.
                    if (e.CheckedId != -1)
                    {
                        rdgRow2.Check(-1);
                        rdgRow1.Check(e.CheckedId);
                    }
                };
                rdgRow2.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) =>
                {
                    if (e.CheckedId != -1)
                    {
                        rdgRow1.Check(-1);
                        rdgRow2.Check(e.CheckedId);
                    }
                };

                RadioButton rdbPreset1 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset1);
                rdbPreset1.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    // This guard matters because a button cleared by the other row also fires with
                    // IsChecked false. For example, with preset 2 on, tapping preset 5 clears row
                    // 1. rdbPreset2 then reports false and is ignored, and only rdbPreset5 loads
                    // "pref5".
                    if (e.IsChecked == true)
                    {
                        // The key goes to SettingLoad and AreaLoad before ParamSetting(1) and
                        // UpdateWindowManager(1) are called. All six handlers make the same four
                        // calls in this order, and only the key differs.
                        SettingLoad("pref");
                        AreaLoad("pref");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };
                RadioButton rdbPreset2 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset2);
                rdbPreset2.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        SettingLoad("pref2");
                        AreaLoad("pref2");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };
                RadioButton rdbPreset3 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset3);
                rdbPreset3.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        SettingLoad("pref3");
                        AreaLoad("pref3");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };

                RadioButton rdbPreset4 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset4);
                rdbPreset4.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        SettingLoad("pref4");
                        AreaLoad("pref4");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };
                RadioButton rdbPreset5 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset5);
                rdbPreset5.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        SettingLoad("pref5");
                        AreaLoad("pref5");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };
                RadioButton rdbPreset6 = overLayPreset.FindViewById<RadioButton>(Resource.Id.rdbPreset6);
                rdbPreset6.CheckedChange += (object sender, RadioButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        SettingLoad("pref6");
                        AreaLoad("pref6");
                        ParamSetting(1);
                        UpdateWindowManager(1);
                    }
                };

                //セーブボタン.クリック
                Button btnPresetSave = overLayPreset.FindViewById<Button>(Resource.Id.btnPresetSave);
                btnPresetSave.Click += (sender, e) =>
                {
                    string strOut = "";
                    // A row's CheckedRadioButtonId is -1 when none of its buttons is checked, so
                    // only the row that holds the selection sets strOut. The row handlers above
                    // keep the selection to one button, so at most one key is chosen.
                    if (rdgRow1.CheckedRadioButtonId != -1)//anyone of 1~3 checked
                    {
                        if (rdbPreset1.Checked) strOut = "pref";
                        if (rdbPreset2.Checked) strOut = "pref2";
                        if (rdbPreset3.Checked) strOut = "pref3";
                    }
                    if (rdgRow2.CheckedRadioButtonId != -1)//anyone of 4~6 checked
                    {
                        if (rdbPreset4.Checked) strOut = "pref4";
                        if (rdbPreset5.Checked) strOut = "pref5";
                        if (rdbPreset6.Checked) strOut = "pref6";
                    }
                    // When no preset is selected, strOut stays empty and pressing Save does
                    // nothing.
                    if (strOut != "")
                    {
                        SettingSave(strOut);
                    }
                };

                //閉じるボタン.クリック
                Button btnPresetClose = overLayPreset.FindViewById<Button>(Resource.Id.btnPresetClose);
                btnPresetClose.Click += (sender, e) =>
                {
                    // Close only hides the panel. The handlers stay attached and the radio
                    // selection is kept for the next time the panel is shown.
                    overLayPreset.FindViewById(Resource.Id.overLayPresetLayout).Visibility = ViewStates.Invisible;
                };
            }
            catch (System.Exception ex)
            {
                // Any failure while looking up or wiring views stops setup early and shows the
                // message in a toast. Handlers attached before the failure stay in place.
                ToastAnywhere("プリセット画面設定に失敗しました。" + ex.Message);
            }
        }

        /// <summary>
        /// マニュアル保存画面
        /// </summary>
        private void SetupManualSaveDisplay()
        {
            try
            {
                // The layout is found under overLayManualSave, and then every control below is
                // looked up inside this layout.
                manualSaveLayout = overLayManualSave.FindViewById<LinearLayout>(Resource.Id.linearLayout4);
                manualSaveLayout.Touch += ManualSaveLayout_Touch;

                // Each direction button sends a fixed word to ManualSavePanelMove whatever its
                // label shows. For example, this button sends "up" both when it reads ↑ and when
                // it reads 縦小.
                Button btnUp = manualSaveLayout.FindViewById<Button>(Resource.Id.btnUp);
                btnUp.Click += (a, b) => ManualSavePanelMove("up");

                Button btnDown = manualSaveLayout.FindViewById<Button>(Resource.Id.btnDown);
                btnDown.Click += (a, b) => ManualSavePanelMove("down");

                Button btnLeft = manualSaveLayout.FindViewById<Button>(Resource.Id.btnLeft);
                btnLeft.Click += (a, b) => ManualSavePanelMove("left");

                Button btnRight = manualSaveLayout.FindViewById<Button>(Resource.Id.btnRight);
                btnRight.Click += (a, b) => ManualSavePanelMove("right");

                Button btnDecide = manualSaveLayout.FindViewById<Button>(Resource.Id.btnDecide);
                btnDecide.Click += LayerService_Click_btnDecide;
                Button btnManualSave = manualSaveLayout.FindViewById<Button>(Resource.Id.btnManualSave);
                btnManualSave.Click += LayerService_Click_btnManualSave;
                Button btnCancel = manualSaveLayout.FindViewById<Button>(Resource.Id.btnCancel);
                btnCancel.Click += LayerService_Click_btnCancel;
                TextView txtCaptionManual = manualSaveLayout.FindViewById<TextView>(Resource.Id.txtCaptionManual);
                
                
                MaterialButtonToggleGroup tglGrpAdjust = manualSaveLayout.FindViewById<MaterialButtonToggleGroup>(Resource.Id.toggleGroupAdjust);
                MaterialButton btnMove = manualSaveLayout.FindViewById<MaterialButton>(Resource.Id.btnMove);
                // These defaults are set before the ButtonChecked handlers are attached, so they
                // do not run those handlers. The starting labels are whatever the layout defines.
                btnMove.Checked = true;
                MaterialButtonToggleGroup tglGrpAspect = manualSaveLayout.FindViewById<MaterialButtonToggleGroup>(Resource.Id.toggleGroupAspect);
                MaterialButton btnKaijo = manualSaveLayout.FindViewById<MaterialButton>(Resource.Id.btnKaijo);
                btnKaijo.Checked = true;

                //調整項目切り替え
                tglGrpAdjust.ButtonChecked += (object sender, MaterialButtonToggleGroup.ButtonCheckedEventArgs e) =>
                {
                    // The handler reads the group's current CheckedButtonId rather than the event
                    // arguments, so it acts on the state after the change. If no button is checked
                    // (-1) or any other id comes back, the labels stay as they were.
                    switch (tglGrpAdjust.CheckedButtonId)
                    {
                        case Resource.Id.btnMove:
                            // 位置
                            btnUp.Visibility = ViewStates.Visible;
                            btnDown.Visibility = ViewStates.Visible;
                            btnUp.Text = "↑";
                            btnDown.Text = "↓";
                            btnLeft.Text = "←";
                            btnRight.Text = "→";
                            break;
                        case Resource.Id.btnSizeOne:
                            // サイズ１次元
                            if (btnKaijo.Checked == true)
                            {
                                // 盤面認識の場合
                                btnUp.Visibility = ViewStates.Visible;
                                btnDown.Visibility = ViewStates.Visible;
                                btnUp.Text = "縦小";
                                btnDown.Text = "縦大";
                                btnLeft.Text = "横小";
                                btnRight.Text = "横大";
                            } else
                            {
                                // NEXT認識の場合
                                btnUp.Visibility = ViewStates.Invisible;
                                btnDown.Visibility = ViewStates.Invisible;
                                btnLeft.Text = "小";
                                btnRight.Text = "大";
                            }
                            break;
                    }
                };
                //アスペクト比固定のボタン
                tglGrpAspect.ButtonChecked += (object sender, MaterialButtonToggleGroup.ButtonCheckedEventArgs e) =>
                {
                    // The size labels belong to the size mode; in the move mode the arrows stay.
                    if (tglGrpAdjust.CheckedButtonId != Resource.Id.btnSizeOne)
                        return;
                    switch (tglGrpAspect.CheckedButtonId)
                    {
                        // These two branches set the same labels and visibility as the two
                        // size-mode branches above.
                        case Resource.Id.btnKaijo:
                            // 盤面認識の場合
                            btnUp.Visibility = ViewStates.Visible;
                            btnDown.Visibility = ViewStates.Visible;
                            btnUp.Text = "縦小";
                            btnDown.Text = "縦大";
                            btnLeft.Text = "横小";
                            btnRight.Text = "横大";
                            break;
                        case Resource.Id.btnNext:
                            // NEXT認識の場合
                            btnUp.Visibility = ViewStates.Invisible;
                            btnDown.Visibility = ViewStates.Invisible;
                            btnLeft.Text = "小";
                            btnRight.Text = "大";
                            break;
                    }
                };
            }
            catch (System.Exception ex)
            {
                // This works like the preset setup: a failure shows a toast, and handlers attached
                // before it stay in place.
                ToastAnywhere("マニュアル保存画面設定に失敗しました。" + ex.Message);
            }
        }


    }
}
