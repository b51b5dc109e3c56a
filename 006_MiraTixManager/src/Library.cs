/*
 * Holds the inspection library items that are serialized to XML together with saved searches and
 * group names, and answers the queries the program makes about them. Computed lists such as
 * MobileItems, OutstandingItems or PendingItems filter Items afresh on every read by item flags
 * and dates. The getItemsFiltered overloads narrow by date range, mobile, completed and missing
 * flags, free-text terms and report type. ItemExists and AddItem decide whether an incoming item
 * is new, matches an existing entry, or should replace it. ItemsLoaded must run after
 * deserialization, because it hands the current UserProfile to the library and to each item, and
 * archive and report-type queries read that profile.
 */
namespace MiraTix.Manager
{
    using TorvoVan;
    using BrateNia;
    using MiraTix.CALTETIA.Common;
    using ZenriTo;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    
    public class Library
    {
        private string m_TempFilePath;
        private List<string> m_EmailStatusSelect;
        /// <summary>
        /// Set only by ItemsLoaded and null until then, so members that read it need ItemsLoaded to
        /// have run first.
        /// </summary>
        private UserProfile m_CurrentUser;

        public Library()
        {
            this.Items = new List<LibraryItem>();
            this.Searches = new List<string>();
            this.Groups = new List<string>();
            this.m_TempFilePath = string.Empty;
            this.m_EmailStatusSelect = new List<string>();
        }

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated "item" element directly under the
        /// library element, with no wrapping list element; Searches and Groups follow the same
        /// pattern with "search" and "Group".
        /// </summary>
        [XmlElement("item")]
        public List<LibraryItem> Items { get; set; }

        [XmlElement("search")]
        public List<string> Searches { get; set; }

        [XmlElement("Group")]
        public List<string> Groups { get; set; }

