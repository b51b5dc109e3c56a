/*
 * Keeps a newest-first list of HistoryItem entries, stored as XML in the user's settings folder.
 * The list is loaded lazily on first access to History. A shared instance is built on demand
 * through Lazy and takes its capacity from settings. Load and save failures are logged, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Xml.Serialization;
using MiraTix.Manager;
using MiraTix.CALTETIA.Common;
using ElbeNor.Utils;
using SolreRio;
using ElneVo;

namespace ElbeNor.Model {
	public class HistoryManager {
		private const string HistoryFile = "History.xml";
		private List<HistoryItem> _history;
		private readonly UserProfile _client = UserProfile.SingletonInstance;
		/// <summary>
		/// The default of 500 is replaced in the constructor by the configured maximum, which must
		/// be at least 1.
		/// </summary>
		private int _historyCapacity = 500;

		[XmlIgnore]
		public int HistoryCapacity {
			get {
				return _historyCapacity;
			}
			set {
				if ( value < 1 ) {
					throw new Exception( "Capacity can not be less the 1" );
				}
				_historyCapacity = value;
			}
		}

		[XmlElement( "History" )]
		public List<HistoryItem> History {
			get {
				if ( _history == null ) {
					LoadHistory();
				}
				return _history;
			}
			private set {
				_history = value;
			}
		}

		protected static volatile Lazy<HistoryManager> _instance = new Lazy<HistoryManager>( () => new HistoryManager() );

		public static HistoryManager Instance {
			get {
				return _instance.Value;
			}
		}

		public HistoryManager() {
			HistoryCapacity = SettingsHelper.Instance.HistoryMax;
		}

		public void AddToHistory( HistoryItem item ) {
			if ( item == null ) {
				throw new ArgumentNullException( "item" );
			}
			if ( History == null ) {
				History = new List<HistoryItem>();
			}
			// List.Contains uses the item's Equals, so a duplicate is ignored and the existing
			// entry keeps its position.
			if ( History.Contains( item ) ) {
				return;
			}
			History.Insert( 0, item );
			// For example, with capacity 3 and [c, b, a], adding d gives [d, c, b, a], and then a
			// is dropped; each call removes at most one entry.
			if ( History.Count > HistoryCapacity ) {
				History.RemoveAt( History.Count - 1 );
			}
		}

		public void ClearHistory() {
			History.Clear();
		}

		public void SaveHistory() {
			string file = Path.Combine( ( (User)_client ).UserSettingsPath, HistoryFile );
			try {
				// Negating CompareTo sorts the list in descending order; the in-memory list stays
				// reordered after the save.
				History.Sort( ( a, b ) => {
					return -1 * a.CompareTo( b );
				} );
				utils.SaveXml( file, History );
			}
			catch ( Exception ex ) {
				DebugLogger.Logger.Append( ex );
			}
		}

		public void LoadHistory() {
			string file = Path.Combine( ( (User)_client ).UserSettingsPath, HistoryFile );
			List<HistoryItem> historyItems = null;
			if ( File.Exists( file ) ) {
				try {
					historyItems = utils.LoadXml<List<HistoryItem>>( file );
				}
				catch ( Exception ex ) {
					DebugLogger.Logger.Append( ex );
				}
			}
			// A missing file and a failed read both yield an empty list, so History is non-null
			// after loading.
			if ( historyItems == null ) {
				historyItems = new List<HistoryItem>();
			}
			History = historyItems;
		}
	}
}
