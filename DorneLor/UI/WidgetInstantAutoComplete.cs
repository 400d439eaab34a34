/*
 * An autocomplete box that accepts one digit and offers a fixed list of four entries as its
 * drop-down. The drop-down opens as soon as the field gains focus, even when it is empty. Picking
 * an entry writes that entry's index into the field instead of its text.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using ZalnoRen.Domain;
using System.Collections.Generic;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Android.Views;
using Android.Util;

namespace DorneLor.UI
{
    public class WidgetInstantAutoComplete : AutoCompleteTextView
    {
        public List<Codeset> Codesets { get; set; }

        public WidgetInstantAutoComplete(Context context) : base(context) { Initialize(); }
        public WidgetInstantAutoComplete(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(); }
        public WidgetInstantAutoComplete(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Initialize(); }

        /// <summary>
        /// Drop-down entries; an entry's position is the digit written to the field when it is
        /// chosen.
        /// </summary>
        string[] arr = { "-",
                         "Mitglied",
                         "Eigenbestandsbesitzer",
                         "Behälterbesitzer" };

        private void Initialize()
        {
            this.Adapter = new ArrayAdapter(base.Context,
                                                   Android.Resource.Layout.SimpleDropDownItem1Line,
                                                   arr);
            // Digits only and at most one character, so the field holds a single index from 0 to
            // 9.
            this.KeyListener = DigitsKeyListener.GetInstance("0123456789");
            this.InputType = InputTypes.ClassNumber;
            this.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(1) });
        }


        /// <summary>
        /// Returning true lets filtering run at any text length, including empty, so all entries
        /// can be listed.
        /// </summary>
        public override bool EnoughToFilter()
        {
            return true;
        }

        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);

			if (gainFocus && Adapter != null)
			{
				// Filtering on empty text before ShowDropDown makes the list show every entry.
				PerformFiltering("", 0);
				ShowDropDown();
			}
        }
        protected override void PerformFiltering(Java.Lang.ICharSequence text, int keyCode)
        {
            base.PerformFiltering(text, keyCode);
        }

        /// <summary>
        /// Picking the third entry writes "2"; text that matches no entry writes "0", the same as
        /// the first entry.
        /// </summary>
        protected override void ReplaceText(Java.Lang.ICharSequence text)
        {
            int index = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == text.ToString())
                    index = i;
            }
                
            Text = index.ToString();
        }
    }
}
