/*
 * Wraps the Google Play Billing client for the app. Constructing BillingSupport builds the client
 * with a purchase listener and starts a connection; once setup succeeds, the state listener reads
 * existing purchases and then loads product details for three product IDs. Purchases from that
 * query and from the purchase listener both pass through HandlePurchase, which consumes the two
 * one-time products, records the subscription and acknowledges unacknowledged purchases. Results
 * are stored as flags, counts, date strings and response codes in the "Purchase" and "Rewarded"
 * shared preferences. Query and consume calls block by waiting on their tasks.
 */
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Java.Lang;
using Google.Android.Material.Dialog;
using AndroidX.AppCompat.Widget;
using Java.Interop;
using System.Collections.Generic;

namespace PuyottoAnlyzer
{
    /// <summary>
    /// Holds one BillingClient per instance plus the activity used for the purchase screen; both
    /// listener classes below keep a reference back to this object and call its query and result
    /// methods.
    /// </summary>
    public class BillingSupport
    {
        /// <summary>
        /// The purchase listener sets this to false at the end of each update it handles without
        /// throwing.
        /// </summary>
        public bool blMode;
        /// <summary>
        /// Public because BillingClientStateListener reconnects through it after a disconnect.
        /// </summary>
        public BillingClient mBillingClient;
        private BillingClientStateListener mBillingClientStateListener;
        /// <summary>
        /// Stays null when the constructor gets a null activity; ItemPurchase and the result
        /// dialogs in PurchasesUpdatedListener both use it.
        /// </summary>
        public Android.App.Activity mActivity;

        public IList<Purchase> mPurchases = new List<Purchase>();
        /// <summary>
        /// Filled by QueryProductDetails in the order 30days, subs, gift150, but only with the
        /// products the store actually returns.
        /// </summary>
        public IList<ProductDetails> mProductDetails = new List<ProductDetails>();

        public BillingSupport(Android.App.Activity activity)
        {
            if (activity != null)
            {
                mActivity = activity;
            }

            // The listener must exist before Build because the builder takes it; it receives every
            // purchase update, including those started by ItemPurchase.
            var purchasesUpdatedListener = new PurchasesUpdatedListener(this);

            // Pending purchases are enabled here; HandlePurchase acts only on purchases whose
            // state is Purchased, so a pending one is left alone until a later update or query.
            mBillingClient = BillingClient.NewBuilder(Android.App.Application.Context)
                                          .SetListener(purchasesUpdatedListener)
                                          .EnablePendingPurchases()
                                          .Build();

            // A freshly built client is not yet connected, so this branch normally runs; a
            // successful setup then triggers QueryPurchases and QueryProductDetails through the
            // state listener.
            if (!mBillingClient.IsReady)
            {
                //切断状態だったり接続していない場合は接続する
                mBillingClientStateListener = new BillingClientStateListener(this);
                mBillingClient.StartConnection(mBillingClientStateListener);
            }
        }

