/*
 * Filters the text typed into a TextBox. Filter holds either a regex pattern or a plain string of
 * banned characters. InputType names a preset ("numbers", "letters" or "file") and writes that
 * preset's pattern into Filter. On each PreviewTextInput, a preset rejects input that fails its
 * regex, and without a preset, input found in the Filter string is rejected. Setting Filter to the
 * file pattern creates a tooltip and a 2-second timer that flash a message on rejected input. Both
 * are static, so every box shares them and the most recent setup replaces the earlier one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;

namespace MiteNor.WPF.AttachedProperties
{
   public class TextBoxFilter
   {
      /// <summary>
      /// The patterns are tested against e.Text, the newly typed text, not the box's full content.
      /// Numbers allows digits only, Letters bans I, O, i, l and 1, and File bans \ / : * ? " &lt;
      /// &gt; |.
      /// </summary>
      private static readonly string Numbers = "^(\\d+)$";
      private static readonly string Letters = "^[^IOili1]*$";
      private static readonly string File = "^[^\\\\/:*?\"<>|]*$";

      private static ToolTip _ToolTip = null;
      private static DispatcherTimer _timer = null;


      #region Filter Property
      public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(string), typeof(TextBoxFilter),
                new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnFilterPropertyChanged)));
      public static string GetFilter(DependencyObject dp)
      {
         return (string)dp.GetValue(FilterProperty);
      }

      public static void SetFilter(DependencyObject dp, string value)
      {
         dp.SetValue(FilterProperty, value);
      }
      #endregion

      #region InputType Property
      public static readonly DependencyProperty InputTypeProperty = DependencyProperty.RegisterAttached("InputType", typeof(string), typeof(TextBoxFilter),
                new FrameworkPropertyMetadata(string.Empty, new PropertyChangedCallback(OnInputTypePropertyChanged)));

      public static string GetInputType(DependencyObject dp)
      {
         return (string)dp.GetValue(InputTypeProperty);
      }

      public static void SetInputType(DependencyObject dp, string value)
      {
         dp.SetValue(InputTypeProperty, value);
      }
      #endregion

      private static void OnFilterPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         var textBox = sender as TextBox;
         if (textBox == null) return;

         // Unsubscribing first keeps one handler per box when Filter changes more than once.
         textBox.PreviewTextInput -= PreviewTextInput;
         // The string == operator compares by value, so any box whose Filter equals the file
         // pattern sets up the tooltip.
         if ((e.NewValue as string) == File)
         {
            _ToolTip = new ToolTip() { Content = "The text can't contain any of the following characters\n\t\\/:*?\"<>|" };
            _timer = new DispatcherTimer(DispatcherPriority.Normal, textBox.Dispatcher);

            _timer.Interval =new TimeSpan(0, 0, 2); // 2 seconds
            _timer.Tick += new EventHandler((object o, EventArgs a) =>
            {
               // Each tick stops the timer and closes the tooltip, so the message disappears about
               // 2 seconds after the last rejection.
               _timer.Stop();
               if (_ToolTip != null)
               {
                  _ToolTip.IsOpen = false;
               }
            });
         }
         textBox.PreviewTextInput += PreviewTextInput;
      }

      private static void OnInputTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
      {
         string inputType = e.NewValue as string;
         // Blank values are ignored and names match without regard to case. An unknown name sets
         // no pattern, so Filter is then read as a list of banned characters.
         if (string.IsNullOrWhiteSpace(inputType)) return;
         switch (inputType.ToLower())
         {
            case "numbers":
               // SetFilter triggers OnFilterPropertyChanged, which subscribes PreviewTextInput, so
               // setting InputType alone turns filtering on.
               TextBoxFilter.SetFilter(sender, TextBoxFilter.Numbers);
               break;
            case "letters":
               TextBoxFilter.SetFilter(sender, TextBoxFilter.Letters);
               break;
            case "file":
               TextBoxFilter.SetFilter(sender, TextBoxFilter.File);
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// The regex comes from InputType, not from Filter, so a pattern written directly into Filter
      /// without a known InputType is treated as a list of banned characters.
      /// </summary>
      private static Regex RegExFor(DependencyObject dp)
      {
         string inputType = GetInputType(dp);
         if (string.IsNullOrWhiteSpace(inputType)) return null;
         switch (inputType.ToLower())
         {
            case "numbers": return new Regex(TextBoxFilter.Numbers);
            case "letters": return new Regex(TextBoxFilter.Letters);
            case "file": return new Regex(TextBoxFilter.File);
            default: return null;
         }
      }

      private static void PreviewTextInput(object sender, TextCompositionEventArgs e)
      {

         var textBox = sender as TextBox;
         if (textBox == null) return;

         string regex = GetFilter(textBox);

         if (string.IsNullOrWhiteSpace(regex)) return;
         Regex boxRegEx = RegExFor(textBox);
         if (boxRegEx == null)
         {
            // Contains tests e.Text as a substring. Example: with Filter "abc", typing "b" is
            // rejected, but the two-character input "ac" passes.
            if (regex.Contains(e.Text))
               e.Handled = true;
         }
         else
         {
            // Example: with InputType "numbers", "5" matches and is kept, while "a" fails and is
            // rejected.
            if (!boxRegEx.IsMatch(e.Text))
               e.Handled = true;
         }

         if (_ToolTip != null)
         {
            textBox.ToolTip = _ToolTip;
            if (e.Handled == true)
            {
               // Closing and reopening the tooltip and restarting the timer makes the 2-second
               // window count from the latest rejection.
               _timer.Stop();
               _ToolTip.IsOpen = false;
               _ToolTip.IsOpen = true;
               _timer.Start();
            }
            else
            {
               // Accepted input closes any message still showing.
               _ToolTip.IsOpen = false;
               _timer.Stop();
            }
         }
      }

   }
}
