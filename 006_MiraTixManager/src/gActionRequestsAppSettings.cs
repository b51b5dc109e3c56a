namespace MiraTix.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    using MiraTix.CALTETIA.Common;

    /// <summary>
    ///  Serialization class for the Column actionRequestGrid settings file.
    /// </summary>
    public class ColumnSettings
    {
        /// <summary>
        /// cConstructor
        /// </summary>
        public ColumnSettings()
        {
            // Both lists start empty, never null, so the count checks in AddRemoveMissingColumns
            // work before SetDefault or loading has run.
            this._Columns = new List<Column>();
            this._DefaultColumns = new List<Column>();
        }

        #region getters / setters

        /// <summary>
        /// Gets / sets the Columns.
        /// </summary>
        [XmlElement("Columns")]
        public List<Column> Columns
        {
            get { return this._Columns; }
            set { this._Columns = value; }
        }

        /// <summary>
        /// Gets / sets the default Columns.
        /// </summary>
        [XmlIgnore]
        public List<Column> DefaultColumns
        {
            get { return this._DefaultColumns; }
            set { this._DefaultColumns = value; }
        }
        #endregion

        #region public functions

        /// <summary>
        /// Sets the default.
        /// </summary>
        /// <param name="pdgLibrary">
        /// The pdg library.
        /// </param>
        public void SetDefault(DataGridView pdgLibrary)
        {
            // With no grid, the defaults stay as they were.
            if (pdgLibrary == null)
            {
                return;
            }

            // Defaults come from the grid as built, keeping its column order, names, headers and
            // visibility.
            var defaultList = pdgLibrary.Columns.Cast<DataGridViewColumn>().Select(dgvColumn => new Column { Name = dgvColumn.Name, Header = dgvColumn.HeaderText, IsVisible = dgvColumn.Visible }).ToList();

            this._DefaultColumns = defaultList;
        }

        /// <summary>
        ///  Adds or removes missing columns in the defualt columns.
        /// </summary>
        public void AddRemoveMissingColumns()
        {
            // Only the counts are compared, so equal counts return at once even if the names
            // differ.
            if (this._Columns.Count == this._DefaultColumns.Count)
            {
                return;
            }

            // More saved columns than defaults means some saved ones no longer exist in the grid.
            if (this._DefaultColumns.Count < this._Columns.Count)
            {
                this.RemoveUnusedColumns();
            }
            else
            {
                this.AddMissingColumns();
            }
        }

        /// <summary>
        /// Removes unused columns.
        /// </summary>
        private void RemoveUnusedColumns()
        {
            // Filtering into a new list keeps the saved order of the columns that remain.
            var tempList = new List<Column>();
            foreach (var cColumn in this._Columns)
            {
                // Names match without regard to case, and a null Name throws here.
                var idx = this._DefaultColumns.FindIndex((Column col) => col.Name.ToLower() == cColumn.Name.ToLower());
                if (idx != -1)
                {
                    tempList.Add(cColumn);
                }
            }

            this._Columns = tempList;
        }

        /// <summary>
        /// Adds the missing columns.
        /// </summary>

        private void AddMissingColumns()
        {
            // Each missing default goes in at its own index in the defaults. For defaults A,B,C
            // and saved [C], A goes to 0 and B to 1, giving A,B,C. The index stays within the list
            // because every earlier default is either already there or was just inserted.
            for (var iColumn = 0; iColumn < this._DefaultColumns.Count; iColumn++)
            {
                var idx = this._Columns.FindIndex((Column col) => col.Name.ToLower() == this._DefaultColumns[iColumn].Name.ToLower());
                if (idx == -1)
                {
                    // The same Column object is shared by both lists, so a change through one list
                    // shows in the other.
                    this._Columns.Insert(iColumn, this._DefaultColumns[iColumn]);
                }
            }
        }
        #endregion

        #region private var.

        /// <summary>
        /// The _ columns.
        /// </summary>
        private List<Column> _Columns;

        /// <summary>
        /// The _ default columns.
        /// </summary>
        private List<Column> _DefaultColumns;
        #endregion
    }

    /// <summary>
    ///  Serialization class that hold's all the Column information.
    /// </summary>
    public class Column
    {
        #region Constructor


        /// <summary>
        /// cConstructor.
        /// </summary>
        public Column()
        {
            // XmlSerializer needs this parameterless constructor. A Column that never gets a Name
            // has an empty one, not null.
            this._Name = string.Empty;
            this._Header = string.Empty;
            this._isVisible = false;
            this._isStatic = false;
        }
        #endregion

        #region Getters / Setters
        /// <summary>
        /// Gets / sets the Column variable name.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name
        {
            get
            {
                return this._Name;
            }

            // The XML reader also calls this setter, so IsStatic is rebuilt from Name on every
            // load.
            set
            {
                this._Name = value;

                // A null value throws here.
                var comName = this._Name.ToLower();

                if (comName == "address" || comName == "cinspectiondate" || comName == "inspectiontype")
                {
                    // The flag is only ever set, never cleared, so renaming a static column leaves
                    // it static.
                    this._isStatic = true;
                }
            }
        }

        /// <summary>
        /// Gets / sets the Header name shown in the grid.
        /// </summary>
        [XmlAttribute("Header")]
        public string Header
        {
            get
            {
                return this._Header;
            }

            set
            {
                this._Header = value;
            }
        }

        /// <summary>
        /// Gets / sets if the Column is visable or not.
        /// </summary>
        [XmlAttribute("Visable")]
        public bool IsVisible
        {
            get
            {
                return this._isVisible;
            }

            set
            {
                this._isVisible = value;
            }
        }

        /// <summary>
        /// Gets if this column is static or not.
        /// </summary>
        [XmlIgnore]
        public bool IsStatic
        {
            get
            {
                return this._isStatic;
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// The _ name.
        /// </summary>
        private string _Name;

        /// <summary>
        /// The _ header.
        /// </summary>
        private string _Header;

        /// <summary>
        /// The _ is visible.
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// The _is static.
        /// </summary>
        private bool _isStatic;

        #endregion
    }

    /// <summary>
    /// Serialization class for the DateValue settings file
    /// </summary>
    public class DateValue
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DateValue()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="days">
        /// The days.
        /// </param>
        /// <param name="months">
        /// The months.
        /// </param>
        /// <param name="years">
        /// The years.
        /// </param>
        public DateValue(string name, int days, int months, int years)
        {
            Name = name;
            Days = days;
            Months = months;
            Years = years;
        }

        /// <summary>
        /// Gets/sets the name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets the days.
        /// </summary>
        [XmlAttribute("days")]
        public int Days { get; set; }

        /// <summary>
        /// Gets/sets the months.
        /// </summary>
        [XmlAttribute("months")]
        public int Months { get; set; }

        /// <summary>
        /// Gets/sets the years.
        /// </summary>
        [XmlAttribute("years")]
        public int Years { get; set; }

        /// <summary>
        /// To String.
        /// </summary>
        /// <returns>The name.</returns>
        public override string ToString()
        {
            return Name;
        }
    }
}