        /**
         * 消費型アイテム、非消費型アイテムの取得処理
         */
        public void QueryPurchases()
        {
            // 消費型アイテム
            var queryPurchasesParams1 = QueryPurchasesParams.NewBuilder().SetProductType("inapp").Build();
            // Wait blocks until the store answers; Result then carries both the BillingResult and
            // the purchase list.
            var purchasesResult1 = mBillingClient.QueryPurchasesAsync(queryPurchasesParams1);
            purchasesResult1.Wait();
            // A non-OK response clears both one-time flags, the same as an empty list, so a failed
            // query makes both products read as not bought.
            if (purchasesResult1.Result.Result.ResponseCode == BillingResponseCode.Ok)
            {
                IList<Purchase> purchases = purchasesResult1.Result.Purchases;
                if (purchases != null && purchases.Count > 0)
                {
                    // Each purchase goes through HandlePurchase first with messages off, so a
                    // 30-day purchase that was never consumed gets consumed now and extends the
                    // expiry dates.
                    foreach (Purchase purchase in purchases)
                    {
                        //購入済みの場合更新
                        HandlePurchase(purchase, false);
                        // Only the first product ID of a purchase is checked; a product missing
                        // from a non-empty list keeps whatever flag was stored before.
                        if (purchase.Products[0] == "puyotto_30days")
                        {
                            SavePurchaseValueToPref(purchase.Products[0], "inapp", true);
                        }
                        if (purchase.Products[0] == "puyotto_gift150")
                        {
                            SavePurchaseValueToPref(purchase.Products[0], "inapp", true);
                        }
                    }
                }
                else
                {
                    // An OK response with no purchases resets both one-time flags to false.
                    SavePurchaseValueToPref("puyotto_30days", "inapp", false);
                    SavePurchaseValueToPref("puyotto_gift150", "inapp", false);
                }
            }
            else
            {
                SavePurchaseValueToPref("puyotto_30days", "inapp", false);
                SavePurchaseValueToPref("puyotto_gift150", "inapp", false);
            }

            //定期購入アイテム
            var queryPurchasesParams2 = QueryPurchasesParams.NewBuilder().SetProductType("subs").Build();
            // The subscription query follows the same pattern but affects only the "puyotto_subs"
            // flag.
            var purchasesResult2 = mBillingClient.QueryPurchasesAsync(queryPurchasesParams2);
            purchasesResult2.Wait();
            if (purchasesResult2.Result.Result.ResponseCode == BillingResponseCode.Ok)
            {
                IList<Purchase> purchases = purchasesResult2.Result.Purchases;
                if (purchases != null && purchases.Count > 0)
                {
                    foreach (Purchase purchase in purchases)
                    {
                        //購入済みの場合更新
                        HandlePurchase(purchase, false);
                        if (purchase.Products[0] == "puyotto_subs")
                        {
                            SavePurchaseValueToPref(purchase.Products[0], "subs", true);
                        }
                    }
                }
                else
                {
                    SavePurchaseValueToPref("puyotto_subs", "subs", false);
                }
            }
            else
            {
                SavePurchaseValueToPref("puyotto_subs", "subs", false);
            }
        }

        /**
         * 購入処理時のレシート確認関連処理など
         */
        public void HandlePurchase(Android.BillingClient.Api.Purchase purchase, bool blMessageOnOff)
        {
            // Any exception, including one from a waited task, is shown as a toast instead of
            // propagating, so the caller's loop continues with the next purchase.
            try
            {
                //ペンディング状態ではない決済が行われた場合確定(非消費型アイテム)
                if (purchase.PurchaseState == PurchaseState.Purchased)
                {
                    //ペンディング状態ではない決済が行われた場合は消費(消費型アイテム)
                    if (purchase.Products[0] == "puyotto_30days")
                    {
                        // Consuming the 30-day item makes it purchasable again; on OK,
                        // Used_Buy_30days pushes every expiry date to 30 days from now.
                        ConsumeParams consumeParams = ConsumeParams.NewBuilder()
                                  .SetPurchaseToken(purchase.PurchaseToken)
                                  .Build();

                        var consumeResult = mBillingClient.ConsumeAsync(consumeParams);
                        consumeResult.Wait();
                        if (consumeResult.Result.BillingResult.ResponseCode == BillingResponseCode.Ok)
                        {
                            Used_Buy_30days(BillingResponseCode.Ok, blMessageOnOff);
                        }
                        else
                        {
                            // A failed consume stores its response code through
                            // PurchasesUpdatedResult; expiry dates are not changed.
                            PurchasesUpdatedResult(consumeResult.Result.BillingResult.ResponseCode, blMessageOnOff);
                        }
                    }
                    else if (purchase.Products[0] == "puyotto_gift150")
                    {
                        ConsumeParams consumeParams = ConsumeParams.NewBuilder()
                                  .SetPurchaseToken(purchase.PurchaseToken)
                                  .Build();

                        var consumeResult = mBillingClient.ConsumeAsync(consumeParams);
                        consumeResult.Wait();
                        if (consumeResult.Result.BillingResult.ResponseCode == BillingResponseCode.Ok)
                        {
                            // The purchase quantity is added to the stored counter, for example a
                            // stored 2 plus a Quantity of 3 becomes 5.
                            Used_Buy_gift150(purchase.Quantity);
                        }
                        else
                        {
                            PurchasesUpdatedResult(consumeResult.Result.BillingResult.ResponseCode, blMessageOnOff);
                        }
                    }
                    else if (purchase.Products[0] == "puyotto_subs")
                    {
                        // The subscription is not consumed; it sets the static ViewModelMain flag
                        // and stores the purchase time as a date string.
                        Used_Buy_Subs(BillingResponseCode.Ok, blMessageOnOff);
                        SaveSubsExpDateFromEpochTime(purchase.PurchaseTime);
                    }

                    // Runs after the product-specific step for every purchased item not yet
                    // acknowledged; the task isn't waited on, so HandlePurchase can return before
                    // acknowledgement finishes.
                    if (!purchase.IsAcknowledged)
                    {
                        //確認済みでない場合は購入処理結果の確認処理
                        var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder()
                        .SetPurchaseToken(purchase.PurchaseToken)
                        .Build();
                        mBillingClient.AcknowledgePurchaseAsync(acknowledgePurchaseParams);
                    }
                }
            }
            catch (System.Exception e)
            {
                // The toast text reads as a purchase-processing failure followed by the exception
                // message.
                Toast.MakeText(Application.Context, "購入処理に失敗しました。" + e.Message, ToastLength.Long).Show();
            }
        }

