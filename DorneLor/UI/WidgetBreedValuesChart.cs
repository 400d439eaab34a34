/*
 * Builds a stacked chart of breed values as rows of views: a scale row on top, then one row per
 * entry in Values with a name, a dimension, a WidgetBreedValuesBar, the number and a unit. Nothing
 * is built until Initialize is called, so Values and RedBreedMode have to be set first. Each call
 * appends a new scale row and new value rows without removing earlier ones. Every row is half the
 * breedValuesRowHeight dimension high and uses the breedvalues background colour.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace DorneLor.UI
{
    public class WidgetBreedValuesChart : Android.Widget.LinearLayout
    {
        private Context _context;
        private float _density;

        private int _margin;
        private float _textsize;

        /// <summary>
        /// Each entry's Key is the number shown and drawn as a bar. Its Value array needs at least
        /// three strings, name, dimension and unit in that order, or Initialize throws an index
        /// error.
        /// </summary>
        private List<KeyValuePair<int, string[]>> _values = new List<KeyValuePair<int, string[]>>();
        public List<KeyValuePair<int, string[]>> Values { get { return _values; } set { _values = value; } }
        /// <summary>
        /// Read only in Initialize, when each bar is constructed; changing it later doesn't
        /// recolour bars already built.
        /// </summary>
        public bool RedBreedMode { get; set; }

        public WidgetBreedValuesChart(Context context) : base(context) { _context = context; }
        public WidgetBreedValuesChart(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { _context = context; }
        public WidgetBreedValuesChart(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { _context = context; }

        /// <summary>
        /// An empty Values list still yields the scale row on its own.
        /// </summary>
        public void Initialize()
        {
            _density = _context.Resources.DisplayMetrics.Density;
            _margin = (int)this.Resources.GetDimension(Resource.Dimension.breedValuesMargin);
            // Text size in scaled pixels. It is set on each label after SetTextAppearance so that
            // it overrides the size that style brings.
            _textsize = 10.0f;

            AddScaleRow();

            foreach (var piValueGroup in Values)
            {
                var layout = new LinearLayout(_context);
                // Half of breedValuesRowHeight with integer division: the dimension is cast to int
                // first, so 41 pixels gives 20-pixel rows.
                layout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)this.Resources.GetDimension(Resource.Dimension.breedValuesRowHeight) / 2);
                layout.SetBackgroundColor(this.Resources.GetColor(Resource.Color.breedvalues_background));

                var labelName = new TextView(_context);
                // Width 0 with a weight lets the row split its width by weights: name 2, dimension
                // 1.2, bar 4, value 0.6 and unit 1.2. That is 9 in total, so the bar gets 4/9 of
                // the space left after the margins.
                labelName.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent) { Weight = 2 };
                ((LinearLayout.LayoutParams)labelName.LayoutParameters).RightMargin = _margin;
                ((LinearLayout.LayoutParams)labelName.LayoutParameters).Gravity = GravityFlags.CenterVertical;
                labelName.Text = piValueGroup.Value[0];
                labelName.SetTextAppearance(_context, Android.Resource.Style.TextAppearanceMaterialSmall);
                labelName.TextSize = _textsize;
                labelName.SetTypeface(null, TypefaceStyle.Bold);
                labelName.SetSingleLine(true);
                layout.AddView(labelName);

                var labelDimension = new TextView(_context);
                labelDimension.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent) { Weight = 1.2f };
                ((LinearLayout.LayoutParams)labelDimension.LayoutParameters).RightMargin = _margin;
                ((LinearLayout.LayoutParams)labelDimension.LayoutParameters).Gravity = GravityFlags.CenterVertical;
                labelDimension.Text = piValueGroup.Value[1];
                labelDimension.SetTextAppearance(_context, Android.Resource.Style.TextAppearanceMaterialSmall);
                labelDimension.TextSize = _textsize;
                labelDimension.SetSingleLine(true);
                layout.AddView(labelDimension);

                // The mode goes through the constructor because the bar picks its colours while it
                // is being constructed.
                var barGraph = new WidgetBreedValuesBar(_context, RedBreedMode);
                barGraph.RedBreedMode = this.RedBreedMode;
                // Height MatchParent makes the bar fill the row's height, while the labels wrap
                // their text and are centred vertically.
                barGraph.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent) { Weight = 4 };
                barGraph.Value = piValueGroup.Key;
                layout.AddView(barGraph);

                var labelValue = new TextView(_context);
                labelValue.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent) { Weight = 0.6f };
                ((LinearLayout.LayoutParams)labelValue.LayoutParameters).LeftMargin = _margin;
                ((LinearLayout.LayoutParams)labelValue.LayoutParameters).Gravity = GravityFlags.CenterVertical;
                // The same Key drives both the bar and this label, so 106 is drawn as a bar six
                // units right of the 100 tick and printed as 106.
                labelValue.Text = piValueGroup.Key.ToString();
                labelValue.SetTextAppearance(_context, Android.Resource.Style.TextAppearanceMaterialSmall);
                labelValue.TextSize = _textsize;
                labelValue.Typeface = Typeface.DefaultBold;
                labelValue.SetSingleLine(true);
                layout.AddView(labelValue);

                var labelUnit = new TextView(_context);
                labelUnit.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent) { Weight = 1.2f };
                ((LinearLayout.LayoutParams)labelUnit.LayoutParameters).LeftMargin = _margin;
                ((LinearLayout.LayoutParams)labelUnit.LayoutParameters).Gravity = GravityFlags.CenterVertical;
                labelUnit.Text = piValueGroup.Value[2];
                labelUnit.SetTextAppearance(_context, Android.Resource.Style.TextAppearanceMaterialSmall);
                labelUnit.TextSize = _textsize;
                labelUnit.SetSingleLine(true);
                layout.AddView(labelUnit);

                this.AddView(layout);
            }
        }
        /// <summary>
        /// Adds the row holding the 88 to 124 labels. Spacers weighted 2 and 1.2, the same weights
        /// as the name and unit columns, flank a scale view of weight 6.2, and each spacer's inner
        /// margin is twice _margin.
        /// </summary>
        private void AddScaleRow()
        {
            var layout = new LinearLayout(_context);
            layout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)this.Resources.GetDimension(Resource.Dimension.breedValuesRowHeight) / 2);
            layout.SetBackgroundColor(this.Resources.GetColor(Resource.Color.breedvalues_background));

            var viewLeft = new View(_context);
            viewLeft.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent) { Weight = 2 };
            ((LinearLayout.LayoutParams)viewLeft.LayoutParameters).RightMargin = _margin*2;
            layout.AddView(viewLeft);

            var viewScale = new WidgetBreedValuesScale(_context);
            viewScale.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent) { Weight = 6.2f };
            layout.AddView(viewScale);

            var viewRight = new View(_context);
            viewRight.LayoutParameters = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.MatchParent) { Weight = 1.2f };
            ((LinearLayout.LayoutParams)viewRight.LayoutParameters).LeftMargin = _margin * 2;
            layout.AddView(viewRight);

            this.AddView(layout);
        }
    }
}
