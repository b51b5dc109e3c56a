/*
 * Backs a dictionary editor. A thread-pool thread fills Words first with the user dictionary's
 * entries and then with the admin default dictionary's, skipping entries listed as removed and any
 * already shown. The UI commands then add, rename, remove, save or reset entries through one
 * ZALDERENDictionaryManager. Edits go into the manager's user dictionary as they happen, and only
 * Save, which CleanUp also runs, writes it out. Initialise must run first, because it creates the
 * manager and starts the load that creates Words. The _isLoading flag is written by the worker and
 * read by the add command, which is ignored until the load ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using MiraTix.Common;
using MiraTix.Manager;
using MiraTix.CALTETIA.Common;
using ElbeNor.Model;
using Microsoft.Windows.Controls;
using MessageBox = Microsoft.Windows.Controls.MessageBox;
using ViewModelSupport;
using System.Threading;

namespace ElbeNor.ViewModel
{
    public class EditDictionaryViewModel : ViewModelBase
    {
        ZALDERENDictionaryManager _zalderenDictionaryManager;

        /// <summary>
        /// Volatile because the loader thread writes it and UI commands read it. It is true from
        /// LoadWordsAsync until LoadWords finishes.
        /// </summary>
        volatile bool _isLoading;

    //##### PROPERTIES #####//

        public ObservableCollection<EditWord> Words
        {
            get { return Get(() => Words); }
            set { Set(() => Words, value); }
        }

        public Visibility SaveMsgVisibility
        {
            get { return Get(() => SaveMsgVisibility, @default: Visibility.Hidden); }
            set { Set(() => SaveMsgVisibility, value); }
        }

    //##### COMMAND EVENTS #####//

        public void Execute_AddClick()
        {
            // Ignored while loading, since the loader replaces Words and then fills it.
            if (this._isLoading)
                return;

            // Adds one blank row at the top unless the top row is already blank, so repeated
            // clicks never stack empty rows. A blank row has an empty original name, which
            // UpdateWord treats as a new entry.
            if (this.Words.Count == 0 || !string.IsNullOrWhiteSpace(this.Words[0].Name))
                this.Words.Insert(0, new EditWord(string.Empty));
        }
        
        public void Execute_RemoveClick(object arg)
        {
            // An argument that is not an IList does nothing, and items that are not EditWord are
            // skipped.
            var list = arg as IList;
            if (list == null)
                return;

            RemoveWords(list.OfType<EditWord>());
        }

        public void Execute_SaveClick()
        {
            Save();
        }

        public void Execute_ResetClick()
        {
            if (MessageBox.Show("Are you sure you want to reset to the default dictionary?", "Reset Dictionary", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            this.ResetDictionary();
        }

    //##### PRIVATE MEMBERS #####//

        private void LoadWordsAsync()
        {
            // Set here, before queuing, so the add command is blocked from this moment rather than
            // from when the worker starts.
            this._isLoading = true;
            ThreadPool.QueueUserWorkItem(LoadWords);
        }

        private void LoadWords(object arg)
        {
			this._isLoading = true;
			// Runs on a thread-pool thread, so the collection is swapped on the UI thread; later
			// adds are marshalled one at a time through AddWord.
			App.UiInvoke(() => this.Words = new ObservableCollection<EditWord>());
            this._zalderenDictionaryManager.LoadUserDictionary();

            // User entries go in first, so when the default dictionary repeats a word (ignoring
            // case) the user's spelling is the one kept. The user dictionary's Removed list is
            // also applied to its own entries.
            var wordsList = this.loadWords(this._zalderenDictionaryManager.UserDictionary, this._zalderenDictionaryManager.UserDictionary.Removed);
            this.AddWords(wordsList);

            // The default dictionary is read from a fixed file name in the admin folder, and words
            // the user removed from it stay hidden.
            var dictPath = Path.Combine(UserProfile.SingletonInstance.AdminPath, "ZALDERENDictionary.dic");
            var zalderenDict = this._zalderenDictionaryManager.LoadDictionary(dictPath);
            wordsList = this.loadWords(zalderenDict, this._zalderenDictionaryManager.UserDictionary.Removed);
            this.AddWords(wordsList);

            this._isLoading = false;
        }

        /// <summary>
        /// Combines the words with the phrases, passing back a list of strings, sorted alphabetically
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="removedList">used to determine if a word has been removed from the default dictionary and 
        /// therefore should not be displayed</param>
        /// <returns></returns>
        private IEnumerable<string> loadWords(ZALDERENDictionary dictionary, IEnumerable<string> removedList)
        {
            // A null dictionary yields an empty list. Example: words [pear] and phrases [Apple,
            // kiwi] with removed [APPLE] give [kiwi, pear] after the case-insensitive removal and
            // the default string sort.
            var wordsList = new List<string>();
            if (dictionary == null)
                return wordsList;

            wordsList.AddRange(dictionary.Words);
            wordsList.AddRange(dictionary.Phrases);

            if (removedList != null)
                wordsList.RemoveAll(w => removedList.FirstOrDefault(x => x.Equals(w, StringComparison.CurrentCultureIgnoreCase)) != null);

            wordsList.Sort();
            return wordsList;
        }

        private void AddWords(IEnumerable<string> words)
        {
            foreach (var word in words)
                this.AddWord(word);
        }

        private void AddWord(string word)
        {
            // Blank entries are dropped, and a name already in Words, ignoring case, is not added
            // twice.
            if (string.IsNullOrWhiteSpace(word))
                return;

			if (this.findWord(word) == null)
				App.UiInvoke(()=>this.Words.Add(new EditWord(word)));
        }

        private int AddNewWord(string word)
        {
            // The new name is stored as a phrase in the user dictionary and then placed so Words
            // stays sorted. The index is handed back through UpdateWord.
            this._zalderenDictionaryManager.UserDictionary.AddPhrase(word);
            var newEWord = new EditWord(word);
            var newIndex = this.determinInsertIndexFor(newEWord, this.Words);
            this.Words.Insert(newIndex, newEWord);
            return newIndex;
        }

        private void RemoveWords(IEnumerable<EditWord> words)
        {
            // Copies the lazily filtered sequence first, because removing from Words can change
            // the caller's list if that list tracks Words, which would break the enumeration.
            foreach (var word in new List<EditWord>(words))
                this.RemoveWord(word);
        }

        private void RemoveWord(EditWord word)
        {
            // Blank rows, such as a fresh row from the add command, are left in place. Otherwise
            // the name leaves the user dictionary first and the row leaves Words second.
            if (word == null || string.IsNullOrWhiteSpace(word.Name))
                return;

            this.RemoveWord(word.Name);
            this.Words.Remove(word);
        }

        private void RemoveWord(string word)
        {
            this._zalderenDictionaryManager.UserDictionary.RemovePhrase(word);
        }

        /// <summary>
        /// Returns -1 when no row was added: the word is unchanged, its new name is blank, or the
        /// new name already exists.
        /// </summary>
        public int UpdateWord(EditWord word)
        {
            if (!word.HasChanged)
                return -1;

            string newName = word.Name;
            // Restores the original name so the removals below act on the entry as it was stored,
            // not on the edited text.
            word.Name = word.OriginalName;

            // if it's now empty string then remove from list
            if (string.IsNullOrWhiteSpace(word.Name))
                this.Words.Remove(word);

            if (string.IsNullOrWhiteSpace(newName))
            {
                this.RemoveWord(word);
                return -1;
            }

            // Example: renaming 'colr' to 'Color' while 'color' is shown returns here and the row
            // keeps 'colr'. Otherwise 'colr' is removed and 'Color' is inserted at its sorted
            // index, which is returned.
            if (findWord(newName) != null)
                return -1; // nothing changed, it's already present in the dictionary

            this.RemoveWord(word);
            return this.AddNewWord(newName);
        }

        private void Save()
        {
			this._zalderenDictionaryManager.SaveUserDictionary();
        }

        private void ResetDictionary()
        {
            // The reset is saved at once, and the list is rebuilt from scratch on the worker,
            // which replaces Words.
            this._zalderenDictionaryManager.UserDictionary.ResetDictionary();
            this._zalderenDictionaryManager.UserDictionary.Save();
            LoadWordsAsync();
        }

    //#########################//

        public void Initialise()
        {
            this.SaveMsgVisibility = Visibility.Hidden;

            // Both paths come from the signed-in user's profile; the manager must exist before the
            // load starts.
            this._zalderenDictionaryManager = new ZALDERENDictionaryManager(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, UserProfile.SingletonInstance.AdminPath);
            LoadWordsAsync();
        }

        public void CleanUp()
        {
            // Saves before dropping the manager. Unless a load is still running, any call after
            // this finds a null manager and Words.
            this.Save();
            if (this._isLoading)
                return;
            this.Words = null;
            this._zalderenDictionaryManager = null;
        }

		/// <summary>
		/// Checks for the existence of a word (ignoring case) in the local collection
		/// </summary>
		/// <param name="word">Word to locate in the local collection,ignoring case</param>
		/// <returns>The word, or null if no exact match was found</returns>
		private EditWord findWord(string word)
		{
			return (from EditWord w in this.Words
			        where w.Name.Equals(word, StringComparison.CurrentCultureIgnoreCase)
			        select w).FirstOrDefault();
		}

        /// <summary>
        /// returns the index to put item into inCollection preserving ordering
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="inCollection"></param>
        /// <returns></returns>
        private int determinInsertIndexFor<T>(T item, IEnumerable<T> inCollection) where T : IComparable
        {
            // When the item is absent, List<T>.BinarySearch returns the bitwise complement of the
            // next larger element's index, and ~ turns that into an insert position. Example:
            // searching 'b' in [a, c] returns ~1, so the result is 1. The list must already be
            // sorted by the same comparison.
            return ~inCollection.ToList().BinarySearch(item);
        }
    }
}
