/*
 * Serializable permission group holding a name and a list of permissions, with a deep copy so
 * callers can change the copy's permissions without altering the stored group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EldeZa;

namespace SolreRio
{
	[XmlRoot("Group")]
	public class Group: ICloneable
	{
		#region Constructor
		public Group()
		{
			m_Name = string.Empty;
			m_Permissions = new List<Permission>();
		}
		#endregion
		#region Members
		private string m_Name;
		private List<Permission> m_Permissions;
		#endregion
		#region Properties
		[XmlAttribute("Name")]
		public string Name
		{
			get
			{
				return this.m_Name;
			}
			set
			{
				this.m_Name = value;
			}
		}
		[XmlElement("Permissions")]
		public List<Permission> Permissions
		{
			get
			{
				return this.m_Permissions;
			}
			set
			{
				this.m_Permissions = value;
			}
		}
		#endregion
		#region ICloneable Members
		/// <summary>
		/// Clones each permission into the list the constructor already created; if Permissions was
		/// set to null, the foreach throws.
		/// </summary>
		public object Clone()
		{
			Group cloneObject = new Group();
			
			cloneObject.Name = m_Name;
			foreach(Permission permission in m_Permissions)
			{
				cloneObject.Permissions.Add((Permission)permission.Clone());
			}

			return cloneObject;
		}
		#endregion
	}
}
