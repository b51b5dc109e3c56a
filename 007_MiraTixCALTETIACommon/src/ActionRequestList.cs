/*
 * Keeps a list of action requests together with a FieldValue string as XML-serializable data, and
 * offers filtered views plus adding, deleting and pruning of actions. Both getters create their
 * value when it is null, so members see an empty list or empty string even after deserialization
 * leaves them unset or a setter assigns null. The filters return new lists holding the same
 * ActionRequest objects, so changes to those objects show in the main list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace MiraTix.CALTETIA.Common
{
    public class ActionRequestList
    {
        private List<ActionRequest> m_ActionRequests;
        private String m_FieldValue;

        public ActionRequestList()
        {
        }

        ~ActionRequestList()
        {
        }

        [XmlAttribute("FieldValue")]
        public String FieldValue
        {
            get 
            {
                if (m_FieldValue == null)
                {
                    m_FieldValue = String.Empty;
                }
                return m_FieldValue; 
            }
            set { m_FieldValue = value; }
        }

        /// <summary>
        /// Each action is written as its own ActionRequest element directly under the list's
        /// element.
        /// </summary>
        [XmlElement("ActionRequest")]
        public List<ActionRequest> ActionRequests
        {
            get 
            {
                if (m_ActionRequests == null)
                {
                    m_ActionRequests = new List<ActionRequest>();
                }
                return m_ActionRequests; 
            }
            set { m_ActionRequests = value; }
        }

        [XmlIgnore]
        public Boolean HasActions
        {
            get { return ActionRequests.Count > 0; }
        }

        [XmlIgnore]
        public List<ActionRequest> UnresolvedActions
        {
            // Unresolved here also excludes new actions, so a new action appears only in
            // NewActions, whether resolved or not.
            get { return ActionRequests.FindAll(delegate(ActionRequest arItem) { return !arItem.Resolved && !arItem.NewAction; }); }
        }

        [XmlIgnore]
        public List<ActionRequest> NewActions
        {
            get { return ActionRequests.FindAll(delegate(ActionRequest arItem) { return arItem.NewAction; }); }
        }

        public int  AddNewAction(String pRoomName,String pItemName,DateTime  pDueDate)
        {
            ActionRequest l_NewAction = new ActionRequest();
            l_NewAction.NewAction = true;
            l_NewAction.Resolved = false;
            l_NewAction.Action = String.Empty;
            l_NewAction.DueDate = pDueDate;
            l_NewAction.RoomName = pRoomName;
            l_NewAction.ItemName = pItemName;
            // The count taken before Add is the index the action lands at; with three actions
            // already present it returns 3.
            int l_NewIndex = ActionRequests.Count;
            ActionRequests.Add(l_NewAction);
            return l_NewIndex;
        }

        public void DeleteAction(ActionRequest pActionRequest)
        {
            // Deletes at the position IndexOf finds, so an equal-valued copy removes the first
            // matching action, and nothing happens when none matches.
            int l_Index = IndexOf(pActionRequest);
            if (l_Index > -1)
            {
                ActionRequests.RemoveAt(l_Index);
            }
        }

        public void CleanOutEmptyActions()
        {
            // Only text exactly equal to the empty string is removed; null text is kept. Actions
            // made by AddNewAction start empty and are removed unless their text has been set.
            ActionRequests.RemoveAll(delegate(ActionRequest arItem) { return arItem.Action == String.Empty; });
        }

        public int IndexOf(ActionRequest pActionRequest)
        {
            // The same instance is found first when it is in the list. Otherwise matching is by
            // value. The first action with the same text, due date and flags is found. Room, item
            // and images are ignored, so of two such actions the earlier one is returned.
            int l_Index = ActionRequests.FindIndex(delegate(ActionRequest arItem) { return Object.ReferenceEquals(arItem, pActionRequest); });
            if (l_Index > -1)
            {
                return l_Index;
            }
            // Returns -1 when no action matches by reference or by value.
            return ActionRequests.FindIndex(delegate(ActionRequest arItem) { return ((arItem.Action == pActionRequest.Action) && (arItem.DueDate == pActionRequest.DueDate) && (arItem.NewAction == pActionRequest.NewAction) && (arItem.Resolved == pActionRequest.Resolved)); });
        }
    }
}
