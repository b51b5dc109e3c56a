/*
 * StringUserMod is a dictionary word whose name can carry a user marker when it is read from a
 * file line. FromFileLine strips the marker and records it in the inherited IsModified and
 * IsDeleted flags, which UserModified and UserDeleted expose. Instances sort by name through
 * CompareTo.
 */
using System;

namespace MiraTix.CALTETIA.Common
{
    [Serializable]
    public class StringUserMod : DictionaryWord, IComparable
    {
        const string USER_DELETE_FLAG = "<user=d>";
        const string USER_MODIFY_FLAG = "<user=";

        public StringUserMod()
        {
            this.Name = String.Empty;
        }

        public StringUserMod(string pName)
        {
            this.Name = pName;
        }

        public StringUserMod(string pName, bool pModified, bool pDeleted)
        {
            this.Name = pName;
            this.IsModified = pModified;
            this.IsDeleted = pDeleted;
        }

        public override string ToString()
        {
            return Name;
        }

        public bool UserModified
        {
            get { return this.IsModified; }
            set { this.IsModified = value; }
        }

        public bool UserDeleted
        {
            get { return this.IsDeleted; }
            set { this.IsDeleted = value; }
        }

        public void FromFileLine(string pFileLine)
        {
            // A line starting with "<user=" is marked modified, and one starting with "<user=d>"
            // is also marked deleted. Replace removes every occurrence of the marker, not only the
            // leading one. For example, "<user=d>Sink" gives Name "Sink" with both flags true, and
            // "<user=>Sink" gives "Sink" marked modified only. A plain "Sink" leaves both flags as
            // they were.
            if (pFileLine.StartsWith(USER_MODIFY_FLAG))
            {
                this.UserModified = true;
                if (pFileLine.StartsWith(USER_DELETE_FLAG))
                {
                    this.UserDeleted = true;
                    pFileLine = pFileLine.Replace(USER_DELETE_FLAG, "");
                }
                else
                {
                    pFileLine = pFileLine.Replace("<user=>", "");
                }
            }
            this.Name = pFileLine;
        }


        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for any object that is not a StringUserMod;
            // names are compared with string.CompareTo, which uses the current culture.
            StringUserMod item = (StringUserMod)obj;
            return this.Name.CompareTo(item.Name);
        }
    }
}
