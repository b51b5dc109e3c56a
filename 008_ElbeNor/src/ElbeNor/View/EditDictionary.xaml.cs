/*
 * Code-behind for a word-list editor that drives row editing through the IEditableCollectionView
 * of lstWords.Items and leaves data changes to an EditDictionaryViewModel taken from DataContext.
 * An edit starts from the edit command, a double click or the button, and ends by a commit
 * (command or focus loss) or a cancel. After a commit, UpdateWord gives the word's new index, and
 * that item is made current once a deferral passes. The view model is initialised when the window
 * loads and cleaned up when it closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;

using ElbeNor.Model;
using ElbeNor.Controls;
using ElbeNor.Utils;
using ElbeNor.ViewModel;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for EditDictionary.xaml
    /// </summary>
    public partial class EditDictionary : Window
    {
        #region construct / destruct

        public EditDictionary()
        {
            this.InitializeComponent();
        }

        #endregion

        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            var tb = (sender as TextBox);
            tb.SelectAll();
        }

        /// <summary>
        /// Gives keyboard focus to the TextBox as soon as it loads, so typing goes into it.
        /// </summary>
        private void edit_Loaded(object sender, RoutedEventArgs e)
        {
            var t = (sender as TextBox);
            t.Focus();
        }

        /// <summary>
        /// After a short delay, scrolls to and selects the first word and starts editing it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DeferredAction.Create(() =>
            {
                lstWords.ScrollIntoView(lstWords.Items[0]);
                lstWords.SelectedIndex = 0;
                EditWord_Executed(null, null);

            }).Defer(TimeSpan.FromMilliseconds(200));
        }

        private void edit_KeyDown(object sender, KeyEventArgs e)
        {
            var k = e.Key;
        }

        private void WordDoubleClick(object sender, RoutedEventArgs e)
        {
            EditWord_Executed(null, null);
        }

        void CommitEditOnLostFocus(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new focus state; only the change to false commits, so gaining
            // focus does nothing.
            var hasFocus = (bool)e.NewValue;

            if (hasFocus == false)
            {
                CommitEdit_Executed(null, null);
            }
        }

        void EditWord_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView view = lstWords.Items;

            var selectedWord = lstWords.Items.CurrentItem as EditWord;

            // No new edit starts while one is open, so a second double click does not restart the
            // current row.
            if (selectedWord != null && view.IsEditingItem == false)
            {
                view.EditItem(selectedWord);

                // The row container is looked up inside the callback, and the focus move is
                // skipped if it is null; moving Next from the row sends focus on to the next
                // element in tab order.
                App.UiInvoke(() => 
                {
                    var rowContainer = lstWords.ItemContainerGenerator.ContainerFromItem(selectedWord) as UIElement;

                    if (rowContainer != null)
                        rowContainer.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                });
            }
        }

        void CommitEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView view = lstWords.Items;

            // The current item is read before committing, so the same word that was edited is
            // passed to UpdateWord.
            var selectedWord = lstWords.Items.CurrentItem as EditWord;

            if (view.IsEditingItem == true)
            {
                view.CommitEdit();

                // A value of -1 means there is no new position, both when there is no view model
                // and when UpdateWord returns it.
                var newIndex = -1;

                if (DataContext != null)
                {
                    newIndex = (DataContext as EditDictionaryViewModel).UpdateWord(selectedWord);
                }

                if(newIndex != -1)
                {
                    // For example, if UpdateWord returns 5, then after the deferral the item at
                    // index 5 is read again from the list, made current and scrolled into view.
                    DeferredAction.DeferAction(() => 
                    {
                        selectedWord = lstWords.Items[newIndex] as EditWord;
                        lstWords.Items.MoveCurrentTo(selectedWord);
                        lstWords.ScrollIntoView(selectedWord);

                    }, 100);
                }
                
            }
        }

        void CancelEdit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IEditableCollectionView view = lstWords.Items;

            var selectedWord = lstWords.Items.CurrentItem as EditWord;

            // The edit is cancelled only when the current item is the one being edited; afterwards
            // that item is made current again and scrolled into view.
            if (selectedWord != null && view.IsEditingItem == true && view.CurrentEditItem == selectedWord)
            {
                view.CancelEdit();

                lstWords.Items.MoveCurrentTo(selectedWord);
                lstWords.ScrollIntoView(selectedWord);
            }
        }

        void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Deleting is refused while a row is being edited; otherwise every selected item is
            // passed to the view model.
            if (((IEditableCollectionView)lstWords.Items).IsEditingItem)
                return;

            if (DataContext != null)
                (DataContext as EditDictionaryViewModel).Execute_RemoveClick(lstWords.SelectedItems);
        }

        private void Closeform_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Window)
                DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
                return;

            (DataContext as EditDictionaryViewModel).Initialise();
        }

        /// <summary>
        /// Closing lets the view model release its state through CleanUp; the close itself is not
        /// cancelled here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext == null)
                return;

            (DataContext as EditDictionaryViewModel).CleanUp();
        }
    }
}
