/*
 * Keeps each helper mode's on/off switch and its expiry time in the private "Rewarded" preferences
 * file, and pushes the effective state into static flags on LayerService, NazoriAnalyzeAI and
 * ResultView. Every method takes a Mode value cast to int and dispatches on it with a switch, so a
 * mode missing from a switch is skipped without error: reads return their default and writes
 * change nothing. Expiry times are stored as text in the yyyy/MM/dd HH:mm:ss pattern. SetExpDate
 * writes them and GetModeExpDate reads them back. GetModeExpDate falls back to the shared
 * ViewExpDate key and then to one day before now. GetModeInitChecked ties these together: it reads
 * the saved switch, tests the expiry through CheckModeExpDate, and then sets both groups of static
 * flags.
 */
using System;

using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using AndroidX.Preference;
using Google.Android.Material.AppBar;
using static Android.Manifest;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// An AndroidX ViewModel with no fields of its own; all state lives in preferences and in other
    /// classes' static fields, so every instance gives the same results.
    /// </summary>
    public class ViewModelHome : ViewModel
    {
        /// <summary>
        /// Returns the switch state a mode should start with and publishes it to the static flags.
        /// If blSubs is true, or the expiry is still ahead, the saved switch is returned unchanged;
        /// otherwise the result is forced to false. Example: saved true, expiry yesterday, blSubs
        /// false gives false in both flag groups. Saved false with expiry tomorrow gives false to
        /// NazoriAnalyzeAI but true to LayerService, because the unexpired branch passes a literal
        /// true rather than the saved value.
        /// </summary>
        public bool GetModeInitChecked(Context context, int intMode, bool blSubs)
        {
            // Read before the expiry test because the unexpired path returns this saved value as
            // it is.
            bool blStatus = LoadBeforeModeChecked(context, intMode);
            // The expired branch does not rewrite the saved preference, so the stored switch is
            // kept and comes back if the mode's expiry is later moved ahead or blSubs is true.
            if (CheckModeExpDate(context, intMode, blSubs) == false)
            {
                // 新規フラグは有効期限が切れた場合はfalseを返す
                blStatus = false;
                // フラグを設定
                SetPropertyFromModeLayerServiceChecked(intMode, blStatus);
            }
            else
            {
                SetPropertyFromModeLayerServiceChecked(intMode, true);
            }
            // フラグを設定
            SetPropertyFromModeNazoriAnalyzeChecked(intMode, blStatus);
            return blStatus;
        }

        /// <summary>
        /// Integer codes used by every method here, passed in cast to int. NONE has a case in no
        /// switch, and GACHA_SUPPORT appears only in the two expiry methods, so it has an expiry
        /// but no saved switch or flag.
        /// </summary>
        public enum Mode
        {
            NONE = 0,           // 無
            NAZORI_AUTO = 1,    // 謎をけし君自動認識
            NOT_HEART_DEL = 2,  // ハート消し無し
            OJAMA_DEL = 3,      // おじゃまプロ消し
            HEART_NOT_NAZORI = 4,   // ハート非なぞり表示
            PRIZM_NOT_NAZORI = 5,   // スマホプリズム非なぞり表示
            CHANCEPUYO_NOT_NAZORI = 6,    // ぷよ勝負非なぞり表示
            AUTO_ANALYZE = 7,   // 自動解析
            NAZORI_SUPPORT = 8, // 消しサポモード
            NURIKAE_SUPPORT = 9,    // 置き換えサポモード
            HEART_DEL = 10,      // ハート消しあり
            PRIZM_DEL = 11,     // スマホプリズム消し
            DOUJI_DEL = 12,     // 同時消し有り
            GACHA_SUPPORT = 13, // 画像
            CHANCEPUYO_DEL = 14,  // ぷよ勝負消し
            ONE_RENSA = 15,     // 1回だけ連鎖
        }

        /// <summary>
        /// Reads one mode's saved on/off switch from the Rewarded preferences. A missing key, NONE,
        /// GACHA_SUPPORT or any other unlisted int returns false. Each key must be spelled exactly
        /// as SaveModeChecked writes it for the same mode, or the saved choice is never found.
        /// </summary>
        private static bool LoadBeforeModeChecked(Context context, int intMode)
        {
            // Starts false so that an unknown mode or a failed read gives off.
            bool blSwitch = false;
            // Any exception, including a failure to open the preferences, is shown as a toast, and
            // the method then returns the current value of blSwitch.
            try
            {
                // preferencesの宣言
                var preferences = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);

                // MODEによって呼び出すpreferencesを変更
                switch (intMode)
                {
                    case (int)Mode.HEART_DEL:       // ハート消しありモード
                        blSwitch = preferences.GetBoolean("HeartDelModeChecked", false);
                        break;

                    case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                        blSwitch = preferences.GetBoolean("NotHeartDelModeChecked", false);
                        break;

                    case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                        blSwitch = preferences.GetBoolean("HeartNotNazoriModeChecked", false);
                        break;

                    case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                        blSwitch = preferences.GetBoolean("PrizmDelModeChecked", false);
                        break;

                    case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                        blSwitch = preferences.GetBoolean("PrizmNotNazoriModeChecked", false);
                        break;

                    case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                        blSwitch = preferences.GetBoolean("ChancePuyoDelModeChecked", false);
                        break;

                    case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                        blSwitch = preferences.GetBoolean("ChancePuyoNotNazoriModeChecked", false);
                        break;

                    case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                        blSwitch = preferences.GetBoolean("OjamaDelModeChecked", false);
                        break;

                    case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                        // This mode's switch key is NazoriExpDateChecked, which does not follow
                        // the *ModeChecked pattern; SaveModeChecked uses the same spelling, so the
                        // two must change together.
                        blSwitch = preferences.GetBoolean("NazoriExpDateChecked", false);
                        break;

                    case (int)Mode.AUTO_ANALYZE:   // 自動解析モード
                        blSwitch = preferences.GetBoolean("AutoAnalyzeModeChecked", false);
                        break;

                    case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                        blSwitch = preferences.GetBoolean("NurikaeSupportModeChecked", false);
                        break;

                    case (int)Mode.DOUJI_DEL:   // 同時消し消しモード
                        blSwitch = preferences.GetBoolean("DoujiDelModeChecked", false);
                        break;

                    case (int)Mode.ONE_RENSA:
                        blSwitch = preferences.GetBoolean("OneRensaModeChecked", false);
                        break;

                    case (int)Mode.NAZORI_SUPPORT:   // 消しサポートモード
                        blSwitch = preferences.GetBoolean("NazoriSupportModeChecked", false);
                        break;
                }
                preferences.Dispose();
            }
            catch (Exception ex)
            {
                // エラーを表示(Catch内で元の処理が実行できない場合があるためここに記載)
                Toast.MakeText(context, "各モードのチェック状態を取得に失敗しました" + ex.Message, ToastLength.Long)?.Show();
            }
            return blSwitch;
        }

        /// <summary>
        /// Writes one mode's switch to the Rewarded preferences using the same key table that
        /// LoadBeforeModeChecked reads. An unknown mode leaves the editor empty, so the commit
        /// stores nothing new. Only the preference changes here; the static flags are set
        /// separately through the two SetPropertyFrom methods.
        /// </summary>
        public void SaveModeChecked(Context context, int intMode, bool blChecked)
        {
            try
            {
                // 宣言
                ISharedPreferences preferences = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                // One editor per call; nothing is stored until Commit runs after the switch.
                ISharedPreferencesEditor editor = preferences.Edit();

                // MODEによって呼び出すpreferencesを変更
                switch (intMode)
                {
                    case (int)Mode.HEART_DEL:       // ハート消しありモード
                        editor.PutBoolean("HeartDelModeChecked", blChecked);
                        break;

                    case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                        editor.PutBoolean("NotHeartDelModeChecked", blChecked);
                        break;

                    case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                        editor.PutBoolean("HeartNotNazoriModeChecked", blChecked);
                        break;

                    case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                        editor.PutBoolean("PrizmDelModeChecked", blChecked);
                        break;

                    case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                        editor.PutBoolean("PrizmNotNazoriModeChecked", blChecked);
                        break;

                    case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                        editor.PutBoolean("ChancePuyoDelModeChecked", blChecked);
                        break;

                    case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                        editor.PutBoolean("ChancePuyoNotNazoriModeChecked", blChecked);
                        break;

                    case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                        editor.PutBoolean("OjamaDelModeChecked", blChecked);
                        break;

                    case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                        editor.PutBoolean("NazoriExpDateChecked", blChecked);
                        break;

                    case (int)Mode.AUTO_ANALYZE:   // 自動解析モード
                        editor.PutBoolean("AutoAnalyzeModeChecked", blChecked);
                        break;

                    case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                        editor.PutBoolean("NurikaeSupportModeChecked", blChecked);
                        break;

                    case (int)Mode.DOUJI_DEL:   // 同時消し消しモード
                        editor.PutBoolean("DoujiDelModeChecked", blChecked);
                        break;

                    case (int)Mode.ONE_RENSA:   // 1回だけ連鎖
                        editor.PutBoolean("OneRensaModeChecked", blChecked);
                        break;

                    case (int)Mode.NAZORI_SUPPORT: // 消しサポートモード
                        editor.PutBoolean("NazoriSupportModeChecked", blChecked);
                        break;
                }
                // Commit writes synchronously, so a LoadBeforeModeChecked call made right after
                // this one sees the new value.
                editor.Commit();

                // メモリーリークを防ぐため明示的にDispose()を呼ぶ
                preferences.Dispose();
                editor.Dispose();
            }
            catch (Exception ex)
            {
                // エラーを表示(Catch内で元の処理が実行できない場合があるためここに記載)
                Toast.MakeText(context, "各モードのチェック状態を保存に失敗しました" + ex.Message, ToastLength.Long)?.Show();
            }
        }

        //現在日付と有効期限日付の比較(現在日付が小さければtrueをかえす)
        public bool CheckModeExpDate(Context context, int intMode, bool blSubs)
        {
            // 現在日付を取得
            Java.Util.Date currentDateTime = new Java.Util.Date();
            //課金ユーザーではない、かつ現在日付が有効期限を1秒でも過ぎている場合
            if (!blSubs && currentDateTime.CompareTo(GetModeExpDate(context, intMode)) > 0)
            {
                // Reached only for non-subscribers whose stored expiry is strictly earlier than
                // now. An expiry equal to the current instant still counts as valid. Example:
                // expiry 12:00:00 and now 12:00:01 gives false.
                return false;
            }
            // Subscribers always land here without the stored date being read, because the &&
            // stops after !blSubs.
            return true;
        }

        // モード有効期限取得
        private static Java.Util.Date GetModeExpDate(Context context, int intMode)
        {
            // 有効期限の初期設定
            Java.Util.Calendar cal = Java.Util.Calendar.GetInstance(new Java.Util.Locale("ja", "JP", "JP"));
            // The fallback is one day before now, so a mode never unlocked reads as already
            // expired. Example: called at 14:00, the fallback is 14:00 the previous day, which is
            // earlier than now, so CheckModeExpDate returns false for a non-subscriber.
            cal.Add(Java.Util.CalendarField.Date, -1);
            // This pattern must match the one used by SetExpDate and ViewModelMain, because
            // expiries are stored as text and parsed back; it keeps whole seconds only.
            Java.Text.SimpleDateFormat format = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            // DateFormatで指定した形式に日付デーを変換して戻り値に返す
            string strExpDate = "";

            try
            {
                // 有効期限の宣言および取得
                var preferencesExpDate = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);

                // MODEによって呼び出すpreferencesを変更
                switch (intMode)
                {
                    case (int)Mode.HEART_DEL:       // ハート消しありモード
                        // The lookup order is the mode's own key, then the shared ViewExpDate key,
                        // then the one-day-ago default. An expiry stored under ViewExpDate
                        // therefore applies to every mode that has no expiry of its own yet.
                        strExpDate = preferencesExpDate.GetString("HeartDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                        strExpDate = preferencesExpDate.GetString("NotHeartDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                        // The expiry keys of the three non-tracing modes use Trace where their
                        // switch keys use Nazori. SetExpDate writes the same Trace spellings, and
                        // the two tables must stay aligned.
                        strExpDate = preferencesExpDate.GetString("HeartNotTraceModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                        strExpDate = preferencesExpDate.GetString("PrizmDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                        strExpDate = preferencesExpDate.GetString("PrizmNotTraceModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                        strExpDate = preferencesExpDate.GetString("ChancePuyoDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                        strExpDate = preferencesExpDate.GetString("ChancePuyoNotTraceModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                        strExpDate = preferencesExpDate.GetString("OjamaDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                        // NAZORI_AUTO's expiry key is NazoriExpDate, with no Mode infix, and
                        // SetExpDate uses the same name.
                        strExpDate = preferencesExpDate.GetString("NazoriExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.AUTO_ANALYZE:   // 自動解析モード
                        strExpDate = preferencesExpDate.GetString("AutoAnalyzeModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                        strExpDate = preferencesExpDate.GetString("NurikaeSupportModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.DOUJI_DEL:   // 同時消し消しモード
                        strExpDate = preferencesExpDate.GetString("DoujiDelModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.ONE_RENSA:   // 1回だけ連鎖モード
                        strExpDate = preferencesExpDate.GetString("OneRensaModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.NAZORI_SUPPORT:   // 消しサポートモード
                        strExpDate = preferencesExpDate.GetString("NazoriSupportModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;

                    case (int)Mode.GACHA_SUPPORT:   // 画像パターンモード
                        // GACHA_SUPPORT is the only mode with an expiry but no switch, so whether
                        // it is unlocked is tracked by time alone.
                        strExpDate = preferencesExpDate.GetString("GachaSupportModeExpDate", preferencesExpDate.GetString("ViewExpDate", format.Format(cal.Time)));
                        break;
                }
                preferencesExpDate.Dispose();// メモリーリーク防止
            }
            catch (Exception ex)
            {
                // エラーを表示(Catch内で元の処理が実行できない場合があるためここに記載)
                Toast.MakeText(context, "有効期限取得に失敗しました" + ex.Message, ToastLength.Long)?.Show();
            }
            // The string is parsed with the same pattern that wrote it, so the returned Date has
            // whole-second precision in the device's default time zone.
            return format.Parse(strExpDate);
        }

        /// <summary>
        /// Stores a new expiry for one mode, measured from now, and returns it as a Date. Only the
        /// mode's own key is written, never ViewExpDate, so other modes keep their own expiry or
        /// fallback. Example: calendarField Date and intAmount 1 at 10:15:30 stores 10:15:30 on the
        /// next day and returns that instant.
        /// </summary>
        public Java.Util.Date SetExpDate(Context context, Java.Util.CalendarField calendarField, int intAmount, int intMode)
        {
            Java.Util.Calendar cal = Java.Util.Calendar.GetInstance(new Java.Util.Locale("ja", "JP", "JP"));
            if (calendarField == Java.Util.CalendarField.Minute)
            {
                // For minute-based expiry, one minute is added whatever intAmount holds. Every
                // other field adds intAmount, and a negative amount puts the expiry in the past.
                cal.Add(calendarField, 1);
            }
            else
            {
                cal.Add(calendarField, intAmount);
            }
            Java.Text.SimpleDateFormat format = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss");
            // The text is built before the preferences are opened, so the computed expiry is still
            // returned when saving fails and only a toast reports it.
            string strDate = format.Format(cal.Time);//有効期限を格納
            try
            {
                // 有効期限の宣言および取得
                var preferences = context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                var editor = preferences.Edit();

                // These keys must equal the ones GetModeExpDate reads. An unknown mode stores
                // nothing but still gets the computed date back.
                switch (intMode)
                {
                    case (int)Mode.HEART_DEL:       // ハート消しありモード
                        editor.PutString("HeartDelModeExpDate", strDate);
                        break;

                    case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                        editor.PutString("NotHeartDelModeExpDate", strDate);
                        break;

                    case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                        editor.PutString("HeartNotTraceModeExpDate", strDate);
                        break;

                    case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                        editor.PutString("PrizmDelModeExpDate", strDate);
                        break;

                    case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                        editor.PutString("PrizmNotTraceModeExpDate", strDate);
                        break;

                    case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                        editor.PutString("ChancePuyoDelModeExpDate", strDate);
                        break;

                    case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                        editor.PutString("ChancePuyoNotTraceModeExpDate", strDate);
                        break;

                    case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                        editor.PutString("OjamaDelModeExpDate", strDate);
                        break;

                    case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                        editor.PutString("NazoriExpDate", strDate);
                        break;

                    case (int)Mode.AUTO_ANALYZE:   // 自動解析モード
                        editor.PutString("AutoAnalyzeModeExpDate", strDate);
                        break;

                    case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                        editor.PutString("NurikaeSupportModeExpDate", strDate);
                        break;

                    case (int)Mode.DOUJI_DEL:   // 同時消し消しモード
                        editor.PutString("DoujiDelModeExpDate", strDate);
                        break;

                    case (int)Mode.ONE_RENSA:   // 1回だけ連鎖モード
                        editor.PutString("OneRensaModeExpDate", strDate);
                        break;

                    case (int)Mode.NAZORI_SUPPORT:   // 消しサポートモード
                        editor.PutString("NazoriSupportModeExpDate", strDate);
                        break;

                    case (int)Mode.GACHA_SUPPORT:   // 画像パターンモード
                        editor.PutString("GachaSupportModeExpDate", strDate);
                        break;
                }

                // Written synchronously, so a CheckModeExpDate call right after this one already
                // sees the new expiry.
                editor.Commit();

                editor.Dispose();
                preferences.Dispose();
            }
            catch (Exception ex)
            {
                // エラーを表示(Catch内で元の処理が実行できない場合があるためここに記載)
                Toast.MakeText(context, "有効期限設定に失敗しました" + ex.Message, ToastLength.Long)?.Show();
            }
            return format.Parse(strDate);
        }

        // 各フラグを設定
        public void SetPropertyFromModeLayerServiceChecked(int intMode, bool blChecked)
        {
            // Copies one mode's state into the matching static field on LayerService. NONE,
            // GACHA_SUPPORT and other ints have no case and change nothing. Because the fields are
            // static, the value reaches every reader of LayerService without this view model being
            // passed around.
            switch (intMode)
            {
                case (int)Mode.HEART_DEL:       // ハート消しありモード
                    LayerService.blHeartDelMode = blChecked;
                    break;

                case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                    LayerService.blHeartNotDelMode = blChecked;
                    break;

                case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                    LayerService.blHeartNotNazoriMode = blChecked;
                    break;

                case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                    LayerService.blPrizmDelMode = blChecked;
                    break;

                case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                    LayerService.blPrizmNotNazoriMode = blChecked;
                    break;

                case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                    LayerService.blChancePuyoDelMode = blChecked;
                    break;

                case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                    LayerService.blChancePuyoNotNazoriMode = blChecked;
                    break;

                case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                    LayerService.blOjamaPuyoDelMode = blChecked;
                    break;

                case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                    // NAZORI_AUTO has its own LayerService field here, while the sibling method
                    // sends this mode to ResultView instead of NazoriAnalyzeAI.
                    LayerService.blNazorikesiAutoNinshikiMode = blChecked;
                    break;

                case (int)Mode.AUTO_ANALYZE:   // : 自動解析モード
                    LayerService.blAutoAnalyzeMode = blChecked;
                    break;

                case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                    LayerService.blNurikaeSupportMode = blChecked;
                    break;

                case (int)Mode.DOUJI_DEL:   // 同じ消し消しモード
                    LayerService.blDoujiDelMode = blChecked;
                    break;

                case (int)Mode.ONE_RENSA:   
                    LayerService.blOneChainMode = blChecked;
                    break;

                case (int)Mode.NAZORI_SUPPORT:   // 消しサポートモード
                    LayerService.blNazoriSupportMode = blChecked;
                    break;
            }
        }

        // 各フラグを設定
        public void SetPropertyFromModeNazoriAnalyzeChecked(int intMode, bool blChecked)
        {
            // Uses the same dispatch as SetPropertyFromModeLayerServiceChecked but writes
            // NazoriAnalyzeAI fields. GetModeInitChecked passes the saved switch combined with
            // expiry here, so these fields follow the user's choice as well as whether the mode is
            // unlocked.
            switch (intMode)
            {
                case (int)Mode.HEART_DEL:       // ハート消しありモード
                    NazoriAnalyzeAI.blHeartDelMode = blChecked;
                    break;

                case (int)Mode.NOT_HEART_DEL:   // ハート消しなしモード
                    NazoriAnalyzeAI.blHeartNotDelMode = blChecked;
                    break;

                case (int)Mode.HEART_NOT_NAZORI:   // ハート表示のみ(なぞり無し)モード
                    NazoriAnalyzeAI.blHeartNotNazoriMode = blChecked;
                    break;

                case (int)Mode.PRIZM_DEL:       // スマホプリズム消しありモード
                    NazoriAnalyzeAI.blPrizmDelMode = blChecked;
                    break;

                case (int)Mode.PRIZM_NOT_NAZORI:   // スマホプリズム表示のみ(なぞり無し)モード
                    NazoriAnalyzeAI.blPrizmNotNazoriMode = blChecked;
                    break;

                case (int)Mode.CHANCEPUYO_DEL:       // ぷよ勝負消しありモード
                    NazoriAnalyzeAI.blChancePuyoDelMode = blChecked;
                    break;

                case (int)Mode.CHANCEPUYO_NOT_NAZORI:   // ぷよ勝負表示のみ(なぞり無し)モード
                    NazoriAnalyzeAI.blChancePuyoNotNazoriMode = blChecked;
                    break;

                case (int)Mode.OJAMA_DEL:   // おじゃま消しモード
                    NazoriAnalyzeAI.blOjamaPuyoDelMode = blChecked;
                    break;

                case (int)Mode.NAZORI_AUTO:   // 謎をけしくん
                    // This is the only case that writes to a class other than NazoriAnalyzeAI.
                    ResultView.blNazorikesiAuto = blChecked;
                    break;

                case (int)Mode.AUTO_ANALYZE:   // : 自動解析モード
                    NazoriAnalyzeAI.blAutoAnalyzeMode = blChecked;
                    break;

                case (int)Mode.NURIKAE_SUPPORT:   // 置き換えサポートモード
                    NazoriAnalyzeAI.blNurikaeSupportMode = blChecked;
                    break;

                case (int)Mode.DOUJI_DEL:   // 同じ消し消しモード
                    NazoriAnalyzeAI.blDoujiDelMode = blChecked;
                    break;

                case (int)Mode.ONE_RENSA:
                    NazoriAnalyzeAI.blOneChainMode = blChecked;
                    break;

                case (int)Mode.NAZORI_SUPPORT:   // 消しサポートモード
                    NazoriAnalyzeAI.blNazoriSupportMode = blChecked;
                    break;
            }
        }
    }
}
