/*
 * Orders explorer entries two ways: DirInfoComparer puts non-file entries before files and then
 * sorts by name, ignoring case; DirInfoSortComparer keeps that same split and sorts within each
 * group by a chosen column, using the name comparer as its fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using MiteNor.ZALDERENForms.CustomControls.Explorer;

namespace ElbeNor.Controls.Explorer.Comparer
{
    /// <summary>Folders and drives before files, then by name, ignoring case.</summary>
    public class DirInfoComparer : IComparer<DirInfo>
    {
        public int Compare(DirInfo x, DirInfo y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // Because false sorts before true, a folder against a file gives false.CompareTo(true)
            // = -1, so the folder comes first; two files or two non-files give 0 and are then
            // compared by name.
            int kind = (x.DirType == DirObjectType.File).CompareTo(y.DirType == DirObjectType.File);
            return kind != 0 ? kind : string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Sorts a list view by the column clicked (Name, Date Modified, Type or Size), folders first.
    /// </summary>
    public class DirInfoSortComparer : IComparer
    {
        private readonly string _column;
        private readonly DirInfoComparer _byName = new DirInfoComparer();

        public DirInfoSortComparer(string column, ListSortDirection direction)
        {
            _column = column ?? string.Empty;
            SortDirection = direction;
        }

        public ListSortDirection SortDirection { get; private set; }

        public int Compare(object a, object b)
        {
            DirInfo x = a as DirInfo, y = b as DirInfo;
            // An object that is not a DirInfo becomes null here, so it sorts first and the
            // direction is not applied to it.
            if (x == null || y == null) return _byName.Compare(x, y);
            int kind = (x.DirType == DirObjectType.File).CompareTo(y.DirType == DirObjectType.File);
            if (kind != 0) return kind;
            int result;
            // Spaces and case are dropped, so "Date Modified" matches "datemodified"; an empty or
            // unknown column sorts by name.
            switch (_column.Replace(" ", string.Empty).ToLowerInvariant())
            {
                case "datemodified": result = x.DateModified.CompareTo(y.DateModified); break;
                case "type": result = string.Compare(x.Ext, y.Ext, StringComparison.CurrentCultureIgnoreCase); break;
                case "size": result = x.Size.CompareTo(y.Size); break;
                default: result = _byName.Compare(x, y); break;
            }
            // Only the result within a group is negated, so folders stay above files in both
            // directions.
            return SortDirection == ListSortDirection.Ascending ? result : -result;
        }
    }
}
