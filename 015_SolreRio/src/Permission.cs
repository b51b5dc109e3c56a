/*
 * Named permission flag that XmlSerializer stores as two attributes; the parameterless constructor
 * gives an empty-named, denied permission, while the name-taking one grants it.
 */
using System;
using System.Xml.Serialization;
using EldeZa;

namespace SolreRio
{
	[XmlRoot("Permission")]
	public class Permission: ICloneable
	{
		#region Constructor
		public Permission()
		{
			m_Name = string.Empty;
			m_Allowed = false;
		}
		public Permission(string pName)
		{
			m_Name = pName;
			m_Allowed = true;
		}
		#endregion
		#region Members
		private string m_Name;
		private bool m_Allowed;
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

		[XmlAttribute("Allowed")]
		public bool Allowed
		{
			get
			{
				return this.m_Allowed;
			}
			set
			{
				this.m_Allowed = value;
			}
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Copies both fields into a new instance, so permission resolution can turn Allowed off on
		/// the copy without touching the source.
		/// </summary>
		public object Clone()
		{
			Permission cloneObject = new Permission();

			cloneObject.Allowed = this.m_Allowed;
			cloneObject.m_Name = this.m_Name;

			return cloneObject;
		}

		#endregion
	}
}
