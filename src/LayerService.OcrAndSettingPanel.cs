/*
 * Reads a number from a fixed screen rectangle by trying Tesseract (English, then Japanese) and
 * then ML Kit recognisers until one yields text that parses as an integer, and stores it in
 * ResultView.AutoNazorikesi. GetPuyoColor takes fresh screenshots and uses CheckPuyoColors and
 * CheckNextPuyoColors to confirm that the 48 board cells and 8 next cells read the same each time,
 * treating a code above 100 as that code minus 100. ParamaterUpdate locates the board rectangle
 * and the number rectangle derived from it, and rejects a board that is too small or has a
 * negative edge. The OCR and colour checks read those rectangles and point arrays from ResultView.
 * SetupSettingDisplay wires the settings overlay's switches, pickers and buttons to fields and
 * statics that the analysis reads later.
 */
using static Android.Provider.Settings;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Text.Japanese;
using static Xamarin.Google.MLKit.Vision.Text.Japanese.JapaneseTextRecognizerOptions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware.Display;
using Android.Media;
using Android.Media.Projection;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Preference;
using PuyottoAnalyzer;
using System;
using System.Runtime;
using System.Threading.Tasks;
using Android.Gms.Tasks;

namespace PuyottoAnlyzer
{
    public partial class LayerService : Android.App.Service, View.IOnTouchListener
    {
        #region[文字認識外部API]
        /// <summary>
        /// The result goes only into the static ResultView.AutoNazorikesi, where 0 means nothing
        /// was read or auto reading is off; the toast text treats that as falling back to the
        /// setting value. intMode only decides whether the debug crop is saved. bitmap is the full
        /// screenshot, and every recogniser is aimed at ResultView.rctNazorikesiArea within it.
        /// </summary>
        private void GetNazorikeshiOCR(int intMode, Bitmap bitmap)
        {
            InputImage image;

            // Auto reading runs only when it is enabled and chance mode is off; otherwise the else
            // at the end forces the count to 0 without any OCR.
            if (ResultView.blNazorikesiAuto && PuyoInfo.blChanceMode == false)
            {
                // Only the top and bottom edges are checked: an area with Top 0 counts as not
                // found and takes the toast branch below.
                if (ResultView.rctNazorikesiArea.Top > 0 && ResultView.rctNazorikesiArea.Bottom > 0)
                {
                    //端末に保存された学習データファイルのパスを指定
                    string dataPath = FilesDir + "/tesseract/";
                    // Both engines are created on the first call that gets this far and are cached
                    // in fields, so the trained data under FilesDir/tesseract/ is loaded once and
                    // later calls reuse the same instances.
                    if (mTessBaseAPI == null)
                    {
                        mTessBaseAPI = new Com.Googlecode.Tesseract.Android.TessBaseAPI();
                        // This engine is initialised with the eng data; the second engine below
                        // uses jpn from the same folder.
                        mTessBaseAPI.Init(dataPath, "eng");
                    }
                    if (mTessBaseAPIJpn == null)
                    {
                        mTessBaseAPIJpn = new Com.Googlecode.Tesseract.Android.TessBaseAPI();
                        mTessBaseAPIJpn.Init(dataPath, "jpn");
                    }

                    // Monocrome receives the area and the method name. The result is later cropped
                    // and rectangled with the same screenshot-space area, so WorkBitmap keeps the
                    // screenshot's coordinates.
                    Bitmap WorkBitmap = ImageAnalyze.Monocrome(bitmap, ResultView.rctNazorikesiArea, m_strNazoriNinshikiMethod);
                    Bitmap NazoProcessForDebugBitmap;
                    // For pattern5, the image that ML Kit and the debug save see is cut from the
                    // raw screenshot rather than from the monochrome one.
                    if (m_strNazoriNinshikiMethod == "pattern5")
                    {
                        NazoProcessForDebugBitmap = ImageAnalyze.CropImage(bitmap, ResultView.rctNazorikesiArea);
                    }
                    else
                    {
                        NazoProcessForDebugBitmap = ImageAnalyze.CropImage(WorkBitmap, ResultView.rctNazorikesiArea);
                    }

                    // Debug crops are written only in modes 3 and 4, and only when the setting
                    // string is exactly "true".
                    if (intMode == 3 || intMode == 4)
                    {
                        if (m_strScreenShotSave == "true")
                        {
                            //画像を保存用：デバッグ
                            SaveToFile(NazoProcessForDebugBitmap);
                        }

                    }

                    // SetRectangle must follow SetImage, because it restricts recognition to the
                    // area of the image just set; reading UTF8Text runs the recognition.
                    mTessBaseAPI.SetImage(WorkBitmap);
                    mTessBaseAPI.SetRectangle(ResultView.rctNazorikesiArea);
                    string strOcrRet = mTessBaseAPI.UTF8Text;
                    // int.TryParse accepts surrounding whitespace such as a trailing newline, but
                    // any other character makes it fail and sets AutoNazorikesi to 0.
                    if (int.TryParse(strOcrRet, out ResultView.AutoNazorikesi) == false)
                    {
                        // Second attempt on the same monochrome image with the Japanese-trained
                        // engine, reached only when the English text is not a plain integer.
                        mTessBaseAPIJpn.SetImage(WorkBitmap);
                        mTessBaseAPIJpn.SetRectangle(ResultView.rctNazorikesiArea);
                        strOcrRet = mTessBaseAPIJpn.UTF8Text;
                        if (int.TryParse(strOcrRet, out ResultView.AutoNazorikesi) == false)
                        {
                            // Third stage: ML Kit's Japanese recogniser runs on the crop chosen
                            // above, with rotation 0.
                            image = InputImage.FromBitmap(NazoProcessForDebugBitmap, 0);
                            var recognizer = Xamarin.Google.MLKit.Vision.Text.TextRecognition.GetClient(new JapaneseTextRecognizerOptions.Builder().Build());
                            Android.Gms.Tasks.Task task = recognizer.Process(image);

                            // 非同期コールバック内でTask<>.resultを取得し、その値を呼び出し元へ返却
                            var tcs = new TaskCompletionSource<string>();

                            // tcs is handed to OnSuccessListener. Wait then blocks this thread
                            // until tcs.Task completes, and Result supplies the recognised string,
                            // so the caller sees this method as synchronous.
                            var onSuccessListener = new OnSuccessListener(tcs);
                            task.AddOnSuccessListener(onSuccessListener);
                            var t = tcs.Task;
                            t.Wait();
                            strOcrRet = t.Result;

                            // An empty Japanese result outside pattern5 retries the Latin
                            // recogniser on a crop of the raw screenshot. In every other case,
                            // including a non-empty Japanese result, Latin runs on the monochrome
                            // crop. Either way strOcrRet is replaced by the Latin text before the
                            // final parse.
                            if (strOcrRet == "" && m_strNazoriNinshikiMethod != "pattern5")
                            {
                                NazoProcessForDebugBitmap = ImageAnalyze.CropImage(bitmap, ResultView.rctNazorikesiArea);
                                image = InputImage.FromBitmap(NazoProcessForDebugBitmap, 0);
                                // DefaultOptions selects ML Kit's Latin-script recogniser in place
                                // of the Japanese one used above.
                                recognizer = Xamarin.Google.MLKit.Vision.Text.TextRecognition.GetClient(Xamarin.Google.MLKit.Vision.Text.Latin.TextRecognizerOptions.DefaultOptions);
                                task = recognizer.Process(image);

                                // 非同期コールバック内でTask<>.resultを取得し、その値を呼び出し元へ返却
                                tcs = new TaskCompletionSource<string>();
                                onSuccessListener = new OnSuccessListener(tcs);
                                task.AddOnSuccessListener(onSuccessListener);
                                t = tcs.Task;
                                t.Wait();
                                strOcrRet = t.Result;
                            }
                            else
                            {
                                NazoProcessForDebugBitmap = ImageAnalyze.CropImage(WorkBitmap, ResultView.rctNazorikesiArea);
                                image = InputImage.FromBitmap(NazoProcessForDebugBitmap, 0);
                                recognizer = Xamarin.Google.MLKit.Vision.Text.TextRecognition.GetClient(Xamarin.Google.MLKit.Vision.Text.Latin.TextRecognizerOptions.DefaultOptions);
                                task = recognizer.Process(image);

                                // 非同期コールバック内でTask<>.resultを取得し、その値を呼び出し元へ返却
                                tcs = new TaskCompletionSource<string>();
                                onSuccessListener = new OnSuccessListener(tcs);
                                task.AddOnSuccessListener(onSuccessListener);
                                t = tcs.Task;
                                t.Wait();
                                strOcrRet = t.Result;
                            }

                            //本当に読めなかった場合は自動のまま手動に回す
                            if (int.TryParse(strOcrRet, out ResultView.AutoNazorikesi) == false && ResultView.AutoNazorikesi == 0)
                            {
                                if (PuyoInfo.blChanceMode)
                                {
                                    ResultView.AutoNazorikesi = 0;
                                }
                                else
                                {
                                    // The toast is suppressed while blTimerAnalyzeNow is set, so
                                    // timer-driven analysis keeps 0 without telling the user.
                                    if (!blTimerAnalyzeNow)
                                    {
                                        ToastAnywhereShort("なぞり消し数を自動認識できませんでした。設定値を使います");
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {

                    // An area without a positive top and bottom never reaches the recognisers; the
                    // same toast rule applies and the count becomes 0.
                    if (!blTimerAnalyzeNow)
                    {
                        ToastAnywhereShort("なぞり消し数を自動認識できませんでした。設定値を使います");
                    }
                    ResultView.AutoNazorikesi = 0;
                }
            }
            else
            {
                ResultView.AutoNazorikesi = 0;
            }


            // Values above 20 keep only their last two digits and are then divided by 10 with
            // integer division. For example, 135 becomes "35", then 35, then 3, and 25 becomes 2.
            // The manual picker in the settings also stops at 20.
            if (ResultView.AutoNazorikesi > 20)    //ちょっと無理やりだけど
            {
                string AutoNazorikesiStr = ResultView.AutoNazorikesi.ToString();
                ResultView.AutoNazorikesi = int.Parse(AutoNazorikesiStr.Substring(AutoNazorikesiStr.Length - 2));
                ResultView.AutoNazorikesi /= 10;
            }

        }

        //ぷよ配置が()ページ分変化するまで取得を繰り返す
        private bool GetPuyoColor(Bitmap bitmap, int CheckCount)
        {
            // Reads board and next colours from the given screenshot into resultView, then takes
            // CheckCount further screenshots and compares each with that first reading, not with
            // the previous one. It returns false on the first mismatch and true once all readings
            // match. With CheckCount 0, no extra screenshot is taken and it returns true.
            bool blGetPuyoCorrect = true;
            // The last argument is false for this reference reading and true for the check
            // readings below, so the two kinds of reading differ in that flag.
            resultView.PuyoColors = mPuyoInfo.PuyoColorDetermination(bitmap, ResultView.PuyoPoints, false);
            resultView.NextPuyoColors = mPuyoInfo.NextPuyoColorDetermination(bitmap, ResultView.NextPuyoPoints, false);

            for (int i = 0; i < CheckCount; i++)
            {
                // The bitmap parameter is overwritten here, so the reference reading above must be
                // taken before the loop starts.
                bitmap = GetScreenshot();
                if (bitmap == null)
                {
                    // A failed screenshot ends the checking early with true, so the colours
                    // already stored in resultView are used as if they were stable.
                    ToastAnywhere("チェック用のスクリーンショットに失敗しましたが解析を続行します。");
                    return true;
                }
                //ぷよの場所を取得
                int[] AfterPuyoColors = mPuyoInfo.PuyoColorDetermination(bitmap, ResultView.PuyoPoints, true);
                int[] AfterNextPuyoColors = mPuyoInfo.NextPuyoColorDetermination(bitmap, ResultView.NextPuyoPoints, true);

                // CheckPuyoColors returns true when the two readings agree. The next pieces are
                // compared only after the board has matched.
                if (CheckPuyoColors(resultView.PuyoColors, AfterPuyoColors) == false)
                {
                    return false;
                }
                else
                {
                    // blGetPuyoCorrect changes only here and any false leaves at once, so the
                    // final return is true exactly when every pass matched.
                    blGetPuyoCorrect = CheckNextPuyoColors(resultView.NextPuyoColors, AfterNextPuyoColors);
                    if (blGetPuyoCorrect == false)
                    {
                        return false;
                    }
                }
            }
            return blGetPuyoCorrect;

        }

        //ぷよ配置が変化したかを判定
        private bool CheckPuyoColors(int[] BeforePuyoColors, int[] AfterPuyoColors)
        {
            // true means the readings agree. Both arrays need at
            // least 48 entries, indexed i + 8 * j, and the first cell whose adjusted codes differ
            // returns false.
            bool blSamePuyo = true;
            {
                int intNum;
                for (int j = 0; j < PuyoInfo.PUYO_Y; j++)
                {
                    for (int i = 0; i < PuyoInfo.PUYO_X; i++)
                    {
                        // i runs 0 to 7 inside j 0 to 5; for example, i 3 with j 2 gives index 19.
                        intNum = i + (PuyoInfo.PUYO_X * j);
                        if (AfterPuyoColors[intNum] != BeforePuyoColors[intNum])
                        {
                            int intAfterColor = AfterPuyoColors[intNum];
                            int intBeforeColor = BeforePuyoColors[intNum];

                            // A code above 100 is reduced by 100 before comparing, so 103 and 3
                            // count as the same while 3 and 4 do not. A code of exactly 100 is
                            // left unchanged.
                            if (intAfterColor > 100)
                            {
                                intAfterColor -= 100;
                            }
                            if (intBeforeColor > 100)
                            {
                                intBeforeColor -= 100;
                            }

                            if (intAfterColor != intBeforeColor)
                            {
                                blSamePuyo = false;
                                return blSamePuyo;
                            }
                        }
                    }
                }
            }
            return blSamePuyo;
        }

        //ネクストぷよ配置が変更したかを判定
        private bool CheckNextPuyoColors(int[] BeforeNextPuyoColors, int[] AfterNextPuyoColors)
        {
            // Applies the same rule as CheckPuyoColors to the first 8 entries of the next-piece
            // arrays: codes above 100 drop by 100, and the first real difference yields false.
            bool blSamePuyo = true;
            for (int i = 0; i < PuyoInfo.PUYO_X; i++)
            {
                if (AfterNextPuyoColors[i] != BeforeNextPuyoColors[i])
                {
                    int intAfterColor = AfterNextPuyoColors[i];
                    int intBeforeColor = BeforeNextPuyoColors[i];

                    if (intAfterColor > 100)
                    {
                        intAfterColor -= 100;
                    }
                    if (intBeforeColor > 100)
                    {
                        intBeforeColor -= 100;
                    }

                    if (intAfterColor != intBeforeColor)
                    {
                        blSamePuyo = false;
                        break;
                    }
                }
            }

            return blSamePuyo;
        }
        #endregion

        #region[初期化]
        private int ParamaterUpdate(Bitmap bitmap, int intMode)
        {
            // Returns 0 on success, the BadConditionCalibration level when the board rectangle
            // fails the checks, and ERR when any step throws, after showing a toast with the
            // exception message.
            int intRet = ERR;
            try
            {
                // Only mode 0 measures the board from the screenshot and derives the number area
                // from it; other modes re-validate the rectangle kept from an earlier call.
                if (intMode == 0)
                {
                    ResultView.rctPuyoArea = new Rect(ImageAnalyze.PuyoAreaDetermination(bitmap, strGetStatusBarOnOff));
                    ResultView.rctNazorikesiArea = new Rect(ImageAnalyze.NazorikeshiNumAreaDetermination(ResultView.rctPuyoArea));
                }

                // The board must span at least a sixth of the hardware height and a third of the
                // width, using integer division, and have no negative edge. On a 1080 by 2400
                // screen it therefore needs a height of at least 400 and a width of at least 360.
                if (ResultView.rctPuyoArea.Height() < intHardwareHeight/6 || ResultView.rctPuyoArea.Width() < intHardwareWidth/3
                    || ResultView.rctPuyoArea.Top < 0 || ResultView.rctPuyoArea.Left < 0
                    || ResultView.rctPuyoArea.Bottom < 0 || ResultView.rctPuyoArea.Right < 0)
                {
                    // The number area is not validated here; GetNazorikeshiOCR checks its top and
                    // bottom itself.
                    intRet = (int)ImageAnalyze.ImageAnalyzeErrorLevel.BadConditionCalibration;
                    return intRet;
                }

                // The point arrays are cleared only after the rectangle is accepted; a rejected or
                // failed update leaves them as they were.
                ResultView.NextPuyoPoints = null;
                ResultView.PuyoPoints = null;
                intRet = 0;
            }
            catch (Exception e)
            {
                ToastAnywhere("パラメータ更新に失敗しました。" + e.Message);
            }
            return intRet;
        }

        //設定画面のセットアップ
        private void SetupSettingDisplay()
        {
            // Must run after overLaySetting is inflated, since every control is looked up in it. A
            // missing view throws, and setup stops at that point with a toast, leaving the later
            // controls unwired.
            try
            {
                // Display states all start on and Nurikae states all off. Only indices 1 to 9 of
                // either array are bound to switches below, so indices 0 and 10 keep these
                // starting values.
                DispStates = new bool[11];
                for (int i = 0; i < DispStates.Length; i++)
                {
                    DispStates[i] = true;
                }

                DispStatesNurikae = new bool[11];
                for (int i = 0; i < DispStatesNurikae.Length; i++)
                {
                    DispStatesNurikae[i] = false;
                }

                //String(ぶにゅ解モード)
                LinearLayout linearLayoutNormal = overLaySetting.FindViewById<LinearLayout>(Resource.Id.linearLayoutNormal);
                //Nurikae(ぬりかえモード)
                LinearLayout linearLayoutNurikae = overLaySetting.FindViewById<LinearLayout>(Resource.Id.linearLayoutNurikae);

                Google.Android.Material.Button.MaterialButtonToggleGroup tglGrpMode = overLaySetting.FindViewById<Google.Android.Material.Button.MaterialButtonToggleGroup>(Resource.Id.tglGrpMode);
                // The handler ignores e and reads the group's CheckedButtonId. It sets
                // NazoriAnalyzeAI.intMode to 0, 1 or 2 and shows the matching options panel; an
                // unknown id changes nothing.
                tglGrpMode.ButtonChecked += (object sender, Google.Android.Material.Button.MaterialButtonToggleGroup.ButtonCheckedEventArgs e) =>
                {
                    switch (tglGrpMode.CheckedButtonId)
                    {
                        case (Resource.Id.btnPuyopuyoSKYModeChance):
                            NazoriAnalyzeAI.intMode = 0;
                            linearLayoutNormal.Visibility = ViewStates.Visible;
                            linearLayoutNurikae.Visibility = ViewStates.Gone;
                            break;
                        case (Resource.Id.btnSummonersWarModeChance):
                            NazoriAnalyzeAI.intMode = 1;
                            linearLayoutNormal.Visibility = ViewStates.Gone;
                            linearLayoutNurikae.Visibility = ViewStates.Visible;
                            break;
                        case (Resource.Id.btnGourmetModeChance):
                            NazoriAnalyzeAI.intMode = 2;
                            linearLayoutNormal.Visibility = ViewStates.Gone;
                            linearLayoutNurikae.Visibility = ViewStates.Visible;
                            break;
                        default:
                            break;
                    }
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch swi1 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi1);
                // Each switch N writes its state into DispStates[N] on every change, overwriting
                // the starting true.
                swi1.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[1] = e.IsChecked;
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch swi2 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi2);
                swi2.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[2] = e.IsChecked;
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch swi3 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi3);
                swi3.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[3] = e.IsChecked;
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch swi4 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi4);
                swi4.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[4] = e.IsChecked;
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch swi5 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi5);
                swi5.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[5] = e.IsChecked;
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch swi6 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi6);
                swi6.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[6] = e.IsChecked;
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch swi7 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi7);
                swi7.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[7] = e.IsChecked;
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch swi8 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi8);
                swi8.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[8] = e.IsChecked;
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch swi9 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.swi9);
                swi9.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStates[9] = e.IsChecked;
                };