        /**
         * アイテムの詳細情報
         */
        public void QueryProductDetails()
        {
            // Clearing first keeps repeated setups, such as after a reconnect, from adding
            // duplicate entries.
            mProductDetails.Clear();
            LoadProductDetails("puyotto_30days", "inapp");
            LoadProductDetails("puyotto_subs", "subs");
            LoadProductDetails("puyotto_gift150", "inapp");
        }

        /**
         * アイテムの詳細情報
         */
        public void LoadProductDetails(string strProductId, string strProductType)
        {
            // Builds a request for a single product; the type string has to match the product's
            // kind, "inapp" or "subs", for the store to return it.
            var queryproductDetailsProductList = new List<QueryProductDetailsParams.Product>();

            var queryproductDetailsProduct = QueryProductDetailsParams.Product.NewBuilder()
                .SetProductId(strProductId)
                .SetProductType(strProductType)
                .Build();

            queryproductDetailsProductList.Add(queryproductDetailsProduct);

            var queryproductDetailsParams = QueryProductDetailsParams.NewBuilder()
                .SetProductList(queryproductDetailsProductList)
                .Build();


            // Blocks until the store replies; a product the store doesn't return adds nothing.
            var productDetailsResult = mBillingClient.QueryProductDetailsAsync(queryproductDetailsParams);
            productDetailsResult.Wait();
            // Appends rather than replaces, so it depends on QueryProductDetails clearing the list
            // beforehand.
            foreach (ProductDetails productDetails in productDetailsResult.Result.ProductDetails)
            {
                mProductDetails.Add(productDetails);
            }
        }

        /**
         * 課金処理
         */
        public BillingResult ItemPurchase(ProductDetails productDetails)
        {
            // One-time products have no subscription offers, so their token stays an empty string.
            string strOfferToken = "";
            // サブスクリプションの場合OfferTokenを取得する
            if (productDetails.GetSubscriptionOfferDetails() != null)
            {
                // Takes the first non-empty offer token; if every token is empty, the empty value
                // from the last offer is used.
                for (int i = 0; i < productDetails.GetSubscriptionOfferDetails().Count; i++)
                {
                    strOfferToken = productDetails.GetSubscriptionOfferDetails()[i].OfferToken;
                    if (strOfferToken != string.Empty)
                    {
                        break;
                    }
                }
            }

            //今回は1つの商品を購入するだけなので、productDetailsParamsListには上記で取得したproductDetailsのみを含める
            var productDetailsParamsList = new List<BillingFlowParams.ProductDetailsParams>();
            productDetailsParamsList.Add(BillingFlowParams.ProductDetailsParams.NewBuilder()
                    .SetProductDetails(productDetails)
                    .SetOfferToken(strOfferToken)
                    .Build()
                );

            BillingFlowParams flowParams = BillingFlowParams.NewBuilder()
                    .SetProductDetailsParamsList(productDetailsParamsList)
                    .Build();

            // The result only tells whether the purchase screen launched; the outcome arrives
            // later in PurchasesUpdatedListener.OnPurchasesUpdated.
            return this.mBillingClient.LaunchBillingFlow(this.mActivity, flowParams);
        }

