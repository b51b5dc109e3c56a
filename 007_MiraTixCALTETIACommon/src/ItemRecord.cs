/*
 * ItemRecord is one inspection line within a room, mapped by XmlSerializer to a name attribute, an
 * optional display name, repeated column values, and separate tenant, lessor and agent action
 * request lists plus image file names. Property's CanAdd checks read these three action lists on
 * every item of every room to enforce their request limit, and skip items whose list is null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    #region Item

    public class ItemRecord
    {
        /// <summary>
        /// Values are numbered explicitly; Property.CanAddActionRequest turns a value's name into
        /// the party label by removing "Action" from it.
        /// </summary>
        public enum ActionRequestType { TenantAction = 0, LessorAction = 1, AgentAction = 2 };
        /// <summary>
        /// Each of these literals yields two backslash characters followed by a gif file name.
        /// </summary>
        public const string GREEN_EXCLAMATION_FILENAME = "\\\\ExclamationGreen.gif";
        public const string GREY_EXCLAMATION_FILENAME = "\\\\ExclamationGrey.gif";
        public const string RED_EXCLAMATION_FILENAME = "\\\\ExclamationRed.gif";
        public const string ITEM_COMMENT_FILENAME = "\\\\ItemCommentRow.gif";

        #region variables

        string _Name;
        List<StringValue> _Values;       

        StringValue _displayname;
        bool _isNameEditable;

        ActionRequestList m_TenantActions;
        ActionRequestList m_LessorActions;
        ActionRequestList m_AgenActions;
        List<string> m_ImageFiles;

        #endregion variables

        /// <summary>
        /// Only the image list is created here; Values, DisplayName and the three action lists stay
        /// null until they are assigned or filled from XML, which is why the action-request counts
        /// in Property test each list for null.
        /// </summary>
        public ItemRecord()
        {
            m_ImageFiles = new List<string>();
        }

        #region properties
        [XmlAttribute("name")]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        [XmlElement("displayname")]
        public StringValue DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; }
        }

        [XmlAttribute("isnameeditable")]
        public bool IsNameEditable
        {
            get { return _isNameEditable; }
            set { _isNameEditable = value; }
        }

        [XmlElement("column")]
        public List<StringValue> Values
        {
            get { return _Values; }
            set { _Values = value; }
        }

        /// <summary>
        /// All the Actions for the tenant or this item.
        /// </summary>
        [XmlElement("TenantActions")]
        public ActionRequestList TenantActions
        {
            get { return m_TenantActions; }
            set { m_TenantActions = value; }

        }

        [XmlElement("LessorActions")]
        public ActionRequestList LessorActions
        {
            get { return m_LessorActions; }
            set { m_LessorActions = value; }

        }

        [XmlElement("AgentActions")]
        public ActionRequestList AgentActions
        {
            get { return m_AgenActions; }
            set { m_AgenActions = value; }

        }

        [XmlElement("ImageFiles")]
        public List<string> ImageFiles
        {
            get { return m_ImageFiles; }
            set { m_ImageFiles = value; }
        }
        #endregion properties

        public override string ToString()
        {
            return _Name;
        }
        /// <summary>
        /// Builds a new array on each call, ordered Lessor, Tenant, Agent rather than in the enum's
        /// numeric order.
        /// </summary>
        public static ActionRequestType[] GetRequestTypes()
        {
            return new[] { ActionRequestType.LessorAction, ActionRequestType.TenantAction, ActionRequestType.AgentAction};
        }
    }
    #endregion
}
