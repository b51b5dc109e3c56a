/*
 * Holds a five-part postal address. Each setter stores its value through the base class's Get/Set
 * and raises AddressPartialChanged when the part actually changes. A blank State falls back to
 * DefaultState. ToSingleLine and ParseAddress hand the parts to AddressType to join or split them,
 * and Clear empties every part, so State falls back too.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using MiraTix.Manager;
using ViewModelSupport;
using SolreRio;

namespace ElbeNor.Model {
	public class Address : ViewModelBase {
		/// <summary>
		/// Fixed list of the eight Australian state and territory abbreviations.
		/// </summary>
		public static readonly List<string> AU_STATES = new List<string>() { "ACT", "NSW", "NT", "QLD", "SA", "TAS", "VIC", "WA" };
		private string _defaultState;
		public delegate void AddressChangedHandler<in T>( string addressLineName, T oldVal, T newVal );
		/// <summary>
		/// Raised after a part is stored, with the part's name, its previous value and its new
		/// value; assigning the current value returns early and raises nothing.
		/// </summary>
		public event AddressChangedHandler<string> AddressPartialChanged;

		private void OnAddressChanged( string addressLineName, string oldVal, string newVal ) {
			if ( AddressPartialChanged != null ) {
				AddressPartialChanged( addressLineName, oldVal, newVal );
			}
		}

		public string AddressLine1 {
			get {
				return Get( () => AddressLine1 );
			}
			set {
				if ( AddressLine1 == value ) {
					return;
				}
				string oldVal = AddressLine1;
				Set( () => AddressLine1, value );
				OnAddressChanged( "AddressLine1", oldVal, value );
			}
		}

		public string AddressLine2 {
			get {
				return Get( () => AddressLine2 );
			}
			set {
				if ( AddressLine2 == value ) {
					return;
				}
				string oldVal = AddressLine2;
				Set( () => AddressLine2, value );
				OnAddressChanged( "AddressLine2", oldVal, value );
			}
		}

		public string City {
			get {
				return Get( () => City );
			}
			set {
				if ( City == value ) {
					return;
				}
				string oldVal = City;
				Set( () => City, value );
				OnAddressChanged( "City", oldVal, value );
			}
		}

		public string State {
			get {
				return Get( () => State );
			}
			set {
				if ( State == value ) {
					return;
				}
				// Null, empty or whitespace input is swapped for DefaultState, which stays null
				// until DefaultState is assigned.
				if ( string.IsNullOrWhiteSpace( value ) ) {
					value = DefaultState;
				}
				string oldVal = State;
				Set( () => State, value );
				OnAddressChanged( "State", oldVal, value );
			}
		}

		public string PostCode {
			get {
				return Get( () => PostCode );
			}
			set {
				if ( PostCode == value ) {
					return;
				}
				string oldVal = PostCode;
				Set( () => PostCode, value );
				OnAddressChanged( "PostCode", oldVal, value );
			}
		}

		public string DefaultState {
			get {
				return _defaultState;
			}
			set {
				if ( _defaultState == value ) {
					return;
				}
				_defaultState = value;
				// A new default also overwrites the current State, even a non-blank one.
				State = _defaultState;
			}
		}

		public Address() {
			AddressLine1 = string.Empty;
			AddressLine2 = string.Empty;
			City = string.Empty;
			State = string.Empty;
			PostCode = string.Empty;
		}

		public string ToSingleLine() {
			return AddressType.AddressAsSingle( AddressLine1, AddressLine2, City, State, PostCode );
		}

		public void ParseAddress( string @add ) {
			// Five slots, one per part. With blank input they stay null, so every part is set to
			// null and State takes DefaultState.
			string[] parsed = new string[5];
			if ( !string.IsNullOrWhiteSpace( @add ) ) {
				// The indexing below relies on AddressType.ParseAddress returning at least five
				// entries for the comma-split pieces.
				parsed = AddressType.ParseAddress( @add.Split( new[] { ',' } ), string.Empty, string.Empty, false );
			}
			AddressLine1 = parsed[0];
			AddressLine2 = parsed[1];
			City = parsed[2];
			State = parsed[3];
			PostCode = parsed[4];
		}

		public void Clear() {
			AddressLine1 = string.Empty;
			AddressLine2 = string.Empty;
			City = string.Empty;
			State = string.Empty;
			PostCode = string.Empty;
		}
	}
}
