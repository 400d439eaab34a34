/*
 * Draws one horizontal value bar on a fixed scale from 88 to 124, on which 100 sits a third of the
 * way across. The width is split into 36 units, with gray ticks at 88, 100, 112 and 124. A white
 * band, inset by the margin dimension, covers the middle, and a blue bar from the 100 tick to the
 * value is painted over it. Values above 124 or below 88 get a white V-shaped cut at that end. The
 * colour set is chosen once, when the view is built, from RedBreedMode.
 */
using Android.Content;
using Android.Graphics;
using ZalnoRen.Domain;
using Android.Views;
using DorneLor.Helpers;
using Android.Util;

namespace DorneLor.UI
{
    public class WidgetBreedValuesBar : View
    {
        private Context _context;

        private Paint _paintBlue;
        private Paint _paintGray;
        private Paint _paintWhite;
        private Paint _paintGreen;

        private float _density;

        private int _margin;

        /// <summary>
        /// Scale value to draw; 0 means no value and draws only the ticks and the white band.
        /// Setting it doesn't redraw the view by itself.
        /// </summary>
        private int _value;
        public int Value { get { return _value; } set { _value = value; } }

        public bool RedBreedMode { get; internal set; }

        /// <summary>
        /// RedBreedMode is set before Initialize because Initialize picks the paints from it; the
        /// constructors used for layout inflation leave it false and so get the dark blue and light
        /// green set.
        /// </summary>
        public WidgetBreedValuesBar(Context context, bool redBreedMode) : base(context) { RedBreedMode = redBreedMode; _context = context; Initialize(); }
        public WidgetBreedValuesBar(Context context, IAttributeSet attrs) : base(context, attrs) { _context = context; Initialize(); }
        public WidgetBreedValuesBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { _context = context; Initialize(); }

        private void Initialize()
        {
            _density = _context.Resources.DisplayMetrics.Density;
            // Vertical inset in pixels of the white band and the bar, from the breedValuesMargin
            // dimension.
            _margin = (int)this.Resources.GetDimension(Resource.Dimension.breedValuesMargin);

            // Only the blue and green paints differ between the two modes; gray and white use the
            // same colours in both.
            if (RedBreedMode)
            {
                _paintBlue = new Paint(PaintFlags.AntiAlias);
                _paintBlue.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarLightBlue);
                _paintBlue.StrokeWidth = 2.0f;
                _paintGray = new Paint(PaintFlags.AntiAlias);
                _paintGray.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarGray);
                _paintGray.StrokeWidth = 2.0f;
                _paintWhite = new Paint(PaintFlags.AntiAlias);
                _paintWhite.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarWhite);
                _paintGreen = new Paint(PaintFlags.AntiAlias);
                _paintGreen.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarGreen);
            }
            else
            {
                _paintBlue = new Paint(PaintFlags.AntiAlias);
                _paintBlue.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarDarkBlue);
                _paintBlue.StrokeWidth = 2.0f;
                _paintGray = new Paint(PaintFlags.AntiAlias);
                _paintGray.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarGray);
                _paintGray.StrokeWidth = 2.0f;
                _paintWhite = new Paint(PaintFlags.AntiAlias);
                _paintWhite.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarWhite);
                _paintGreen = new Paint(PaintFlags.AntiAlias);
                _paintGreen.Color = this.Resources.GetColor(Resource.Color.breedvalues_valueBarLightGreen);
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            //Skala 88 - 100 - 112 - 124 ist insgesamt 36 Eienheiten breit
            var unit = (float)this.Width / 36.0f;

            // Signed distance from the 100 tick. A width of 360 gives unit 10, so value 106 gives
            // +60 and value 94 gives -60.
            var adjust = (float)((this.Value - 100) * unit);

            var sectionL = unit * 12.0f;
            var sectionM = unit * 24.0f;
            var sectionR = unit * 36.0f;

            // The ticks run the full height; the white band drawn next covers their middle, so
            // they show only within the top and bottom margins.
            canvas.DrawLine(0, 0, 0, this.Height, _paintGray);
            canvas.DrawLine(sectionL, 0, sectionL, this.Height, _paintGray);
            canvas.DrawLine(sectionM, 0, sectionM, this.Height, _paintGray);
            canvas.DrawLine(sectionR, 0, sectionR, this.Height, _paintGray);

            canvas.DrawRect(0, _margin, this.Width, this.Height - _margin, _paintWhite);

            if (Value != 0)
            {
                // Exactly 100 would give a zero-width bar, so it gets a one-unit stub to the right
                // of the tick.
                if (Value == 100)
                    canvas.DrawRect(sectionL, _margin, sectionL + unit, this.Height - _margin, _paintBlue);
                if (Value > 100)
                    canvas.DrawRect(sectionL, _margin, sectionL + adjust, this.Height - _margin, _paintBlue);
                // The left edge is passed before the right one so the rectangle is not inverted:
                // with width 360, value 94 paints from x 60 to 120.
                if (Value < 100)
                    canvas.DrawRect(sectionL + adjust, _margin, sectionL, this.Height - _margin, _paintBlue);

                // Depth of the V cut in pixels, not scaled by screen density.
                var offset = 20;
                //Balken hinter ">= 124"
                if (Value > 124)
                {
                    Path p = new Path();
                    p.MoveTo(this.Width, this.Height / 2);
                    p.LineTo(this.Width - offset, _margin);
                    p.LineTo(this.Width, _margin);
                    p.LineTo(this.Width, this.Height - _margin);
                    p.LineTo(this.Width - offset, this.Height - _margin);
                    p.LineTo(this.Width, this.Height / 2);

                    canvas.DrawPath(p, _paintWhite);
                }
                //Balken vor "<=88"
                if (Value < 88)
                {
                    Path p = new Path();
                    p.MoveTo(0, this.Height / 2);
                    p.LineTo(offset, _margin);
                    p.LineTo(0, _margin);
                    p.LineTo(0, this.Height - _margin);
                    p.LineTo(offset, this.Height - _margin);
                    p.LineTo(0, this.Height / 2);

                    canvas.DrawPath(p, _paintWhite);
                }
            }


        }
    }
}
