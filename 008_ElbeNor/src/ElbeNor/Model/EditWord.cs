using System;
using System.ComponentModel;

namespace ElbeNor.Model
{
    /// <summary>
    /// A word or phrase of the dictionary as the editor edits it; OriginalName is its name before
    /// the edit.
    /// </summary>
    public class EditWord : IEditableObject, INotifyPropertyChanged, IComparable
    {
        private string _name;

        public EditWord(string name)
        {
            _name = name;
            OriginalName = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public string OriginalName { get; private set; }

        public bool HasChanged
        {
            get { return _name != OriginalName; }
        }

        public void BeginEdit()
        {
            OriginalName = _name;
        }

        public void CancelEdit()
        {
            Name = OriginalName;
        }

        public void EndEdit()
        {
        }

        /// <summary>Words sort by name, as the word list is sorted.</summary>
        public int CompareTo(object obj)
        {
            return string.Compare(_name, (obj as EditWord)?._name, StringComparison.CurrentCulture);
        }
    }
}
