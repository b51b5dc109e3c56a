/*
 * Holds a path with a flag saying whether it can be unpinned, and saves or loads a list of such
 * items as XML in a file named by FileName under a given directory. Items compare by their path's
 * hash code, and setting the path raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using MiraTix.CALTETIA.Common;
using ElbeNor.Annotations;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer {
	[XmlRoot]
	public class PinnedItem : INotifyPropertyChanged {
		public static string FileName = "Favourites.xml";

		private string _path;

		[XmlAttribute("Path")]
		public string Path {
			get { return _path; }
			// A null value leaves the old path in place, yet the change notice is still raised.
			set {
				if ( value != null ) {
					_path = value;
				}
				this.OnPropertyChanged("Path");
			}
		}

		[XmlAttribute("CanBeUnpinned")]
		public bool CanBeUnpinned { get; set; }

		public PinnedItem() {
		}

		public PinnedItem(string path, bool canBeUnpinned = true) {
			this.Path = path;
			this.CanBeUnpinned = canBeUnpinned;
		}

		public override int GetHashCode() {
			// A null path hashes to 0.
			int? hashCode = this.Path?.GetHashCode();
			return hashCode ?? 0;
		}

		public override string ToString() {
			return this.Path;
		}

		public override bool Equals(object obj) {
			if ( obj == null ) {
				return false;
			}
			return this.GetHashCode().Equals(obj.GetHashCode());
		}


		public static void SaveFavouriteItems(IList<PinnedItem> items, string directory) {
			try {
				// Copies the items into a List because the XML helper is given that concrete type;
				// any failure is swallowed.
				utils.SaveXml<List<PinnedItem>>(System.IO.Path.Combine(directory, FileName), new List<PinnedItem>(items));

			} catch { }
		}

		public static IList<PinnedItem> LoadFavouriteItems(string directory) {
			string path = System.IO.Path.Combine(directory, FileName);
			if ( File.Exists(path) == false )
				return new List<PinnedItem>();
			IList<PinnedItem> list = null;
			try {
				list = utils.LoadXml<List<PinnedItem>>(path);

			} catch { }
			// A missing file, a failed load or a null result all give an empty list.
			return list ?? new List<PinnedItem>();
		}

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion // PropertyChanged
	}
}
