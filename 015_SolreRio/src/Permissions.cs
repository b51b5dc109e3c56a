using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolreRio
{
	/// <summary>
	/// Root of the permissions file: the catalogue of available permissions plus the groups, which
	/// users reference by Name.
	/// </summary>
	[XmlRoot("Permissions")]
	public class Permissions
	{
		#region Constructor
		public Permissions()
		{
			m_AvailablePermissions = new List<Permission>();
			m_Groups = new List<Group>();
		}
		#endregion
		#region Members
		private List<Permission> m_AvailablePermissions;
		private List<Group> m_Groups;
		#endregion Members

		#region Properties
		[XmlElement("AvailablePermissions")] 
		public List<Permission> AvailablePermissions
		{
			get
			{
				return this.m_AvailablePermissions;
			}
			set
			{
				this.m_AvailablePermissions = value;
			}
		}
		[XmlElement("Groups")] 
		public List<Group> Groups
		{
			get
			{
				return this.m_Groups;
			}
			set
			{
				this.m_Groups = value;
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		///    Henter liste over brugerens resulterende rettigheder.
		///    
		///    Her filtreres efter brugerens grupper, der er blevet angivet, og den resulterende 
		///    rettighedsliste udregnes. Derefter generaliseres rettigheds listen med rettigheds værdierne
		///    i den angivne ExtraPermissions liste.
		/// </summary>
		/// <param name="pUser">Den aktuelle bruger hvis rettigheder der forespørges på</param>
		/// <returns>Brugerens rettigheder</returns>
		public List<Permission> GetUserPermissions(User pUser)
		{

			// Order matters: groups are merged first, where a deny wins, then ExtraPermissions
			// override any same-named entry. So a user entry can grant what a group denies.
			// Example: A{Edit=true} and B{Edit=false} give Edit=false, and a user entry Edit=true
			// turns it to true.
			List<Group> gFilteredGroups = FilterGroups(pUser);

			// Den resulterende rettighedsliste skabes.
			List<Permission> gResultantPermissions = GetResultantPermissions(gFilteredGroups);

			// Rettighedslisten overskrives/generaliseres med de enkelte rettigheder der ligger i pUser.ExtraPermissions
			return GetResultantPermissions(pUser.ExtraPermissions, gResultantPermissions);
		}

		/// <summary>
		/// Only pPermission.Name is read. A name missing from the merged list gives false, as does
		/// Allowed=false. Names compare case-sensitively.
		/// </summary>
		public bool HasPermission(User pUser, Permission pPermission)
		{
			bool gHasPermission = false;
			List<Permission> pUsersPermissions = GetUserPermissions(pUser);
			int index = pUsersPermissions.FindIndex(delegate(Permission pUserPermission)
			{
				return pUserPermission.Name == pPermission.Name;
			});

			if (index > -1 && pUsersPermissions[index].Allowed)
			{
				gHasPermission = true;
			}

			return gHasPermission;
		}
		#endregion	
		#region Private Methods
		/// <summary>
		///    Her filtreres der efter brugerens gruppetilknytninger. Dvs. der bliver kun taget de grupper med fra
		///    permissions liste over grupper der også findes i brugerens liste over grupper.
		/// </summary>
		/// <param name="pUser">Den på gældende bruger der filtreres for</param>
		/// <returns>Liste af resulterende grupper</returns>
		private List<Group> FilterGroups(User pUser)
		{

			List<Group> gFilteredGroups = new List<Group>();

			// A group counts when the user names it exactly (case-sensitive). Every stored group
			// with that name is included. The result holds clones, so later edits never reach
			// m_Groups.
			foreach (Group gPermissionGroup in m_Groups)
			{
				if (pUser.GroupAssociations.FindIndex(delegate(string strGroupName)
				{
					return strGroupName == gPermissionGroup.Name;
				}) > -1)
				{
					gFilteredGroups.Add((Group)gPermissionGroup.Clone());
				}
			}

			return gFilteredGroups;
		}
		/// <summary>
		///    Der laves her en samlet liste af alle rettigheder i de grupper der er tilknyttet brugeren.
		///    En rettighed er kun tilladt i den samlede liste, hvis alle de grupper der indeholder
		///    rettigheden tillader den.
		/// </summary>
		/// <param name="pGroupsApplied">Liste af filtrede grupper med henblik på den aktuelle bruger</param>
		/// <returns>Liste af betingede rettigheder over alle filtrede grupper</returns>
		private List<Permission> GetResultantPermissions(List<Group> pGroupsApplied)
		{
			List<Permission> gResultPermissions = new List<Permission>();

			// Der er her brugt foreach, da det ud fra mine beregninger bliver pænere fremstillet
			// med foreach end med f.eks. en while md. et iterator objekt.
			foreach (Group gGroupInList in pGroupsApplied)
			{
				foreach (Permission pAppliedPermission in gGroupInList.Permissions)
				{
					int index = gResultPermissions.FindIndex(delegate(Permission pPermission)
					{
						return pPermission.Name == pAppliedPermission.Name;
					});

					if (index == -1)
					{
						gResultPermissions.Add((Permission)pAppliedPermission.Clone());
					}
					else
					{
						// Hvis den aktuelle rettighed i gResultPermissions ligger som 'enabled' 
						// og i pAppliedPermission som 'disabled' så skal denne rettighed også
						// sættes til 'disabled' i gResultPermissions idet alle grupper skal
						// vise, aktivere, tillade denne rettighed...
						if (!pAppliedPermission.Allowed && gResultPermissions[index].Allowed)
						{
							gResultPermissions[index].Allowed = false;
						}
					}
				}
			}

			return gResultPermissions;
		}
		/// <summary>
		///    Her udarbejdes der en samlet liste ud fra pUserPermissions og pGroupPermissions.
		///    
		///    Den samlede liste findes ud fra at indsætte de enkelte rettigheder i
		///    pUserPermission der findes i pGroupPermissions i den resulterende liste først, 
		///    og derefter indsættes de rettigheder der ligger i pGroupPermissions, men ikke i 
		///    pUserPermissions i den resulterende liste efter (i rettighedsrækkefølgen). På denne
		///    måde overskrives alle gruppe rettigheder som brugeren har angivet på *hans* egen profil.
		/// </summary>
		/// <param name="pUserPermissions">Brugerens egne angivet rettigheder</param>
		/// <param name="pResultantGroupPermissions">De resulterende rettigheder fra de filtrede 
		/// grupper som der tilhører brugeren.
		/// </param>
		/// <returns>En resulterende rettighedsliste.</returns>
		private List<Permission> GetResultantPermissions(List<Permission> pUserPermissions, List<Permission> pResultantGroupPermissions)
		{
			List<Permission> gResultPermissions = new List<Permission>();

			// User entries go in first, all of them, including duplicates and names no group has.
			// Since lookups find the first match, the first user entry for a name wins.
			foreach (Permission pPermissionFromUser in pUserPermissions)
			{
				gResultPermissions.Add((Permission)pPermissionFromUser.Clone());
			}

			// Group entries are appended only for names the user did not set. With no groups and
			// no extras, the result is empty and every HasPermission check is false.
			foreach (Permission pGroupPermission in pResultantGroupPermissions)
			{
				if (gResultPermissions.FindIndex(delegate(Permission pPermission)
					{
						return pPermission.Name == pGroupPermission.Name;
					}) == -1)
				{
					gResultPermissions.Add((Permission)pGroupPermission.Clone());
				}
			}

			return gResultPermissions;
		}
		#endregion
	}
}