        /// <summary>
        /// Builds a new list on each read: an empty first entry followed by the enumEmailStatus
        /// names, giving "", "NewReceived", "SentToPocketPC".
        /// </summary>
        [XmlIgnore]
        public List<string> EmailStatusSelect
        {
            get
            {
                List<string> esl = new List<string>(new string[] { string.Empty });
                var returnList = Enum.GetNames(typeof(enumEmailStatus));
                esl.AddRange(returnList);
                return esl;
            }
        }
        /// <summary>
        /// Missing items are not filtered out here, so a missing mobile item still appears.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> MobileItems
        {
            get
            {
                return Items.FindAll(li => li.IsMobile && !li.IsCompleted && !li.IsDeleted);
            }
        }
        [XmlIgnore]
        public List<LibraryItem> ImmobileItems
        {
            get
            {
                return Items.FindAll(li => (!li.IsMobile && !li.IsMissing && !li.IsCompleted && !li.IsPending && !li.IsDeleted));
            }
        }
        /// <summary>
        /// Demonstration-sourced items that are neither mobile nor deleted; completion is not
        /// checked.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> LockedItems
        {
            get
            {
                return Items.FindAll(li => (li.ZALDERENSource == LibraryItem.enumZALDERENSource.Demonstration && !li.IsMobile && !li.IsDeleted));
            }
        }
        [XmlIgnore]
        public List<LibraryItem> CompletedItems
        {
            get
            {
                return Items.FindAll(li => (li.IsCompleted && !li.IsDeleted && !li.IsMissing));
            }
        }
        /// <summary>
        /// Any item with a mobile file task other than NoTask, whatever its mobile or completed
        /// state, unless it is deleted.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> TaskedItems
        {
            get
            {
                return Items.FindAll(li => ((li.MobileFileTask != LibraryItem.enumMobileFileTask.NoTask) && !li.IsDeleted));
            }
        }
        /// <summary>
        /// Unlike the other lists, deleted items are not excluded here.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> MissingItems
        {
            get
            {
                return Items.FindAll(liItem => { return liItem.IsMissing; });
            }
        }
        [XmlIgnore]
        public List<LibraryItem> OutstandingItems
        {
            get
            {
                return Items.FindAll(liItem =>
                {
                    /*
                     * All active items that are not mobile and are scheduled
                     */
                    if (liItem.Exists() && !liItem.IsDeleted && !liItem.IsCompleted && !liItem.IsMobile && !liItem.IsPending && !liItem.IsFinalised &&
                        liItem.IsScheduled && liItem.Address.Length > 0 && liItem.InspectionDate != null && liItem.EmailStatus == string.Empty)
                    {
                        return liItem.NextInspectionDate.Date <= DateTime.Today.Date;
                    }
                    return false;
                });
            }
        }
        /// <summary>
        /// Covers unscheduled active items whose inspection date is on or before today stepped back
        /// through the user's archive DecrementDateTime setting. m_CurrentUser is dereferenced for
        /// every item that passes the first test, so ItemsLoaded must have run before this is read.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> ArchiveNeededItems
        {
            get
            {
                return Items.FindAll(liItem =>
                {
                    if (liItem.Exists() && !liItem.IsDeleted && !liItem.IsCompleted && !liItem.IsMobile && !liItem.IsPending && 
                        !liItem.IsScheduled && liItem.InspectionDate != null)
                    {
                        return liItem.InspectionDate <= m_CurrentUser.CurrentUserSettings.ArchiveDateSettings.DecrementDateTime(DateTime.Today);
                    }
                    return false;
                });
            }
        }
        /// <summary>
        /// Scheduled items are excluded, so a pending item that is also scheduled is not listed
        /// here.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> PendingItems
        {
            get
            {
                return Items.FindAll(liItem => (!liItem.IsDeleted && !liItem.IsCompleted && !liItem.IsMissing && !liItem.IsScheduled && liItem.IsPending));
            }
        }
        /// <summary>
        /// The test is strictly before today, so an inspection dated today is not overdue; mobile,
        /// pending and finalised items are left out.
        /// </summary>
        [XmlIgnore]
        public List<LibraryItem> OverDueItems
        {
            get
            {
                return Items.FindAll(liItem =>
                {
                    if (!liItem.IsDeleted && !liItem.IsCompleted && !liItem.IsMissing && !liItem.IsPending && !liItem.IsMobile && !liItem.IsFinalised && liItem.InspectionDate != null)
                    {
                        return liItem.InspectionDate < DateTime.Today;
                    }
                    return false;
                });
            }
        }
        [XmlIgnore]
        public List<LibraryItem> FinalisedItems
        {
            get
            {
                return Items.FindAll(liItem => (!liItem.IsDeleted && !liItem.IsCompleted && !liItem.IsMissing && !liItem.IsPending && !liItem.IsMobile && liItem.IsFinalised));
            }
        }
        [XmlIgnore]
        public string TempFilePath
        {
            get { return this.m_TempFilePath; }
            set { m_TempFilePath = value; }
        }

        /// <summary>
        /// Call after the library is deserialized: it stores the user for later queries and gives
        /// every item the same user and IsSerializing false.
        /// </summary>
        public void ItemsLoaded(UserProfile pCurrentUser)
        {
            m_CurrentUser = pCurrentUser;
            int itemCount = this.Items.Count;
            for (int i = 0; i < itemCount; i++)
            {
                this.Items[i].IsSerializing = false;
                this.Items[i].CurrentUser = m_CurrentUser;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            return this.Items.Count == ((Library)obj).Items.Count;
        }

        public List<LibraryItem> getItemsFiltered(string searchString)
        {
            return getItemsFiltered(this.Items, searchString);
        }

        /// <summary>
        /// The flags must equal the item's IsMobile and IsCompleted exactly, so passing false
        /// selects non-mobile, non-completed items rather than ignoring that test.
        /// </summary>
        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, string searchString, bool searchMobile, bool searchCompleted)
        {
            List<LibraryItem> itemsTotal = libraryItems.FindAll(li=> (searchMobile == li.IsMobile) && (searchCompleted == li.IsCompleted));
            return getItemsFiltered(itemsTotal, searchString);
        }

        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, string searchString, bool searchMobile)
        {
            List<LibraryItem> itemsTotal = libraryItems.FindAll(li => (searchMobile == li.IsMobile));
            return getItemsFiltered(itemsTotal, searchString);
        }

