/*
 * Draws the four scale labels 88, 100, 112 and 124 across its width in the dark blue text colour,
 * sized from its own height on each draw.
 */
using Android.Content;
using Android.Graphics;
using ZalnoRen.Domain;
using Android.Views;
using Android.Util;

namespace DorneLor.UI
{
    public class WidgetBreedValuesScale : View
    {
        private Context _context;
        private Paint _paint;
        private float _density;

        public WidgetBreedValuesScale(Context context) : base(context) { _context = context; Initialize(); }
        public WidgetBreedValuesScale(Context context, IAttributeSet attrs) : base(context, attrs) { _context = context; Initialize(); }
        public WidgetBreedValuesScale(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { _context = context; Initialize(); }

        private void Initialize()
        {
            _density = _context.Resources.DisplayMetrics.Density;
            _paint = new Paint();
            _paint.Color = this.Resources.GetColor(Resource.Color.text_bluedark);
        }

        protected override void OnDraw(Canvas canvas)
        {
            //profile: http://stackoverflow.com/questions/15225763/android-text-approximate-fontsize-and-position-in-canvas

            _paint.TextSize = this.Height / 2;

            var x1 = this.Width / 6f;
            var y1 = this.Height / 4 * 3;

            // Width 360 gives x1 60 and x2 80, so the labels start at 60, 140, 220 and 300; x1 * 5
            // equals x1 + 3 * x2 for any width.
            var x2 = (this.Width - (x1 * 2)) / 3f;
            canvas.DrawText("88", x1, y1, _paint);
            canvas.DrawText("100", x1 + x2, y1, _paint);
            canvas.DrawText("112", x1 + (x2 * 2), y1, _paint);
            canvas.DrawText("124", x1 * 5, y1, _paint);
        }
    }
}
