/*
 * Holds the three views of one product_row item, looked up once when the holder is created so that
 * binding only sets their text and state.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Button;
using Google.Android.Material.TextView;

namespace PuyottoAnlyzer
{
    public class ProductViewHolder : RecyclerView.ViewHolder
    {
        public MaterialTextView tvProductName;
        public MaterialTextView tvProductDescription;
        /// <summary>
        /// Price and detail button; the adapter sets its text, click handler and enabled state.
        /// </summary>
        public MaterialButton btnProductDetail;

        public ProductViewHolder(View itemView) : base(itemView)
        {
            tvProductName = itemView.FindViewById<MaterialTextView>(Resource.Id.tvProductName);
            tvProductDescription = itemView.FindViewById<MaterialTextView>(Resource.Id.tvProductDescription);
            btnProductDetail = itemView.FindViewById<MaterialButton>(Resource.Id.btnProductDetail);
        }
    }
}
