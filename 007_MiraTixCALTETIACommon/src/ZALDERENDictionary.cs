using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    /// <summary>
    /// Holds the user's own words and phrases plus a list of entries they removed; HasChanged
    /// tracks unsaved edits and Save clears it.
    /// </summary>
    [Serializable]
    public class ZALDERENDictionary
    {
        [XmlIgnore]
        public string XmlPath { get; set; }
        public const string File_Ext = ".dic";

        private List<string> _words;
        private List<string> _phrases;
        private List<string> _removed;

        public ZALDERENDictionary()
        {
            _words = new List<string>();
            _phrases = new List<string>();
            _removed = new List<string>();
            HasChanged = false;
            XmlPath = string.Empty;
        }

        public ZALDERENDictionary(string savePath) : this()
        {
            XmlPath = savePath;
        }

        [XmlElement("word")]
        public List<string> Words
        {
            get { return _words; }
            set { _words = value; }
        }

        [XmlElement("phrase")]
        public List<string> Phrases
        {
            get { return _phrases; }
            set { _phrases = value; }
        }

        [XmlElement("removed")]
        public List<string> Removed
        {
            get { return _removed; }
            set { _removed = value; }
        }

        #region Add

        /// <summary>
        /// Takes a collection of words and adds them to the dictionary calling AddWord() on each one.
        /// </summary>
        /// <param name="words"> </param>
        public void AddWords(IEnumerable<string> words)
        {
            if (words == null) return;

            foreach (var word in words)
            {
                AddWord(word);
            }
        }

        /// <summary>
        /// if a Word has been added then it has to be taken out of the removedList
        /// </summary>
        /// <param name="word"> </param>
        public void AddWord(string word)
        {
            if (string.IsNullOrWhiteSpace(word)) return;

            word = word.Trim();

            // Duplicates are matched ignoring case in the current culture, so adding "Wall" when
            // "wall" exists changes nothing and leaves the removed list alone.
            if (firstOrDefault(word, Words) != null) return;

            Words.Add(word);
            // Re-adding an entry must take it off the removed list, or a later merge would remove
            // it again.
            removeFromRemovedList(word);
            HasChanged = true;
        }

        /// <summary>
        /// Takes a collection of phrases and adds them to the dictionary calling AddPhrase() on each one.
        /// </summary>
        /// <param name="phrases"> </param>
        public void AddPhrases(IEnumerable<string> phrases)
        {
            if (phrases == null) return;

            foreach (var phrase in phrases)
            {
                AddPhrase(phrase);
            }
        }

        public void AddPhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase)) return;

            phrase = phrase.Trim();

            // Text of one or two space-separated parts is stored as a word, so "tiled floor" ends
            // up in Words, not Phrases.
            if (!IsPhrase(phrase))
            {
                AddWord(phrase);
                return;
            }

            if (firstOrDefault(phrase, Phrases) != null) return;

            Phrases.Add(phrase);
            removeFromRemovedList(phrase);
            HasChanged = true;
        }

        #endregion Add

        #region Remove

        /// <summary>
        /// Takes a collection of words and removes them from the dictionary calling RemoveWord() on each one.
        /// </summary>
        /// <param name="words"> </param>
        public void RemoveWords(IEnumerable<string> words)
        {
            if (words == null) return;

            foreach (var word in words)
            {
                RemoveWord(word);
            }
        }

        /// <summary>
        /// if a Word has been removed then its in the removedList 
        /// </summary>
        /// <param name="word"> </param>
        public void RemoveWord(string word)
        {
            // Unlike AddWord this does not trim or skip blank input; the entry is recorded as
            // removed even when it was never in Words, and HasChanged is set regardless.
            var search = firstOrDefault(word, Words);
            addToRemovedList(word);
            if (search != null)
            {
                Words.Remove(search);
            }
            HasChanged = true;
        }

        /// <summary>
        /// Takes a collection of phrases and removes them from the dictionary calling RemovePhrase() on each one.
        /// </summary>
        /// <param name="phrases"> </param>
        public void RemovePhrases(IEnumerable<string> phrases)
        {
            if (phrases == null) return;

            foreach (var phrase in phrases)
            {
                RemovePhrase(phrase);
            }
        }

        public void RemovePhrase(string phrase)
        {
            if (string.IsNullOrWhiteSpace(phrase)) return;

            phrase = phrase.Trim();

            if (!IsPhrase(phrase))
            {
                RemoveWord(phrase);
                return;
            }

            // Users without a dictionary will still have their
            // removed list.
            if (Phrases.Count == 0)
            { 
                RemoveWord(phrase);
            }

            var search = firstOrDefault(phrase, Phrases);
            addToRemovedList(phrase);
            if (search != null)
            {
                Phrases.Remove(search);
            }
            HasChanged = true;
        }

        /// <summary>
        /// if a word is removed then it has to go in the removed list
        /// </summary>
        /// <param name="wordPhrase"> </param>
        private void addToRemovedList(string wordPhrase)
        {
            if (string.IsNullOrWhiteSpace(wordPhrase)) return;

            // The removed list is checked ignoring case, so each entry is recorded once whatever
            // its casing.
            if (string.IsNullOrWhiteSpace(firstOrDefault(wordPhrase, Removed)))
            {
                 Removed.Add(wordPhrase);
            }
        }

        /// <summary>
        /// if a word or phrase is added again then it has to leave the removed list
        /// </summary>
        /// <param name="wordPhrase"> </param>
        private void removeFromRemovedList(string wordPhrase)
        {
            if (string.IsNullOrWhiteSpace(wordPhrase)) return;

            // List.Remove compares exactly, so only an entry with the same casing leaves the
            // removed list.
            Removed.Remove(wordPhrase);
        }

        #endregion Remove

        /// <summary>
        /// this method relys on the distionary inserting only whitespaced and trimmed items
        /// </summary>
        /// <param name="criteria"> </param>
        /// <param name="searchCollection"> </param>
        /// <returns> null if no Match </returns>
        private string firstOrDefault(string criteria, IEnumerable<string> searchCollection)
        {
            // Exact-case or culture-dependent matches aside, this relies on entries being trimmed
            // before insertion; untrimmed criteria will not match.
            return searchCollection.FirstOrDefault(w => w.Equals(criteria, StringComparison.CurrentCultureIgnoreCase));
        }

        [XmlIgnore]
        public bool HasChanged { get; private set; }

        /// <summary>
        /// saves the Dictionary to disk and marks it as unchanged
        /// </summary>
        public void Save()
        {
            // HasChanged is cleared only after SaveXml returns, so a failed save leaves the
            // dictionary marked as changed.
            utils.SaveXml(XmlPath, this);
            HasChanged = false;
        }

        /// <summary>
        /// this takes the users dictionary removes their zoned away Strings and fills in their custom phrases and words
        /// </summary>
        /// <param name="dictionary"> the zone dictionary where the users removals are stored </param>
        /// <param name="saveChanges"> </param>
        public void MergeWithDictionary(ZALDERENDictionary dictionary, bool saveChanges)
        {
            if (dictionary == null) return;
    
            // Removals are applied before additions so an entry present in both lists of the other
            // dictionary ends up kept, not removed.
            RemovePhrases(dictionary.Removed);
            AddWords(dictionary.Words);
            AddPhrases(dictionary.Phrases);

            // Saves only when something actually changed, and only if the caller asked for it.
            if (HasChanged && saveChanges)
                Save();
        }

        /// <summary>
        /// this takes the users dictionary fills in their custom phrases and words and ignores their removals
        /// </summary>
        /// <param name="dictionary"> the zone dictionary where the users removals are stored </param>
        /// <param name="saveChanges"> </param>
        public void MergeWithDictionaryIgnoreRemoved(ZALDERENDictionary dictionary, bool saveChanges)
        {
            if (dictionary == null) return;

            AddWords(dictionary.Words);
            AddPhrases(dictionary.Phrases);

            if (HasChanged && saveChanges)
                Save();
        }

        public void ResetDictionary()
        {
            Removed.Clear();
            Phrases.Clear();
            Words.Clear();

            // Marked changed even if the lists were already empty.
            HasChanged = true;
        }

        /// <summary>
        /// A phrase is text that splits into more than two parts on spaces.
        /// </summary>
        /// <param name="text"> </param>
        /// <returns> </returns>
        public static bool IsPhrase(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return false;

            // Splitting on single spaces counts empty parts, so "a  b" (two spaces) gives three
            // parts and counts as a phrase.
            return text.Split(' ').Count() > 2;
        }
    }
}
