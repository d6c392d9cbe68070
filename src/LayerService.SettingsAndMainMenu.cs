/*
 * Manages the overlay's persistent state and its button and drag handlers, all as part of the
 * shared LayerService class. Settings, board areas and overlay positions go to Android shared
 * preferences through paired save and load methods that must agree on key names, defaults and
 * value encodings. Settings and areas use a named file, while overlay positions always use the
 * "pref" file. The analysis buttons run AnalyzeStart on a worker task, then retry or report
 * according to the integer code it returns. Every handler shares class fields such as DispStates,
 * the layout params, the cached touch coordinates and the static fields on ResultView and
 * NazoriAnalyzeAI.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Media.Projection;
using Android.OS;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Window;
using Android.Widget;
using AndroidX.Preference;
using Google.Android.Material.Button;
using Google.Android.Material.MaterialSwitch;
using Java.Sql;
using PuyottoAnlyzer.Resources;
using static Android.Icu.Text.CaseMap;
using static PuyottoAnlyzer.ScreenCaptureService;

namespace PuyottoAnlyzer
{
    public partial class LayerService : Service, View.IOnTouchListener
    {
        /// <summary>設定値のクリア</summary>
        private void ClearSetting()
        {
            // Resets the on-screen controls of the settings overlay to their defaults: every piece
            // switch on, maximum trace 5, chain colour 0, and both coefficients 1. The try block
            // turns any failure into a toast instead of an exception.
            try
            {
                MaterialSwitch blRed = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi1);
                MaterialSwitch blBlue = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi2);
                MaterialSwitch blGreen = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi3);
                MaterialSwitch blYellow = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi4);
                MaterialSwitch blViolet = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi5);
                MaterialSwitch blHeart = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi6);
                MaterialSwitch blCrystal = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi7);
                MaterialSwitch blOjama = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi8);
                MaterialSwitch blKata = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi9);
                NumberPicker nspPuyoShurui = overLaySetting.FindViewById<NumberPicker>(Resource.Id.PuyoPicker1);
                NumberPicker npcMaxNazori = overLaySetting.FindViewById<NumberPicker>(Resource.Id.NazorikeshiNumPicker);
                NumberPicker npcRensaColor = overLaySetting.FindViewById<NumberPicker>(Resource.Id.RensaColorPicker);
                NumberPicker npcRensaKeisu = overLaySetting.FindViewById<NumberPicker>(Resource.Id.rensaKeisuPicker);
                NumberPicker npcDoujiKeisu = overLaySetting.FindViewById<NumberPicker>(Resource.Id.doujiKeisuPicker);
                MaterialButton btnPriorityHiEn = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityHiEn);
                MaterialButton btnPriorityLowSonData = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityLowSonData);
                MaterialButton btnPriorityMiddle = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityMiddle);
                CheckBox cbxAllDel = overLaySetting.FindViewById<CheckBox>(Resource.Id.chkAllDel);
                NumberPicker nspLevel = overLaySetting.FindViewById<NumberPicker>(Resource.Id.threadNumPicker);
                NumberPicker nspParallel = overLaySetting.FindViewById<NumberPicker>(Resource.Id.numberPickerThreadMax);

                // Only the switch widgets are set here; DispStates is not written directly, so any
                // change to the flags depends on whatever reacts to the switches.
                blRed.Checked = true;
                blBlue.Checked = true;
                blGreen.Checked = true;
                blYellow.Checked = true;
                blViolet.Checked = true;
                blHeart.Checked = true;
                blCrystal.Checked = true;
                blOjama.Checked = true;
                blKata.Checked = true;
                // Each picker is set first and its string field is then read back from the picker,
                // so the field always matches what the picker holds. SettingSave persists those
                // string fields, not the pickers.
                npcMaxNazori.Value = 5;
                strMaxNazori = npcMaxNazori.Value.ToString();
                npcRensaColor.Value = 0;
                strRensaColor = npcRensaColor.Value.ToString();
                npcRensaKeisu.Value = 1;
                strRensaKeisu = npcRensaKeisu.Value.ToString();
                npcDoujiKeisu.Value = 1;
                strDoujiKeisu = npcDoujiKeisu.Value.ToString();
            }
            catch (Exception ex)
            {
                ToastAnywhere("設定のクリアに失敗しました。" + ex.Message);
            }
        }

        /// <summary>移動した位置の読み込み</summary>
        private void PositionLoad()
        {
            // Overlay positions always live in the "pref" file, whichever file the settings were
            // loaded from. The using block disposes the preferences wrapper even when the early
            // return below is taken.
            using (ISharedPreferences pref = ApplicationContext.GetSharedPreferences("pref", FileCreationMode.Private))
            {
                try
                {
                    //前回位置復元がfalseならスキップ
                    if (PreferenceManager.GetDefaultSharedPreferences(this).GetString(
                        Android.App.Application.Context.GetString(Resource.String.ResumeChkPreferenceKey), "false") == "false")
                    {
                        // Restoring is skipped unless the default preferences hold a value for the
                        // resume key other than "false". A missing key also counts as "false", so
                        // nothing is restored until the option has been saved.
                        return;
                    }

                    int intParamX, intParamY;

                    //前回設定位置復元
                    intParamX = pref.GetInt("paramMainX", 0);
                    // A stored 0 means "never saved", so a coordinate of exactly 0 is never
                    // restored and the layout's current value is kept.
                    if (intParamX != 0)
                    {
                        paramMain.X = intParamX;
                    }
                    intParamY = pref.GetInt("paramMainY", 0);
                    if (intParamY != 0)
                    {
                        paramMain.Y = intParamY;
                    }
                    intParamX = pref.GetInt("paramSettingX", 0);
                    if (intParamX != 0)
                    {
                        paramSetting.X = intParamX;
                    }
                    intParamY = pref.GetInt("paramSettingY", 0);
                    if (intParamY != 0)
                    {
                        paramSetting.Y = intParamY;
                    }
                    intParamX = pref.GetInt("paramScalingX", 0);
                    if (intParamX != 0)
                    {
                        // The X stored for the scaling slider only picks a screen side and is
                        // never applied as a coordinate. OverLayScaling_Touch saves either
                        // intHardwareWidth or 1. With a width of 1080, a stored 1080 exceeds 540
                        // and anchors the slider top-right, while a stored 1 is non-zero but at
                        // most 540 and anchors it top-left.
                        if (intParamX > intHardwareWidth / 2)
                        {
                            paramScaling.Gravity = GravityFlags.End | GravityFlags.Top;  // Gravityを右上に設定
                        }
                        else
                        {
                            paramScaling.Gravity = GravityFlags.Start| GravityFlags.Top;  // Gravityを左上に設定
                        }
                    }
                    intParamY = pref.GetInt("paramScalingY", 0);
                    if (intParamY != 0)
                    {
                        // Only the vertical position of the scaling slider is restored; its
                        // horizontal placement comes from the gravity chosen above.
                        paramScaling.Y = intParamY;
                    }
                    intParamX = pref.GetInt("paramPresetX", 0);
                    if (intParamX != 0)
                    {
                        paramPreset.X = intParamX;
                    }
                    intParamY = pref.GetInt("paramPresetY", 0);
                    if (intParamY != 0)
                    {
                        paramPreset.Y = intParamY;
                    }
                }
                catch (Exception e)
                {
                    ToastAnywhere("ぷよエリアの読み込みに失敗しました。" + e.Message);
                }
            }
        }

        /// <summary>移動した位置の保存</summary>
        /// <param name="strParamName"></param>
        /// <param name="intParamX"></param>
        /// <param name="intParamY"></param>
        private void PositionSave(string strParamName, int intParamX, int intParamY)
        {
            // The preferences object and editor are created outside the try block and released in
            // finally, so they are disposed even if Commit throws.
            ISharedPreferences pref = ApplicationContext.GetSharedPreferences("pref", FileCreationMode.Private);
            ISharedPreferencesEditor prefEditor = pref.Edit();
            try
            {
                // The position name picks the key prefix, and the X and Y keys must match those
                // read in PositionLoad. An unrecognised name writes nothing, but the empty edit is
                // still committed.
                switch (strParamName)
                {
                    case "paramMain":
                        prefEditor.PutInt("paramMainX", intParamX);
                        prefEditor.PutInt("paramMainY", intParamY);
                        break;
                    case "paramSetting":
                        prefEditor.PutInt("paramSettingX", intParamX);
                        prefEditor.PutInt("paramSettingY", intParamY);
                        break;
                    case "paramScaling":
                        prefEditor.PutInt("paramScalingX", intParamX);
                        prefEditor.PutInt("paramScalingY", intParamY);
                        break;
                    case "paramPreset":
                        prefEditor.PutInt("paramPresetX", intParamX);
                        prefEditor.PutInt("paramPresetY", intParamY);
                        break;
                }
                // Commit writes synchronously, so a position saved on finger-up is on disk before
                // the next touch is handled.
                prefEditor.Commit();
            }
            catch (Exception e)
            {
                ToastAnywhere("ぷよエリアの保存に失敗しました。" + e.Message);
            }
            finally
            {
                if (pref != null)
                    pref.Dispose();
                if (prefEditor != null)
                    prefEditor.Dispose();
            }
        }

        /// <summary>設定の読み込み</summary>
        /// <param name="strFileName"></param>
        private void SettingLoad(string strFileName)
        {
            // Loads a settings file into the settings controls and into the static analyser
            // parameters. An exception from any step aborts the rest of the load, so every value
            // after the failing line keeps its previous state.
            using (ISharedPreferences pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private))
            {
                try
                {
                    MaterialSwitch blRed = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi1);
                    MaterialSwitch blBlue = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi2);
                    MaterialSwitch blGreen = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi3);
                    MaterialSwitch blYellow = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi4);
                    MaterialSwitch blViolet = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi5);
                    MaterialSwitch blHeart = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi6);
                    MaterialSwitch blCrystal = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi7);
                    MaterialSwitch blOjama = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi8);
                    MaterialSwitch blKata = overLaySetting.FindViewById<MaterialSwitch>(Resource.Id.swi9);
                    NumberPicker nspPuyoShurui = overLaySetting.FindViewById<NumberPicker>(Resource.Id.PuyoPicker1);
                    NumberPicker npcMaxNazori = overLaySetting.FindViewById<NumberPicker>(Resource.Id.NazorikeshiNumPicker);
                    NumberPicker npcRensaColor = overLaySetting.FindViewById<NumberPicker>(Resource.Id.RensaColorPicker);
                    NumberPicker npcRensaKeisu = overLaySetting.FindViewById<NumberPicker>(Resource.Id.rensaKeisuPicker);
                    NumberPicker npcDoujiKeisu = overLaySetting.FindViewById<NumberPicker>(Resource.Id.doujiKeisuPicker);
                    MaterialButton btnPriorityHiEn = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityHiEn);
                    MaterialButton btnPriorityLowSonData = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityLowSonData);
                    MaterialButton btnPriorityMiddle = overLaySetting.FindViewById<MaterialButton>(Resource.Id.btnPriorityMiddle);
                    CheckBox cbxAllDel = overLaySetting.FindViewById<CheckBox>(Resource.Id.chkAllDel);
                    NumberPicker nspLevel = overLaySetting.FindViewById<NumberPicker>(Resource.Id.threadNumPicker);
                    NumberPicker nspParallel = overLaySetting.FindViewById<NumberPicker>(Resource.Id.numberPickerThreadMax);

                    // These keys, including the "sClystal" spelling, must match SettingSave
                    // exactly. Any switch with no stored value defaults to on.
                    blRed.Checked = pref.GetBoolean("sRed", true);
                    blBlue.Checked = pref.GetBoolean("sBlue", true);
                    blGreen.Checked = pref.GetBoolean("sGreen", true);
                    blYellow.Checked = pref.GetBoolean("sYellow", true);
                    blViolet.Checked = pref.GetBoolean("sViolet", true);
                    blHeart.Checked = pref.GetBoolean("sHeart", true);
                    blCrystal.Checked = pref.GetBoolean("sClystal", true);
                    blOjama.Checked = pref.GetBoolean("sOjama", true);
                    blKata.Checked = pref.GetBoolean("sKata", true);
                    // The piece type is stored as "number:label". A bare "1" is swapped for the
                    // first entry of the PuyoShuruis resource array before parsing, so it still
                    // gets a label.
                    strPuyoShurui = pref.GetString("spnPuyoShurui", "1:グミ");
                    if (strPuyoShurui == "1")
                    {
                        strPuyoShurui = this.Resources.GetStringArray(Resource.Array.PuyoShuruis)[0];
                    }
                    // Only the number before the colon is used, and the picker receives it minus
                    // one. A stored "3:label" therefore sets the picker to 2. A value with no
                    // leading integer makes int.Parse throw, and the remaining settings are not
                    // loaded.
                    int intWk = int.Parse(strPuyoShurui.Split(":")[0]);
                    nspPuyoShurui.Value = intWk - 1;
                    npcMaxNazori.Value = int.Parse(pref.GetString("npcMaxNazori", "5"));
                    strMaxNazori = npcMaxNazori.Value.ToString();
                    npcRensaColor.Value = int.Parse(pref.GetString("npcRensaColor", "0"));
                    strRensaColor = npcRensaColor.Value.ToString();
                    npcRensaKeisu.Value = int.Parse(pref.GetString("npcRensaKeisu", "1"));
                    strRensaKeisu = npcRensaKeisu.Value.ToString();
                    npcDoujiKeisu.Value = int.Parse(pref.GetString("npcDoujiKeisu", "1"));
                    strDoujiKeisu = npcDoujiKeisu.Value.ToString();
                    // The priority code selects one of three buttons: 0, 1 or 2. Any other stored
                    // value falls back to the first button, the same as 0.
                    intWk = pref.GetInt("intYusen", 0);
                    switch (intWk)
                    {
                        case 0:
                            btnPriorityHiEn.Checked = true;
                            break;
                        case 1:
                            btnPriorityLowSonData.Checked = true;
                            break;
                        case 2:
                            btnPriorityMiddle.Checked = true;
                            break;
                        default:
                            btnPriorityHiEn.Checked = true;
                            break;
                    }
                    cbxAllDel.Checked = pref.GetBoolean("blAllDel", true);
                    // The level is stored as a picker index, and the beam width is (index + 1) ×
                    // 500. The default index 2 gives 1500. SettingSave reverses this as BEAM_BAND
                    // / 500 − 1.
                    intWk = pref.GetInt("seekBarLevel", 2);
                    nspLevel.Value = intWk;
                    NazoriAnalyzeAI.BEAM_BAND = (intWk + 1) * 500;
                    intWk = pref.GetInt("spnParallel", 0);
                    // Values above 3 are capped at 3, but a negative value is not clamped here. A
                    // negative value reaches the picker unchanged and falls to the default thread
                    // count of 1 below.
                    if (intWk > 3) { intWk = 3; }
                    nspParallel.Value = intWk;
                    // The parallel index n maps to 2ⁿ threads: 0 → 1, 1 → 2, 2 → 4, 3 → 8.
                    // SettingSave inverts this mapping, so the two switches must stay in step.
                    switch (intWk)
                    {
                        case 0:
                            NazoriAnalyzeAI.THREAD_NUM = 1;
                            break;
                        case 1:
                            NazoriAnalyzeAI.THREAD_NUM = 2;
                            break;
                        case 2:
                            NazoriAnalyzeAI.THREAD_NUM = 4;
                            break;
                        case 3:
                            NazoriAnalyzeAI.THREAD_NUM = 8;
                            break;
                        default:
                            NazoriAnalyzeAI.THREAD_NUM = 1;
                            break;
                    }
                }
                catch (Exception e)
                {
                    ToastAnywhere("設定ファイルの読み込みに失敗しました。" + e.Message);
                }
            }
        }

        /// <summary>設定の保存</summary>
        /// <param name="strFileName"></param>
        private void SettingSave(string strFileName)
        {
            ISharedPreferences pref;
            ISharedPreferencesEditor prefEditor;

            // As in PositionSave, the preferences object and editor are released in finally
            // whether or not writing succeeds.
            pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private);
            prefEditor = pref.Edit();

            try
            {
                // DispStates indices 1 to 9 are written in the same order as the switches that
                // SettingLoad sets; index 0 is not saved. These flags, not the switch widgets, are
                // the source of the saved values.
                prefEditor.PutBoolean("sRed", DispStates[1]);
                prefEditor.PutBoolean("sBlue", DispStates[2]);
                prefEditor.PutBoolean("sGreen", DispStates[3]);
                prefEditor.PutBoolean("sYellow", DispStates[4]);
                prefEditor.PutBoolean("sViolet", DispStates[5]);
                prefEditor.PutBoolean("sHeart", DispStates[6]);
                prefEditor.PutBoolean("sClystal", DispStates[7]);
                prefEditor.PutBoolean("sOjama", DispStates[8]);
                prefEditor.PutBoolean("sKata", DispStates[9]);
                prefEditor.PutString("spnPuyoShurui", strPuyoShurui);
                prefEditor.PutString("npcMaxNazori", strMaxNazori);
                prefEditor.PutString("npcRensaColor", strRensaColor);
                prefEditor.PutString("npcRensaKeisu", strRensaKeisu);
                prefEditor.PutString("npcDoujiKeisu", strDoujiKeisu);
                prefEditor.PutInt("intYusen", intYusen);
                prefEditor.PutBoolean("blAllDel", blAllDel);
                // Inverts SettingLoad's formula. With BEAM_BAND 1500 this stores 2; a width that
                // is not a multiple of 500 is truncated by integer division.
                prefEditor.PutInt("seekBarLevel", NazoriAnalyzeAI.BEAM_BAND / 500 - 1);
                // Maps the thread count back to the picker index read by SettingLoad. Any count
                // other than 1, 2, 4 or 8 is stored as index 0, which reloads as one thread.
                switch (NazoriAnalyzeAI.THREAD_NUM)
                {
                    case 1:
                        prefEditor.PutInt("spnParallel", 0);
                        break;
                    case 2:
                        prefEditor.PutInt("spnParallel", 1);
                        break;
                    case 4:
                        prefEditor.PutInt("spnParallel", 2);
                        break;
                    case 8:
                        prefEditor.PutInt("spnParallel", 3);
                        break;
                    default:
                        prefEditor.PutInt("spnParallel", 0);
                        break;
                }
                // The preset also carries the board area, average colour and status bar height. It
                // does not carry the trace-number area, so AreaLoad on a preset file recomputes
                // that area from the board area.
                prefEditor.PutInt("PuyoAreaTop", ResultView.rctPuyoArea.Top);
                prefEditor.PutInt("PuyoAreaLeft", ResultView.rctPuyoArea.Left);
                prefEditor.PutInt("PuyoAreaRight", ResultView.rctPuyoArea.Right);
                prefEditor.PutInt("PuyoAreaBottom", ResultView.rctPuyoArea.Bottom);
                prefEditor.PutInt("AverageColor", intAverageColor);
                prefEditor.PutInt("StatusBarHeight", intStatusBarHeight);
                prefEditor.Commit();                

                ToastAnywhere("設定を保存しました。");
            }
            catch (System.Exception e)
            {
                ToastAnywhere("設定ファイルの書き込みに失敗しました。" + e.Message);
            }
            finally
            {
                if (pref != null)
                    pref.Dispose();

                if (prefEditor != null)
                    prefEditor.Dispose();
            }
        }

        /// <summary>ぷよエリアの読込</summary>
        /// <param name="strFileName"></param>
        private void AreaLoad(string strFileName)
        {
            // Restores the board area and trace-number area from the named file, then rebuilds the
            // piece sample points from the board area. The board area must be assigned first,
            // because every later step derives from it.
            using (ISharedPreferences pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private))
            {
                try
                {
                    // With no stored area, the default is a full-width strip at the bottom of the
                    // screen whose height is 49/64 of the width. On a 1080×2400 screen, 1080 × 49
                    // / 64 = 826 by integer division, giving a top of 2400 − 826 = 1574.
                    ResultView.rctPuyoArea = new Rect(
                        pref.GetInt("PuyoAreaLeft", 0), 
                        pref.GetInt("PuyoAreaTop", intHardwareHeight - intHardwareWidth * 49 / 64), 
                        pref.GetInt("PuyoAreaRight", intHardwareWidth), 
                        pref.GetInt("PuyoAreaBottom", intHardwareHeight));
                    // The computed trace-number area is copied into a new Rect and is used only as
                    // the default for each missing key. This covers files such as presets written
                    // by SettingSave, which do not store this area.
                    Rect piRect = new Rect(ImageAnalyze.NazorikeshiNumAreaDetermination(ResultView.rctPuyoArea));
                    ResultView.rctNazorikesiArea = new Rect(
                        pref.GetInt("TraceNumAreaLeft", piRect.Left),
                        pref.GetInt("TraceNumAreaTop", piRect.Top),
                        pref.GetInt("TraceNumAreaRight", piRect.Right),
                        pref.GetInt("TraceNumAreaBottom", piRect.Bottom));
                    // The next-piece and board sample points are derived from the area just loaded
                    // rather than stored, so they always follow the saved board area.
                    ResultView.NextPuyoPoints = PuyoInfo.NextPuyoPosiDetermination(ResultView.rctPuyoArea);
                    ResultView.PuyoPoints = PuyoInfo.PuyoPosiDetermination(ResultView.rctPuyoArea);
                    // The stored status bar height is not read back here; only the average colour
                    // is restored. It defaults to 0 when missing.
                    intAverageColor = pref.GetInt("AverageColor", 0);
                }
                catch (Exception e)
                {
                    ToastAnywhere("ぷよエリアの読み込みに失敗しました。" + e.Message);
                }
            }
        }

        /// <summary>ぷよエリアの保存</summary>
        /// <param name="strFileName"></param>
        private void AreaSave(string strFileName)
        {
            ISharedPreferences pref;
            ISharedPreferencesEditor prefEditor;

            // The preferences object and editor are disposed in finally, even if a write fails.
            pref = ApplicationContext.GetSharedPreferences(strFileName, FileCreationMode.Private);
            prefEditor = pref.Edit();

            try
            {
                // Writes both rectangles under the same keys that AreaLoad reads, plus the average
                // colour and status bar height. No analyser settings are written here.
                prefEditor.PutInt("PuyoAreaTop", ResultView.rctPuyoArea.Top);
                prefEditor.PutInt("PuyoAreaLeft", ResultView.rctPuyoArea.Left);
                prefEditor.PutInt("PuyoAreaRight", ResultView.rctPuyoArea.Right);
                prefEditor.PutInt("PuyoAreaBottom", ResultView.rctPuyoArea.Bottom);
                prefEditor.PutInt("TraceNumAreaTop", ResultView.rctNazorikesiArea.Top);
                prefEditor.PutInt("TraceNumAreaLeft", ResultView.rctNazorikesiArea.Left);
                prefEditor.PutInt("TraceNumAreaRight", ResultView.rctNazorikesiArea.Right);
                prefEditor.PutInt("TraceNumAreaBottom", ResultView.rctNazorikesiArea.Bottom);
                prefEditor.PutInt("AverageColor", intAverageColor);
                prefEditor.PutInt("StatusBarHeight", intStatusBarHeight);
                prefEditor.Commit();

                // The message points the user to the preset save for the analyser settings,
                // because this method stores only area data.
                ToastAnywhere("ぷよエリアを保存しました。設定値の保存は【読込】から【プリセット保存】を利用してください。");
            }
            catch (System.Exception e)
            {
                ToastAnywhere("ぷよエリアの保存に失敗しました。" + e.Message);
            }
            finally
            {
                if (pref != null)
                    pref.Dispose();

                if (prefEditor != null)
                    prefEditor.Dispose();
            }
        }

        //コマンド画面のタッチによる移動
        private void OverLayView_Touch(object sender, View.TouchEventArgs e)
        {
            // The command overlay and the settings overlay move together by the same delta, so the
            // settings panel stays aligned with the buttons while dragging.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down: //押したとき
                    // A non-transparent background is shown while the finger is down, to mark the
                    // overlay as being dragged.
                    overLayView.SetBackgroundColor(Color.DimGray); // DimGrayは透過しない
                    break;
                case MotionEventActions.Move: //動かしてるとき
                    // The delta is measured from the raw screen position of the previous event.
                    // Pressing at RawX 300 and moving to 320 adds 20 to both X values. The raw
                    // coordinates matter because the view itself moves under the finger.
                    int dx = (int)e.Event.RawX - _ox;
                    int dy = (int)e.Event.RawY - _oy;
                    paramMain.X += dx;
                    paramMain.Y += dy;
                    paramSetting.X += dx;
                    paramSetting.Y += dy;
                    // Both windows are updated on every move so neither lags behind the other.
                    windowManager.UpdateViewLayout(overLayView, paramMain);
                    windowManager.UpdateViewLayout(overLaySetting, paramSetting);
                    break;
                case MotionEventActions.Up: //離したとき
                    overLayView.SetBackgroundColor(Color.Transparent);
                    // Positions are persisted only when the finger lifts, not on each move, so a
                    // drag costs two commits.
                    PositionSave("paramMain", paramMain.X, paramMain.Y);
                    PositionSave("paramSetting", paramSetting.X, paramSetting.Y);
                    break;
            }
            // The previous point is recorded after every action, including Down. The first Move is
            // therefore measured from the press point, not from a stale value.
            _ox = (int)e.Event.RawX;
            _oy = (int)e.Event.RawY;
        }

        //ドット倍率スライダーのタッチによる移動
        private void OverLayScaling_Touch(object sender, View.TouchEventArgs e)
        {
            // The scaling slider moves freely up and down but only snaps between the left and
            // right edges. Horizontal motion is compared with the press point rather than with the
            // previous event.
            switch (e.Event.Action)
            {
                case MotionEventActions.Down: //押したとき
                    overLayScaling.SetBackgroundColor(Color.DimGray); // DimGrayは透過しない
                    // The press X is kept separately from _oy, which tracks the previous event, so
                    // the horizontal test measures the whole drag.
                    downX = (int)e.Event.RawX;
                    break;
                case MotionEventActions.Move: //動かしてるとき
                    // 移動量がintHardwareWidth / 4を超えたらGravityを変更
                    if ((int)e.Event.RawX - downX > intHardwareWidth / 4)
                    {
                        paramScaling.Gravity = GravityFlags.End | GravityFlags.Top;  // Gravityを右上に設定
                    }
                    else if ((int)e.Event.RawX - downX < -1 * intHardwareWidth / 4)
                    {
                        paramScaling.Gravity = GravityFlags.Start | GravityFlags.Top;  // Gravityを左上に設定
                    }

                    // 上下位置の更新処理は従来通り
                    int dy = (int)e.Event.RawY - _oy;
                    paramScaling.Y += dy;
                    windowManager.UpdateViewLayout(overLayScaling, paramScaling);
                    break;
                case MotionEventActions.Up: //離したとき
                    overLayScaling.SetBackgroundColor(Color.Transparent);
                    // The side is saved as a sentinel X, because PositionLoad only compares it
                    // with half the width. The full width means right. 1 means left, and 0 is
                    // avoided because 0 reads back as "never saved".
                    if (paramScaling.Gravity != (GravityFlags.Start | GravityFlags.Top))
                    {
                        PositionSave("paramScaling", intHardwareWidth, paramScaling.Y);
                    }
                    else
                    {
                        PositionSave("paramScaling", 1, paramScaling.Y);
                    }
                    break;
            }
            _oy = (int)e.Event.RawY;
        }

        /// <summary>自動解析のクリック</summary>
        private void LayerService_Click_Auto(object sender, EventArgs e)
        {
            // A non-null timer means automatic analysis is already running, so the same button
            // stops it instead of starting a second one.
            if (timer != null)
            {
                TimerAnalyzeStop();
                return;
            }
            // A plain click starts timed analysis with mode 1, and a long click uses mode 2.
            TimerAnalyze(1);
        }

        /// <summary>自動解析のロングクリック</summary>
        private void LayerService_LongClick_Auto(object sender, EventArgs e)
        {
            if (timer != null)
            {
                TimerAnalyzeStop();
                return;
            }
            TimerAnalyze(2);
        }

        /// <summary>解析開始のクリック</summary>
        private async void LayerService_Click_Start(object sender, EventArgs e)
        {
            // The first five display flags are copied before any retries, so the finally block can
            // undo the widening that a "no pattern" result triggers below.
            bool blRed = DispStates[1];
            bool blBlue = DispStates[2];
            bool blGreen = DispStates[3];
            bool blYellow = DispStates[4];
            bool blViolet = DispStates[5];
            try
            {
                int intError;
                int intCnt = 0;
                // Runs the analysis until it succeeds or a stop rule fires. It makes at most four
                // attempts, with intCnt at 0, 1, 2 and 3; once intCnt exceeds 2, the last error is
                // reported and the loop ends.
                while (true)
                {
                    ClearDisplay();
                    if (intCnt == 0)
                        ToastAnywhereShort("解析中です…");
                    else
                        ToastAnywhereShort("再解析中です(" + intCnt + "回目)…");

                    // AnalyzeStart runs on a pool thread through Task.Run, and its integer return
                    // code drives every branch below.
                    intError = await Task.Run(() => AnalyzeStart(1));

                    if (intError == 0)
                    {
                        // On success, an accessibility event is sent, and no retry follows.
                        SendMyAccessibilityEvent();
                        break;
                    }
                    else if (intError == ERR_BAD_ANALYZE)
                    {
                        // Code 4 ends the loop only if the first five flags were already all on.
                        // Otherwise, all five are switched on and the next attempt searches every
                        // colour.
                        if (DispStates[1] && DispStates[2] && DispStates[3] && DispStates[4] && DispStates[5])
                        {
                            ToastAnywhere("ぷよが消えるパターンが見つかりませんでした。");
                            break;
                        }
                        else
                        {
                            DispStates[1] = true;
                            DispStates[2] = true;
                            DispStates[3] = true;
                            DispStates[4] = true;
                            DispStates[5] = true;
                        }
                    }
                    else if(intError == ERR_NOT_SAVE)
                    {
                        // Codes 2, 5 and 99 stop at once with no retry. Code 99 shows no message.
                        ToastAnywhere("「設定」ボタンから保存を行ってください。");
                        break;
                    }
                    else if (intError == ERR_BAD_AREA)
                    {
                        ToastAnywhere("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。");
                        break;
                    }
                    else if(intError == ERR)
                    {
                        break;
                    }

                    // Any other code, and code 4 after widening, falls through to the retry limit.
                    // After the fourth attempt, the matching message is shown for codes 1, 3 and
                    // 4, and a generic one for any other code.
                    if (intCnt > 2)
                    {
                        switch (intError)
                        {
                            case ERR_GET_SCREEN_SHOT:
                                ToastAnywhere("スクリーンショットが取得できませんでした。");
                                break;
                            case ERR_NOT_RESULT:
                                ToastAnywhere("解析結果が得られませんでした。画面の状態を確認して再度解析してください。");
                                break;
                            case ERR_BAD_ANALYZE:
                                ToastAnywhere("ぷよが消えるパターンが見つかりませんでした。");
                                break;
                            default:
                                ToastAnywhere("予期せぬエラーが発生しました。");
                                break;
                        }
                        break;
                    }
                    intCnt++;
                    // A half-second pause separates attempts before the next capture and analysis.
                    await Task.Delay(500);
                }
            }
            catch (Exception ex)
            {
                ToastAnywhere("解析開始に失敗しました。" + ex.Message);
            }
            finally
            {
                // Restoring in finally means the temporary widening never survives the click, even
                // when the loop exits through an exception.
                DispStates[1] = blRed;
                DispStates[2] = blBlue;
                DispStates[3] = blGreen;
                DispStates[4] = blYellow;
                DispStates[5] = blViolet;
            }
        }

        /// <summary>解析開始のロングクリック</summary>
        private async void LayerService_LongClick(object sender, View.LongClickEventArgs e)
        {
            // Same retry loop as the plain click, but with analysis mode 2; the two handlers must
            // be changed together.
            bool blRed = DispStates[1];
            bool blBlue = DispStates[2];
            bool blGreen = DispStates[3];
            bool blYellow = DispStates[4];
            bool blViolet = DispStates[5];
            try
            {
                int intError;
                int intCnt = 0;
                while (true)
                {
                    ClearDisplay();
                    if (intCnt == 0)
                        ToastAnywhereShort("解析中です…");
                    else
                        ToastAnywhereShort("再解析中です(" + intCnt + "回目)…");

                    // Mode 2 is the only difference from the plain-click analysis call.
                    intError = await Task.Run(() => AnalyzeStart(2));

                    if (intError == 0)
                    {
                        SendMyAccessibilityEvent();
                        break;
                    }
                    else if (intError == ERR_BAD_ANALYZE)
                    {
                        // As in the plain click, code 4 either ends the search or widens the first
                        // five flags for one more try, and the saved flags are put back in
                        // finally.
                        if (DispStates[1] && DispStates[2] && DispStates[3] && DispStates[4] && DispStates[5])
                        {
                            ToastAnywhere("ぷよが消えるパターンが見つかりませんでした。");
                            break;
                        }
                        else
                        {
                            DispStates[1] = true;
                            DispStates[2] = true;
                            DispStates[3] = true;
                            DispStates[4] = true;
                            DispStates[5] = true;
                        }
                    }
                    else if(intError == ERR_NOT_SAVE)
                    {
                        ToastAnywhere("「設定」ボタンから保存を行ってください。");
                        break;
                    }
                    else if (intError == ERR_BAD_AREA)
                    {
                        ToastAnywhere("ぷよエリアが正しく取得できませんでした。\n正しい場所で保存しているか確認してください。");
                        break;
                    }
                    else if (intError == ERR)
                    {
                        break;
                    }

                    // Allows four attempts in total, the same limit as the plain click.
                    if (intCnt > 2)
                    {
                        switch (intError)
                        {
                            case ERR_GET_SCREEN_SHOT:
                                ToastAnywhere("スクリーンショットが取得できませんでした。");
                                break;
                            case ERR_NOT_RESULT:
                                ToastAnywhere("解析結果が得られませんでした。画面の状態を確認して再度解析してください。");
                                break;
                            case ERR_BAD_ANALYZE:
                                ToastAnywhere("ぷよが消えるパターンが見つかりませんでした。");
                                break;
                            default:
                                ToastAnywhere("予期せぬエラーが発生しました。");
                                break;
                        }
                        break;
                    }
                    intCnt++;
                    await Task.Delay(500);
                }
            }
            catch (Exception ex)
            {
                ToastAnywhere("解析開始（長押し）に失敗しました。" + ex.Message);
            }
            finally
            {
                DispStates[1] = blRed;
                DispStates[2] = blBlue;
                DispStates[3] = blGreen;
                DispStates[4] = blYellow;
                DispStates[5] = blViolet;
            }
        }

        /// <summary>停止ボタンのクリック</summary>
        private void LayerService_Click_Stop(object sender, System.EventArgs e)
        {
            // The intent is created before the try block, so finally can dispose it whether or not
            // starting the activity succeeds.
            Intent intent = new Intent(this, typeof(MainActivity));
            try
            {
                // Clears the drawn result, stops this service and the screen capture, and then
                // brings the main activity back.
                resultView.ClearResult();
                StopSelf();
                StopScreenCapture();
                // NewTask is needed because the activity is started from a service context, not
                // from another activity.
                intent.AddFlags(ActivityFlags.NewTask);
                this.StartActivity(intent);
            }
            catch (Exception ex)
            {
                ToastAnywhere("停止に失敗しました。" + ex.Message);
            }
            finally
            {
                if(intent != null)
                    intent.Dispose();
            }
        }

        /// <summary>クリアボタンのクリック</summary>
        private void LayerService_Click_Clear(object sender, System.EventArgs e)
        {
            try
            {
                // Fresh arrays are assigned for the 48 board flags and colours and the 8
                // next-piece colours. Nothing is cleared in place, so any reference to the old
                // arrays keeps its old contents.
                ResultView.NotDelPuyoPoints = new bool[PuyoInfo.PUYO_XY] { false, false, false, false, false, false, false, false, false, false, false, false,
                    false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false,
                    false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false};
                ResultView.DelPuyoPoints = new bool[PuyoInfo.PUYO_XY] { false, false, false, false, false, false, false, false, false, false, false, false,
                    false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false,
                    false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false};
                ResultView.ChangePuyoColors = new int[PuyoInfo.PUYO_XY];
                ResultView.ChangeNextPuyoColors = new int[PuyoInfo.PUYO_X];
                resultView.ClearResult();
                // The timing counters and previous colour snapshots are reset so the next analysis
                // does not compare against a board from before the clear.
                intTiming = 0;
                intBeforeTiming = 0;
                BeforePuyoColors = null;
                BeforeNextPuyoColors = null;
                MyAccessibilityService.blAction = false;
            }
            catch (Exception ex)
            {
                ToastAnywhere("クリアに失敗しました。" + ex.Message);
            }
        }

        /// <summary>表示モードの長押し</summary>
        private void LayerService_LongClick_ViewMode(object sender, View.LongClickEventArgs e)
        {
            try
            {
                Button btnStart = overLayView.FindViewById<Button>(Resource.Id.btnStart);
                Button btnAuto = overLayView.FindViewById<Button>(Resource.Id.btnAuto);
                Button btnClear = overLayView.FindViewById<Button>(Resource.Id.btnClear);
                // The Start button's visibility decides the direction, and all three buttons are
                // toggled together. Gone removes them from the layout rather than only hiding
                // them.
                if (btnStart.Visibility == ViewStates.Gone)
                {
                    btnStart.Visibility = ViewStates.Visible;
                    btnAuto.Visibility = ViewStates.Visible;
                    btnClear.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Hiding the buttons also hides the settings panel. Showing them again does
                    // not reopen the panel.
                    overLaySetting.FindViewById<LinearLayout>(Resource.Id.lnrSetting).Visibility = ViewStates.Invisible;
                    btnStart.Visibility = ViewStates.Gone;
                    btnAuto.Visibility = ViewStates.Gone;
                    btnClear.Visibility = ViewStates.Gone;
                }
                // Re-applying the main layout params makes the window lay out again after its
                // children were shown or removed.
                windowManager.UpdateViewLayout(overLayView, paramMain);
            }
            catch (Exception ex)
            {
                ToastAnywhere("表示モード変更処理に失敗しました。" + ex.Message);
            }
        }

        /// <summary>読込ボタンのクリック</summary>
        private async void LayerService_Click_Save(object sender, System.EventArgs e)
        {
            try
            {
                ClearDisplay();
                ToastAnywhereShort("解析中です…");
                // Mode 3 analysis runs first, and the area is saved to "pref" only when it returns
                // 0. A failed read never overwrites the stored area.
                int intError = await Task.Run(() => AnalyzeStart(3));
                if (intError != 0)
                {
                    // Code 5 gets a specific message about the board area, and every other
                    // non-zero code gets the generic one.
                    if (intError == ERR_BAD_AREA)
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
            catch (Exception ex)
            {
                ToastAnywhere("設定の保存に失敗しました。" + ex.Message);
            }
        }

        /// <summary>ﾏﾆｭｱﾙ保存のクリック</summary>
        private void LayerService_Click_ManualSave(object sender, System.EventArgs e)
        {
            try
            {
                //認識ゆるゆる対応
                ClearDisplay();
                
                // The board frame's visibility decides which way manual adjustment is toggled. The
                // manual-save panel, the board frame and the trace-number frame are shown or
                // hidden together.
                if (overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility == ViewStates.Invisible)
                {
                    
                    //表示時は設定たたむ
                    overLaySetting.FindViewById<LinearLayout>(Resource.Id.lnrSetting).Visibility = ViewStates.Invisible;
                    //ﾏﾆｭｱﾙ保存画面表示
                    overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Visible;
                    // Both frames become visible so the user can adjust them by touch, and the
                    // settings panel is collapsed first so it does not cover them.
                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Visible;
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Visible;
                    ToastAnywhere("タッチして調整します。");
                }
                else
                {
                    //ﾏﾆｭｱﾙ保存画面非表示
                    overLayManualSave.FindViewById(Resource.Id.overLayManualSaveLayout).Visibility = ViewStates.Invisible;

                    // Leaving adjustment hides the panel and both frames, but the settings panel is
                    // not reopened.
                    overLayPuyoArea.FindViewById(Resource.Id.framePuyoArea).Visibility = ViewStates.Invisible;
                    overLayTraceNumArea.FindViewById(Resource.Id.frameTraceNumArea).Visibility = ViewStates.Invisible;
                }
                // Only the board-area window gets its layout params re-applied after the toggle.
                windowManager.UpdateViewLayout(overLayPuyoArea, paramPuyoArea);
            }
            catch (Exception ex)
            {
                ToastAnywhere("ﾏﾆｭｱﾙ保存できませんでした。" + ex.Message);
            }
        }
    }
}