        /**
         * 消費型アイテムの使用後の後処理
         */
        public void Used_Buy_30days(BillingResponseCode billingResponseCode, bool blMessageOnOff)
        {
            //30日間の全有効期限設定
            SetALLExpDate(Java.Util.CalendarField.Date, 30);
        }

        /**
         * smile付与アイテムの使用後の後処理
         */
        public void Used_Buy_gift150(int intCnt)
        {
            // Read-modify-write of the gift counter and last-buy date in the "Purchase"
            // preferences; a failure shows a toast and leaves the stored values unchanged.
            try
            {
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("Purchase", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                // A missing key starts from 0, so the first purchase of quantity 1 stores 1.
                int intNum = pref.GetInt("puyotto_gift150_num", 0) + intCnt;
                editor.PutInt("puyotto_gift150_num", intNum); // 値を保存

                //現在時刻取得
                Java.Util.Calendar nowCal = Java.Util.Calendar.GetInstance(new Java.Util.Locale("ja", "JP", "JP"));
                // Only the instant from nowCal is used; SimpleDateFormat renders it with its own
                // default calendar and time zone as "yyyy/MM/dd HH:mm:ss".
                string strDate = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss").Format(nowCal.Time);

                editor.PutString("puyotto_gift150_lastbuydate", strDate); // 値を保存
                // Commit writes synchronously before the editor and preferences wrappers are
                // disposed.
                editor.Commit();
                editor.Dispose();
                pref.Dispose();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, "寄付の口数を保存に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /**
         * 定期購入アイテムの使用後の後処理
         */
        public void Used_Buy_Subs(BillingResponseCode billingResponseCode, bool blMessageOnOff)
        {
            // A static flag, so every reader of ViewModelMain sees the subscription as active for
            // the rest of the process.
            ViewModelMain.blSubs = true;
        }

        /**
         * 定期購入開始日を保存する（EpochTime）
         */
        private void SaveSubsExpDateFromEpochTime(long lngEpochTime)
        {
            try
            {
                // PurchaseTime is epoch milliseconds; the stored string is that purchase instant
                // itself, formatted in local time.
                string stringDate = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss").Format(new Java.Util.Date(lngEpochTime));

                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutString("SubsExpDate", stringDate);
                editor.Commit();
                editor.Dispose();
                pref.Dispose();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, "定期購入開始日の記録に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /**
         * ALLの有効期限切れ日時をセットする
         */
        public void SetALLExpDate(Java.Util.CalendarField calendarField, int intAddDays)
        {
            //30日間の全有効期限設定
            Java.Util.Calendar nowCal = Java.Util.Calendar.GetInstance(new Java.Util.Locale("ja", "JP", "JP"));
            //現在時刻x日 追加
            nowCal.Add(calendarField, intAddDays);
            // Adding 30 to the date field of 10:00 on the 1st of a 31-day month gives 10:00 on the
            // 31st of the same month, formatted the same way.
            string strNowDataTime = new Java.Text.SimpleDateFormat("yyyy/MM/dd HH:mm:ss").Format(nowCal.Time);

            try
            {
                // All fifteen keys receive the identical string in a single commit, so every
                // listed mode shares one expiry.
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("Rewarded", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutString("HeartDelModeExpDate", strNowDataTime);
                editor.PutString("NotHeartDelModeExpDate", strNowDataTime);
                editor.PutString("HeartNotTraceModeExpDate", strNowDataTime);
                editor.PutString("PrizmDelModeExpDate", strNowDataTime);
                editor.PutString("PrizmNotTraceModeExpDate", strNowDataTime);
                editor.PutString("ChancePuyoDelModeExpDate", strNowDataTime);
                editor.PutString("ChancePuyoNotTraceModeExpDate", strNowDataTime);
                editor.PutString("OjamaDelModeExpDate", strNowDataTime);
                editor.PutString("NazoriExpDate", strNowDataTime);
                editor.PutString("AutoAnalyzeModeExpDate", strNowDataTime);
                editor.PutString("NurikaeSupportModeExpDate", strNowDataTime);
                editor.PutString("DoujiDelModeExpDate", strNowDataTime);
                editor.PutString("OneRensaModeExpDate", strNowDataTime);
                editor.PutString("NazoriSupportModeExpDate", strNowDataTime);
                editor.PutString("ViewExpDate", strNowDataTime);
                editor.Commit();
                editor.Dispose();
                pref.Dispose();
            }
            catch (System.Exception e)
            {
                // On failure only a toast appears; earlier expiry strings stay as they were.
                Toast.MakeText(Android.App.Application.Context, "全有効期限設定処理に失敗しました" + e.Message, ToastLength.Long).Show();
            }
        }

        /**
         * 購入処理の結果
         */
        public int PurchasesUpdatedResult(BillingResponseCode billingResponseCode, bool blMessageOnOff)
        {
            // The method returns 1 whether or not saving succeeds.
            int resultCode = 1;

            try
            {
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("Purchase", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                // Stores the response code's ToString text together with the message flag,
                // overwriting the previous result.
                editor.PutString("BillingResponseCode", billingResponseCode.ToString()); // 値を保存
                editor.PutBoolean("MessageOnOff", blMessageOnOff); // 値を保存
                editor.Commit();
                editor.Dispose();
                pref.Dispose();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, "購入結果の処理に失敗しました。" + e.Message, ToastLength.Long).Show();
            }

            return resultCode;
        }

        /**
         * 課金状態を保存する
         */
        public void SavePurchaseValueToPref(string strProductID, string skuType, bool value)
        {
            try
            {
                // Each product ID is its own boolean key in the "Purchase" file; the latest call
                // for an ID decides its value.
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences("Purchase", FileCreationMode.Private);
                ISharedPreferencesEditor editor = pref.Edit();
                editor.PutBoolean(strProductID, value); // 値を保存
                editor.Commit();
                pref.Dispose();
                editor.Dispose();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(Android.App.Application.Context, "課金状態の保存処理に失敗しました。" + e.Message, ToastLength.Long).Show();
            }
        }

        /**
         * 切断処理
         */
        public void EndConnection()
        {
            // Skips the call when the client never connected or has already been ended.
            if (this.mBillingClient.IsReady) //接続していたら
            {
                this.mBillingClient.EndConnection();
            }
        }
    }

    /**
     * 再接続のためのListenerクラス
     */
    public class BillingClientStateListener : Java.Lang.Object, IBillingClientStateListener
    {
        /// <summary>
        /// Back reference used to run the queries after setup and to reach the client for
        /// reconnecting.
        /// </summary>
        private readonly BillingSupport mBillingSupport;

        /**
         * コンストラクタ
         */
        public BillingClientStateListener(BillingSupport billingSupport)
        {
            this.mBillingSupport = billingSupport;
        }   

        /// <summary>
        /// Only an OK setup runs the queries, purchases first and then product details; any other
        /// code leaves the stored flags as they were.
        /// </summary>
        public void OnBillingSetupFinished(BillingResult billingResult)
        {
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {

                //アイテムを購入済みか確認する処理
                this.mBillingSupport.QueryPurchases();
                //アイテム情報の確認処理
                this.mBillingSupport.QueryProductDetails();

            }
        }

        /// <summary>
        /// Reconnects with this same listener, so a successful reconnection reruns both queries
        /// through OnBillingSetupFinished.
        /// </summary>
        public void OnBillingServiceDisconnected()
        {
            //接続中にサービスが切断された場合に呼ばれる（別プランに変更、機内モードオンにしたときなど）
            this.mBillingSupport.mBillingClient.StartConnection(this);
        }
    }


    /**
   * 購入が成功した時に呼ばれるListenerクラス
   */
    public class PurchasesUpdatedListener : Java.Lang.Object, IPurchasesUpdatedListener
    {
        /// <summary>
        /// Back reference through which each update reaches HandlePurchase, the preference writers
        /// and the activity for dialogs.
        /// </summary>
        private readonly BillingSupport mBillingSupport;

        public PurchasesUpdatedResponseCodeListener mPurchasesUpdatedResponseCodeListener;

        /**
         * コンストラクタ
         */
        public PurchasesUpdatedListener(BillingSupport billingSupport)
        {
            this.mBillingSupport = billingSupport;
        }

        /**
         * 購入が正常に終了したときに処理
         */
        public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases)
        {
            // Exceptions from the handlers or the dialogs end up in one toast, and blMode is then
            // not reset.
            try
            {
                //正常な場合
                if (billingResult.ResponseCode == BillingResponseCode.Ok && purchases != null)
                {
                    // Each purchase is handled with messages on, so a 30-day item is consumed and
                    // extends the expiry dates before its flag is saved.
                    foreach (Purchase purchase in purchases)
                    {
                        //購入に成功した場合
                        mBillingSupport.HandlePurchase(purchase, true);
                        // Only the first product ID is matched; unknown IDs are handled but get no
                        // flag.
                        switch (purchase.Products[0])
                        {
                            case "puyotto_30days":
                                mBillingSupport.SavePurchaseValueToPref(purchase.Products[0], "inapp", true);
                                break;
                            case "puyotto_gift150":
                                mBillingSupport.SavePurchaseValueToPref(purchase.Products[0], "inapp", true);
                                break;
                            case "puyotto_subs":
                                mBillingSupport.SavePurchaseValueToPref(purchase.Products[0], "subs", true);
                                break;
                        }
                    }

                    //成功時の処理
                    mBillingSupport.PurchasesUpdatedResult(billingResult.ResponseCode, true);

                    //アラートダイアログを生成
                    MaterialAlertDialogBuilder alert = new MaterialAlertDialogBuilder(mBillingSupport.mActivity);
                    // The close button's handler is empty; a MaterialAlertDialogBuilder button
                    // dismisses the dialog by default.
                    alert.SetTitle("購入成功");
                    alert.SetMessage("ご購入ありがとうございました。");
                    //アラートダイアログのネガティブボタンがクリックされた時
                    alert.SetNegativeButton("閉じる", (s, args) =>
                    {

                    });
                    //アラートダイアログを表示
                    alert.Show();
                }
                else if (billingResult.ResponseCode == BillingResponseCode.UserCanceled)
                {
                    //エラー処理

                    //アラートダイアログを生成
                    MaterialAlertDialogBuilder alert = new MaterialAlertDialogBuilder(mBillingSupport.mActivity);
                    // Unlike the failure branch, a cancellation stores no response code in
                    // preferences.
                    alert.SetTitle("購入キャンセル");
                    alert.SetMessage("購入がキャンセルされました。");
                    //アラートダイアログのネガティブボタンがクリックされた時
                    alert.SetNegativeButton("閉じる", (s, args) =>
                    {

                    });
                    //アラートダイアログを表示
                    alert.Show();

                }
                else
                {
                    //エラー処理
                    mBillingSupport.PurchasesUpdatedResult(billingResult.ResponseCode, true);

                    // Any other code is stored and shown to the user as the response code's text.
                    MaterialAlertDialogBuilder alert = new MaterialAlertDialogBuilder(mBillingSupport.mActivity);
                    alert.SetTitle("購入失敗");
                    alert.SetMessage("購入に失敗しました。応答値：" + billingResult.ResponseCode.ToString());
                    //アラートダイアログのネガティブボタンがクリックされた時
                    alert.SetNegativeButton("閉じる", (s, args) =>
                    {

                    });
                    //アラートダイアログを表示
                    alert.Show();
                }
                // Reached after any of the three branches, but only when nothing above threw.
                mBillingSupport.blMode = false;
            }
            catch (System.Exception e)
            {
                // The toast text reads as a failure to check the purchase result, followed by the
                // exception message.
                Toast.MakeText(Application.Context, "購入結果の確認処理に失敗しました。" + e.Message, ToastLength.Long).Show();
            }
        }
    }
}
