/*
 * A FrameLayout that measures itself and its children at the hardware screen size from
 * LayerService, whatever size the parent offers, and that runs its own drawing.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Android.Views.View;

namespace PuyottoAnlyzer
{
    public class FullscreenOverlayLayout : FrameLayout
    {
        public FullscreenOverlayLayout(Context context) : base(context)
        {
            Initialize();
        }

        public FullscreenOverlayLayout(Context? context, IAttributeSet? attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FullscreenOverlayLayout(Context? context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // ViewGroups skip OnDraw by default, and clearing this flag lets drawing on this
            // layout run.
            SetWillNotDraw(false);
        }

        // 大きさを指定
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // サイズセット
            int intWidth = LayerService.intHardwareWidth;
            int intHeight = LayerService.intHardwareHeight;
            // The hardware size is set first, then the base measure runs again with exact hardware
            // sizes, whatever the parent's modes, so the layout and its children take the full screen.
            SetMeasuredDimension(intWidth, intHeight);

            // 再計測
            base.OnMeasure(MeasureSpec.MakeMeasureSpec(intWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(intHeight, MeasureSpecMode.Exactly));
        }
    }
}