        public List<LibraryItem> getItemsFiltered(string searchString, DateTime startDate, DateTime endDate)
        {
            return getItemsFiltered(this.Items, searchString, startDate, endDate, false, false);
        }

        /// <summary>
        /// Both date bounds are inclusive, and the flag tests work as in the overload above before
        /// the text search is applied.
        /// </summary>
        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, string searchString, DateTime startDate, DateTime endDate, bool searchMobile, bool searchCompleted)
        {
            List<LibraryItem> itemsTotal = libraryItems.FindAll(li => (li.InspectionDate >= startDate && li.InspectionDate <= endDate) && (searchMobile == li.IsMobile) && (searchCompleted == li.IsCompleted));
            return getItemsFiltered(itemsTotal, searchString);
        }

        /// <summary>
        /// The search string is lower-cased and split on single spaces. An item is kept only when
        /// every term occurs in its address, file name, inspection dates, tenant, owner or form
        /// type, and it is not deleted. For "smith 12", both "smith" and "12" must each be found
        /// somewhere. An empty string or doubled spaces yield empty terms, which every field
        /// contains, so an empty search returns all non-deleted items.
        /// </summary>
        private List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, string searchString)
        {
            List<LibraryItem> returnItems = new List<LibraryItem>();
            string[] searches = searchString.ToLower().Split(' ');
            int searchesLength = searches.Length;
            for (int i = 0, itemsLength = libraryItems.Count; i < itemsLength; i++)
            {
                bool valid = false;
                for (int j = 0; j < searchesLength; j++)
                {
                    // Dates are matched in their current-culture ToString form, so a date term has
                    // to follow that format to match.
                    if ((libraryItems[i].Address.ToLower().Contains(searches[j]))
                        || (libraryItems[i].FileFullName.ToLower().Contains(searches[j])) 
                        || (libraryItems[i].InspectionDate.ToString().ToLower().Contains(searches[j]))
                        || (libraryItems[i].NextInspectionDate.ToString().ToLower().Contains(searches[j]))
                        || (libraryItems[i].TenantName.ToLower().Contains(searches[j]))
                        || (libraryItems[i].OwnerName.ToLower().Contains(searches[j]))
                        || (libraryItems[i].FormType.ToLower().Contains(searches[j])))
                    {
                        if (!libraryItems[i].IsDeleted)
                        {
                            valid = true;
                        }
                    }
                    else
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    returnItems.Add(libraryItems[i]);
                }
            }
            return returnItems;
        }

        public List<LibraryItem> getItemsFiltered(DateTime startDate, DateTime endDate)
        {
            return getItemsFiltered(this.Items, startDate, endDate, false, false, false);
        }

        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, DateTime startDate, DateTime endDate)
        {
            return getItemsFiltered(libraryItems, startDate, endDate, false, false, false);
        }

        /// <summary>
        /// Unlike the text overloads, this one also requires IsMissing to equal searchMissing, and
        /// it always drops deleted items.
        /// </summary>
        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, DateTime startDate, DateTime endDate, bool searchMobile, bool searchCompleted, bool searchMissing)
        {
            return libraryItems.FindAll(li => (li.InspectionDate >= startDate && li.InspectionDate <= endDate) && (searchMobile == li.IsMobile) && (searchCompleted == li.IsCompleted) && (searchMissing == li.IsMissing) && !li.IsDeleted);
        }

        public enum ReportSearchType
        {
            EntryReports,
            ExitReports,
            RoutineReports
        }

        public List<LibraryItem> getItemsFiltered(ReportSearchType pReportType)
        {
            // MinValue to MaxValue spans every date, so only the flag and report-type tests narrow
            // the list.
            return getItemsFiltered(pReportType, DateTime.MinValue, DateTime.MaxValue);
        }

        public List<LibraryItem> getItemsFiltered(ReportSearchType pReportType, DateTime pStartDate, DateTime pEndDate)
        {
            return getItemsFiltered(this.Items, pReportType, pStartDate, pEndDate, false, false, false);
        }

        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, ReportSearchType pReportType, DateTime startDate, DateTime endDate, bool searchMobile, bool searchCompleted, bool searchMissing)
        {
            // When both dates are DateTime.MinValue the date test is skipped; otherwise the bounds
            // are inclusive. Pending and deleted items are always dropped before the report type
            // is checked.
            List<LibraryItem> itemsDate = libraryItems.FindAll(li => ((startDate == DateTime.MinValue && endDate == DateTime.MinValue) || (li.InspectionDate >= startDate && li.InspectionDate <= endDate)) && (searchMobile == li.IsMobile) && (searchCompleted == li.IsCompleted) && (searchMissing == li.IsMissing) && !li.IsPending && !li.IsDeleted);
            return getItemsFiltered(itemsDate, pReportType);
        }

        /// <summary>
        /// Each item is classified by its FormType through the current user's
        /// LocalSettings.GetReportType, so ItemsLoaded must have set m_CurrentUser. A
        /// ReportSearchType value outside the three cases matches nothing.
        /// </summary>
        public List<LibraryItem> getItemsFiltered(List<LibraryItem> libraryItems, ReportSearchType pReportType)
        {
            List<LibraryItem> returnList = new List<LibraryItem>();
            for (int i = 0, jtmp = libraryItems.Count; i < jtmp; i++)
            {
                bool valid = false;
                switch (pReportType)
                {
                    case ReportSearchType.EntryReports:
                        if (m_CurrentUser.LocalSettings.GetReportType(libraryItems[i].FormType, true) == FormDefinition.ReportType.Entry) valid = true;
                        break;
                    case ReportSearchType.ExitReports:
                        if (m_CurrentUser.LocalSettings.GetReportType(libraryItems[i].FormType, true) == FormDefinition.ReportType.Exit) valid = true;
                        break;
                    case ReportSearchType.RoutineReports:
                        if (m_CurrentUser.LocalSettings.GetReportType(libraryItems[i].FormType, true) == FormDefinition.ReportType.Routine) valid = true;
                        break;
                }
                if (valid)
                {
                    returnList.Add(libraryItems[i]);
                }
            }
            return returnList;
        }

        public void SortItems()
        {
            // Comparer<LibraryItem>.Default orders the list in place using LibraryItem's own
            // comparison.
            this.Items.Sort((a, b) => Comparer<LibraryItem>.Default.Compare(a, b));
        }

        /// <summary>
        /// The lookup has three steps, each tried only when the previous one found nothing:
        /// FileFullName, then OldFileFullName, then a missing item at the same address, all
        /// ignoring case. Merge is set for a FileFullName match whose FileLength differs and whose
        /// CompareTo is non-zero, and for every missing-item address match. An OldFileFullName
        /// match returns its position with Merge false, and no match leaves the position at -1.
        /// </summary>
        public ExistsDetails ItemExists(LibraryItem pLibraryItem)
        {
            ExistsDetails returnDetails;
            returnDetails.PositionInItemList = -1;
            returnDetails.Merge = false;
            int searchIndex = -1;
            string sCompareToFileFullName = pLibraryItem.FileFullName;
            searchIndex = this.Items.FindIndex(li => String.Compare(li.FileFullName, sCompareToFileFullName, true) == 0);
            if (searchIndex != -1)
            {
                returnDetails.PositionInItemList = searchIndex;
                if ((this.Items[searchIndex].FileLength != pLibraryItem.FileLength) && this.Items[searchIndex].CompareTo(pLibraryItem) != 0)
                {
                    returnDetails.Merge = true;
                }
            }
            else
            {
                searchIndex = this.Items.FindIndex(li => String.Compare(li.OldFileFullName, sCompareToFileFullName, true) == 0);
                if (searchIndex != -1)
                {
                    returnDetails.PositionInItemList = searchIndex;
                }
                else
                {
                    searchIndex = this.Items.FindIndex(r => r.IsMissing && String.Compare(r.Address, pLibraryItem.Address, true) == 0);
                    if (searchIndex != -1)
                    {
                        returnDetails.PositionInItemList = searchIndex;
                        returnDetails.Merge = true;
                    }
                }
            }
            return returnDetails;
        }

        public bool AddItem(LibraryItem pLibraryItem)
        {
            int itemIndex = -1;
            return AddItem(pLibraryItem, ref itemIndex, false);
        }
        
        public bool AddItem(LibraryItem pLibraryItem, bool forceMerge)
        {
            int itemIndex = -1;
            return AddItem(pLibraryItem, ref itemIndex, forceMerge);
        }

        /// <summary>
        /// Returns true when the item was appended or replaced an existing entry, and false when a
        /// match exists but no merge was called for. pIndex gets the matched position or the
        /// appended one, for example 3 when the list held 3 items.
        /// </summary>
        public bool AddItem(LibraryItem pLibraryItem, ref int pIndex, bool forceMerge)
        {
            ExistsDetails returnDetails = ItemExists(pLibraryItem);
            pIndex = -1;
            if (returnDetails.PositionInItemList != -1)
            {
                pIndex = returnDetails.PositionInItemList;
                if (returnDetails.Merge || forceMerge)
                {
                    // The incoming item inherits the existing entry's mobile file name and task,
                    // its starting and routine file paths, its pending state and its exit-pending
                    // path. It is then marked not deleted and not mobile and takes the old entry's
                    // slot.
                    pLibraryItem.MobileFileName = Items[returnDetails.PositionInItemList].MobileFileName;
                    pLibraryItem.MobileFileTask = Items[returnDetails.PositionInItemList].MobileFileTask;
                    pLibraryItem.StartingInspectionFilepath = Items[returnDetails.PositionInItemList].StartingInspectionFilepath;
                    pLibraryItem.LastRoutineFilePath = Items[returnDetails.PositionInItemList].LastRoutineFilePath;
                    pLibraryItem.IsPending = Items[returnDetails.PositionInItemList].IsPending;
                    pLibraryItem.ExitPendingFilePath = Items[returnDetails.PositionInItemList].ExitPendingFilePath;
                    pLibraryItem.IsDeleted = false;
                    pLibraryItem.IsMobile = false;
                    pLibraryItem.CurrentUser = m_CurrentUser;
                    this.Items[returnDetails.PositionInItemList] = pLibraryItem;
                    return true;
                }
                return false;
            }
            pIndex = this.Items.Count;
            this.Items.Add(pLibraryItem);
            return true;
        }

        public bool FileInLibrary(string pFilePath)
        {
            return this.GetFileIndexInLibrary(pFilePath) > -1;
        }

        public bool FileInLibrary(string pFilePath, ref int pIndex)
        {
            pIndex = this.GetFileIndexInLibrary(pFilePath);
            return pIndex > -1;
        }

        /// <summary>
        /// Returns the first item whose FileFullName or MobileFileName equals the path, ignoring
        /// case, or -1 when none does.
        /// </summary>
        public int GetFileIndexInLibrary(string pFilePath)
        {
            return this.Items.FindIndex(r => (string.Compare(r.FileFullName, pFilePath, true) == 0) || (string.Compare(r.MobileFileName, pFilePath, true) == 0));
        }
 
        public int GetFileIndexInLibrary(string address, bool isCompleted)
        {
            return this.Items.FindIndex(liItem => String.Compare(liItem.Address, address, true) == 0 && liItem.IsCompleted == isCompleted);
        }

        public List<LibraryItem> GetByFileName(string pFileName, bool pMissing)
        {
            // This compares the short FileName, not FileFullName, and requires IsMissing to equal
            // pMissing.
            return this.Items.FindAll(liItem => String.Compare(liItem.FileName, pFileName, true) == 0 && liItem.IsMissing == pMissing);
        }
        
        public List<LibraryItem> GetByAddress(string address)
        {
            return this.Items.FindAll(liItem => String.Compare(liItem.Address, address, true) == 0);
        }

        public List<LibraryItem> GetByAddress(string address, bool isCompleted)
        {
            // Pending items are excluded in this overload only.
            return this.Items.FindAll(liItem => String.Compare(liItem.Address, address, true) == 0 && liItem.IsCompleted == isCompleted && !liItem.IsPending);
        }
        
        public List<LibraryItem> GetByGroup(string pGroupName)
        {
            // Mobile and completed items are left out of a group's members.
            return this.Items.FindAll(liItem => String.Compare(liItem.Group, pGroupName, true) == 0 && !liItem.IsMobile && !liItem.IsCompleted);
        }

        public static bool HasValidLicense(UserProfile pCurrentUser, LibraryItem pLibraryItem)
        {
            return HasValidLicense(pCurrentUser, pLibraryItem.FormType);
        }

        public static bool HasValidLicense(UserProfile pCurrentUser, Property pProperty)
        {
            // Takes the FormTitle text before its first "@", trimmed, and maps it to a form name
            // through the user's local settings. A title without "@" makes Remove(-1) throw
            // ArgumentOutOfRangeException.
            string sFormType = pCurrentUser.LocalSettings.FindFormName(pProperty.FormTitle.Remove(pProperty.FormTitle.IndexOf("@")).Trim());
            return HasValidLicense(pCurrentUser, sFormType);
        }

        /// <summary>
        /// Returns false whenever the current registration is invalid; otherwise true as soon as
        /// any valid license lists the form type among its FormNames.
        /// </summary>
        public static bool HasValidLicense(UserProfile pCurrentUser, string pFormType)
        {
            if (!pCurrentUser.CurrentRego.IsValidLicense)
            {
                return false;
            }
            bool licenseForProgram = false;
            for (int i = 0, buttonsListCount = pCurrentUser.ValidLicenses.Count; i < buttonsListCount; i++)
            {
                if (pCurrentUser.ValidLicenses[i].FormNames.Contains(pFormType))
                {
                    licenseForProgram = true;
                    break;
                }
            }
            return licenseForProgram;
        }

        /// <summary>
        /// Returns the properties whose XMLPath file name equals, ignoring case, the MobileFileName
        /// of some library item. Items with an empty MobileFileName are never compared, and the
        /// inner break keeps each property from being added more than once.
        /// </summary>
        public static List<Property> FilterMobileFiles(Library pLibrary, List<Property> pProperties)
        {
            List<Property> unknownProperties = new List<Property>();
            foreach (Property property in pProperties)
            {
                foreach (LibraryItem libraryProperty in pLibrary.Items)
                {
                    if (libraryProperty.MobileFileName != string.Empty)
                    {
                        string mobileFilename = property.XMLPath;
                        mobileFilename = TorvoVan.FileFunctions.GetFileNameOnly(mobileFilename);
                        if (String.Compare(libraryProperty.MobileFileName, mobileFilename, true) == 0)
                        {
                            unknownProperties.Add(property);
                            break;
                        }
                    }
                }
            }
            return unknownProperties;
        }

        public enum enumEmailStatus
        {
            NewReceived,
            SentToPocketPC
        }
    }
}
