/*
 * Names a GPIB interface by a trimmed symbolic name and queries the I/O libraries about it.
 * Equality and hashing use that name alone, compared case-sensitively, so " gpib0 " and "gpib0"
 * are the same interface but "GPIB0" is not. The lookup methods forward to IOLibraryProbe. The
 * card-name path turns a name into its SICL form and then opens a short-lived session to read the
 * card name.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using System;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Bus
{
	[XmlRootAttribute("GpibInterface", Namespace = "Agilent.B1500.Instrumentation.Bus")]
	public class GpibInterface : AutoMarshalByRefObject, IGpibInterface {
		#region constructors
		public GpibInterface() : this(string.Empty) {}

		public GpibInterface(string symbolicName) {
			this.symbolicName = (symbolicName == null ? string.Empty : symbolicName.Trim());
		}
		#endregion

		#region properties
		public string SymbolicName {
			get { return this.symbolicName; }
			set { this.symbolicName = (value == null ? string.Empty : value.Trim()); }
		}
		#endregion

		#region overriding methods
		override public bool Equals(object obj) {
			GpibInterface gpibInterface = obj as GpibInterface;
			return (gpibInterface == null ? false : (this.symbolicName == gpibInterface.symbolicName));
		}

		override public int GetHashCode() {
      return symbolicName.GetHashCode();
		}
		#endregion

		#region members
		public string RetrieveSiclName() {
			return IOLibraryProbe.RetrieveInterfaceSiclName(this.symbolicName);
		}

    /// <summary>
    /// Uses this interface's own name and an empty session type.
    /// </summary>
    public string RetriveSiclAddress( string stParam ) {
			return IOLibraryProbe.RetrieveInterfaceSiclAddress(this.symbolicName, stParam, "");
		}

    /// <summary>
    /// Ignores this instance's name and queries stIfName instead.
    /// </summary>
    public string RetriveSiclAddress( string stIfName, string stParam, string sessionType ) {
			return IOLibraryProbe.RetrieveInterfaceSiclAddress(stIfName, stParam, sessionType);
		}

    public string InterfaceCardName() {
      return interfaceCardName( this.RetrieveSiclName() );
    }
    /// <summary>
    /// Converts visaName to its SICL name first, then reads the card name the same way as the
    /// parameterless overload.
    /// </summary>
    public string InterfaceCardName( string visaName ) {

      string siclName = IOLibraryProbe.RetrieveInterfaceSiclName( visaName );

      return interfaceCardName( siclName );
    }


    /// <summary>
    /// Returns string.Empty when the session can't be opened (id 0). Otherwise it reads the logical
    /// unit number, fetches that unit's info record, takes its cardname and closes the session.
    /// </summary>
    private string interfaceCardName( string siclName ) {
      string cardName = string.Empty;
      int id = SiclMarshaling.Open( siclName );
      if ( id != 0 ) {
        int num = 0;

        SiclMarshaling.GetLogicalUnit( id, ref num );

        SiclMarshaling.lu_info info = new SiclMarshaling.lu_info();
        SiclMarshaling.GetLogicalUnitInfo( num, out info );

        cardName = info.cardname;

        SiclMarshaling.Close( id );
      }
      return cardName;
    }
		#endregion

		#region private members
		private string symbolicName;
		#endregion
	}
}
