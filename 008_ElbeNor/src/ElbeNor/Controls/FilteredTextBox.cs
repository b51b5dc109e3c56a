/*
 * A TextBox that screens typed text before it is inserted, using either a regular expression or a
 * list of refused characters. Setting InputType to numbers, letters or file (in any letter case)
 * picks a built-in pattern and stores it both in Filter and as a compiled Regex. Setting Filter
 * directly leaves the Regex unset, so Filter is then read as a list of characters to refuse. When
 * Filter becomes the file pattern, a tooltip naming the refused characters is attached and shown
 * again each time input is blocked.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElbeNor.Controls
{
    public class FilteredTextBox : TextBox
    {
        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(string), typeof(FilteredTextBox), new UIPropertyMetadata(null, (d, e) =>
        {
            var txt = d as FilteredTextBox;
            // A null or blank InputType changes nothing, so Filter and the Regex keep their
            // earlier values.
            if (string.IsNullOrWhiteSpace(txt?.InputType))
                return;
            // An unrecognised name clears the Regex but leaves Filter as it was, so Filter then
            // works as a list of refused characters.
            txt._regEx = null;
            switch (e.NewValue.ToString().ToLower())
            {
                case "numbers":
                    txt.Filter = Numbers;
                    txt._regEx = new Regex(Numbers);
                    break;
                case "letters":
                    txt.Filter = Letters;
                    txt._regEx = new Regex(Letters);
                    break;
                case "file":
                    txt.Filter = File;
                    txt._regEx = new Regex(File);
                    break;
            }
        }));

        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FilteredTextBox), new UIPropertyMetadata(null, (d, e) =>
        {
            var txt = d as FilteredTextBox;
            if (txt == null)
                return;

            // Only the file pattern gets a tooltip; any other value leaves an earlier tooltip in
            // place.
            if (e.NewValue?.ToString() != File)
                return;
            txt._toolTip = new ToolTip { StaysOpen = false, Content = "The text can't contain any of the following characters\n\t\\/:*?\"<>|" };
            txt.ToolTip = txt._toolTip;
        }));

        private static readonly string Numbers = @"^(\d+)$";
        private static readonly string Letters = @"";
        private static readonly string File = @"^[^\\/:*?""<>|]*$";

        private ToolTip _toolTip;
        private Regex _regEx;

        public FilteredTextBox()
        {
        }

        public string InputType
        {
            get { return (string)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }
        
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (Filter == null)
                return;
            if (_regEx == null)
            {
                // Here Filter is literal text: with Filter "abc", typing "b" is refused because
                // "abc" contains it.
                if (Filter.Contains(e.Text))
                {
                    if (_toolTip != null)
                    {
                        _toolTip.IsOpen = false;
                        // Closing and then reopening makes the tooltip pop up again even if it was
                        // already open.
                        _toolTip.IsOpen = true;
                    }
                    e.Handled = true;
                }
            }
            else
            {
                // Only the newly typed text is tested, not the whole box: with the Numbers
                // pattern, "7" passes and "x" is refused.
                if (!_regEx.IsMatch(e.Text))
                {
                    if (_toolTip != null)
                    {
                        _toolTip.IsOpen = false;
                        _toolTip.IsOpen = true;
                    }
                    e.Handled = true;
                }
            }
            base.OnPreviewTextInput(e);
        }
    }
}
