using System;
using System.Linq;
using ViewModelSupport;

namespace ElbeNor
{
	/// <summary>
	/// Class that implements the IViewModelResolver from ViewModelSupport
	/// </summary>
	public class ViewModelResolver : IViewModelResolver
	{
		/// <summary>
		/// Resolve an object based on its name
		/// </summary>
		/// <param name="viewModelName">name of the object</param>
		/// <returns>an object corresponding to string name</returns>
		public object Resolve(string viewModelName)
		{
			// Matches on the simple type name only, across every type in this assembly. The
			// namespace is ignored and the first match wins.
			var type = GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == viewModelName);

			if (type == null)
				return null;
			// The type needs a public parameterless constructor, or Activator throws.
			return Activator.CreateInstance(type);
		}
	}
}