                //ぶにゅ解
                NumberPicker PuyoPicker1 = overLaySetting.FindViewById<NumberPicker>(Resource.Id.PuyoPicker1);

                // The picker shows the resource strings by index, so MaxValue is the array length
                // minus 1. The handler stores the selected string, not its index, in
                // strPuyoShurui.
                string[] strPuyoShuruis = Resources.GetStringArray(Resource.Array.PuyoShuruis);

                PuyoPicker1.MaxValue = strPuyoShuruis.Length - 1;
                PuyoPicker1.MinValue = 0;
                PuyoPicker1.SetDisplayedValues(strPuyoShuruis);
                PuyoPicker1.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    strPuyoShurui = strPuyoShuruis[p.Value];
                };

                // Nurikae switches 1 to 7 record their state and call ChangeNurikaeColor only when
                // turned on; turning one off only clears its flag.
                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi1 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi1);
                nurikaeswi1.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[1] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(1, e.IsChecked);
                    }
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi2 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi2);
                nurikaeswi2.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[2] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(2, e.IsChecked);
                    }
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi3 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi3);
                nurikaeswi3.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[3] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(3, e.IsChecked);
                    }
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi4 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi4);
                nurikaeswi4.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[4] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(4, e.IsChecked);
                    }
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi5 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi5);
                nurikaeswi5.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[5] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(5, e.IsChecked);
                    }
                };
                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi6 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi6);
                nurikaeswi6.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[6] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(6, e.IsChecked);
                    }
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi7 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi7);
                nurikaeswi7.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[7] = e.IsChecked;
                    if (e.IsChecked)
                    {
                        ChangeNurikaeColor(7, e.IsChecked);
                    }
                };
                // Switches 8 and 9 only record their state and never call ChangeNurikaeColor.
                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi8 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi8);
                nurikaeswi8.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[8] = e.IsChecked;
                };

                Google.Android.Material.MaterialSwitch.MaterialSwitch nurikaeswi9 = overLaySetting.FindViewById<Google.Android.Material.MaterialSwitch.MaterialSwitch>(Resource.Id.nurikaeswi9);
                nurikaeswi9.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    DispStatesNurikae[9] = e.IsChecked;
                };

                //ぬりかえ
                NumberPicker NurikaePuyoNumPicker = overLaySetting.FindViewById<NumberPicker>(Resource.Id.NurikaePuyoNumPicker);

                string[] strNurikaePuyoNums = Resources.GetStringArray(Resource.Array.PuyoNurikaeNums);

                NurikaePuyoNumPicker.MaxValue = strNurikaePuyoNums.Length - 1;
                NurikaePuyoNumPicker.MinValue = 0;
                NurikaePuyoNumPicker.SetDisplayedValues(strNurikaePuyoNums);
                NurikaePuyoNumPicker.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    // Index 0 maps to NurikaePuyoNum 1, so the stored count is always one more
                    // than the picker index.
                    ResultView.NurikaePuyoNum = p.Value + 1;
                };

                // The starting selection is set after the handler is attached; under the handler's
                // mapping, index 7 corresponds to a count of 8.
                NurikaePuyoNumPicker.Value = 7;

                //なぞり消し数
                NumberPicker NazorikeshiNumPicker = overLaySetting.FindViewById<NumberPicker>(Resource.Id.NazorikeshiNumPicker);
                // The manual count ranges from 1 to 20 and is kept as a decimal string in
                // strMaxNazori.
                NazorikeshiNumPicker.MaxValue = 20;
                NazorikeshiNumPicker.MinValue = 1;
                NazorikeshiNumPicker.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    strMaxNazori = p.Value.ToString();
                };

                //連鎖色
                NumberPicker RensaColorPicker = overLaySetting.FindViewById<NumberPicker>(Resource.Id.RensaColorPicker);
                RensaColorPicker.MaxValue = 5;
                RensaColorPicker.MinValue = 0;
                // Index 0 is ALL and 1 to 5 are single colours. strRensaColor stores the index as
                // text, for example "2" for the third entry, not the label.
                string[] colors = new string[] { "ALL", "赤", "青", "緑", "黄", "紫" };
                RensaColorPicker.SetDisplayedValues(colors);
                RensaColorPicker.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    strRensaColor = p.Value.ToString();
                };

                //連鎖系数
                NumberPicker rensaKeisuPicker = overLaySetting.FindViewById<NumberPicker>(Resource.Id.rensaKeisuPicker);
                // Both this coefficient and the one below range from 1 to 9 and are stored as
                // their decimal string.
                rensaKeisuPicker.MaxValue = 9;
                rensaKeisuPicker.MinValue = 1;
                rensaKeisuPicker.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    strRensaKeisu = p.Value.ToString();
                };

                //同時消し係数
                NumberPicker doujiKeisuPicker = overLaySetting.FindViewById<NumberPicker>(Resource.Id.doujiKeisuPicker);
                doujiKeisuPicker.MaxValue = 9;
                doujiKeisuPicker.MinValue = 1;
                doujiKeisuPicker.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    strDoujiKeisu = p.Value.ToString();
                };

                //対決優先条件
                Google.Android.Material.Button.MaterialButtonToggleGroup tglGrpPriority = overLaySetting.FindViewById<Google.Android.Material.Button.MaterialButtonToggleGroup>(Resource.Id.tglGrpPriority);
                // Button ids map to intYusen values out of order: the HiEn button gives 0,
                // LowSonData gives 1 and Middle gives 2.
                tglGrpPriority.ButtonChecked += (object sender, Google.Android.Material.Button.MaterialButtonToggleGroup.ButtonCheckedEventArgs e) =>
                {
                    switch (tglGrpPriority.CheckedButtonId)
                    {
                        case (Resource.Id.btnPriorityLowSonData):
                            intYusen = 1;
                            break;
                        case (Resource.Id.btnPriorityMiddle):
                            intYusen = 2;
                            break;
                        case (Resource.Id.btnPriorityHiEn):
                            intYusen = 0;
                            break;
                        default:
                            break;
                    }
                };

                //全消し優先モード
                CheckBox ChkAllDel = overLaySetting.FindViewById<CheckBox>(Resource.Id.chkAllDel);
                // blAllDel simply mirrors the checkbox on every change.
                ChkAllDel.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
                {
                    if (e.IsChecked == true)
                    {
                        blAllDel = true;
                    }
                    else
                    {
                        blAllDel = false;
                    }
                };

                //ビーム幅
                NumberPicker NumberPickerthreadNum = overLaySetting.FindViewById<NumberPicker>(Resource.Id.threadNumPicker);
                string[] strthreadNumStr = Resources.GetStringArray(Resource.Array.ThreadNum);
                NumberPickerthreadNum.MaxValue = strthreadNumStr.Length - 1;
                NumberPickerthreadNum.MinValue = 0;
                NumberPickerthreadNum.SetDisplayedValues(strthreadNumStr);
                NumberPickerthreadNum.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    // The picker index sets the beam width in steps of 500: index 0 gives 500 and
                    // index 2 gives 1500. The displayed resource strings play no part in the
                    // calculation.
                    NazoriAnalyzeAI.BEAM_BAND = (p.Value + 1) * 500;
                };
                NumberPickerthreadNum.Value = 0;

                //スレッド数
                NumberPicker numberPickerThreadMax = overLaySetting.FindViewById<NumberPicker>(Resource.Id.numberPickerThreadMax);
                string[] strThreadMax = Resources.GetStringArray(Resource.Array.ThreadMax);
                numberPickerThreadMax.MaxValue = strThreadMax.Length - 1;
                numberPickerThreadMax.MinValue = 0;
                numberPickerThreadMax.SetDisplayedValues(strThreadMax);
                numberPickerThreadMax.ValueChanged += (object sender, NumberPicker.ValueChangeEventArgs e) =>
                {
                    NumberPicker p = (NumberPicker)sender;
                    // Indices 0 to 3 select 1, 2, 4 or 8 threads, and any other index falls back
                    // to 1. An entry added to the ThreadMax array without a case here therefore
                    // runs one thread.
                    switch (p.Value)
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
                };
                numberPickerThreadMax.Value = 0;

                //保存ボタン
                overLaySetting.FindViewById(Resource.Id.btnSave).Click += LayerService_Click_Save;

                //手動保存ボタン
                overLaySetting.FindViewById(Resource.Id.btnSaveManual).Click += LayerService_Click_ManualSave;
                // The manual save button gets both a click and a long-click handler; the view is
                // looked up a second time for the long click.
                overLaySetting.FindViewById(Resource.Id.btnSaveManual).LongClick += LayerService_LongClick_ManualSave;

                //設定ボタン
                overLaySetting.FindViewById(Resource.Id.btnOptions).Click += LayerService_Click_Option;

                //設定画面初期化ボタン
                overLaySetting.FindViewById(Resource.Id.btnGame).Visibility = ViewStates.Gone;
                overLaySetting.FindViewById(Resource.Id.btnDesginReset).Click += LayerService_Click_ClearSetting;

                // The Nurikae panel starts hidden, which matches the layout that mode 0 sets in
                // the toggle handler.
                linearLayoutNurikae.Visibility = ViewStates.Gone;
                //ぬりかえサポートモードは初めから表示しつつ押せないように
                Button buttonNurikaeSupport1 = overLaySetting.FindViewById<Button>(Resource.Id.btnSummonersWarModeChance);
                Button buttonNurikaeSupport2 = overLaySetting.FindViewById<Button>(Resource.Id.btnGourmetModeChance);
                // The two Nurikae mode buttons are always shown, but they are enabled only if
                // NazoriAnalyzeAI.blNurikaeSupportMode is set when this setup runs; changing that
                // flag later does not update them here.
                if (NazoriAnalyzeAI.blNurikaeSupportMode)
                {
                    buttonNurikaeSupport1.Enabled = true;
                    buttonNurikaeSupport2.Enabled = true;
                }
                else
                {
                    buttonNurikaeSupport1.Enabled = false;
                    buttonNurikaeSupport2.Enabled = false;
                }
            }
            catch (Exception e)
            {
                // Any exception during wiring aborts the rest of the setup and is reported only by
                // a toast carrying its message.
                ToastAnywhere("設定画面設定に失敗しました。" + e.Message);
            }
        }
        #endregion
    }
}
