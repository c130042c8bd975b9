/*
 * Represents one USB-488 instrument as an interface plus a parameter string, and opens a SICL
 * session to it on demand. The address is resolved in stages. First, the parameter's first two
 * numeric fields are rewritten to hex and looked up through the interface. Failing that, a
 * bracketed symbolic address is built, and failing that, the raw parameter is used.
 * Usb488SiclWrapper opens that address, falls back to a probe lookup when the direct open fails,
 * and verifies the link by setting a timeout and reading the status byte.
 */
using System ;
using System.Collections.Generic ;
using System.Xml.Serialization ;

using NetWorks = Agilent.B1500.InterOpModels ;
using ServiceKernel = Agilent.B1500.InterOpModels ;
using IUsb488Device = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IUsb488Device ;
using IUsb488DeviceCollection = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IUsb488DeviceCollection ;
using IGpibInterface = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IGpibInterface ;

namespace Agilent.B1500.Instrumentation.Bus
{
	/// <summary>リモート可能な USB488 デバイス クラス．</summary>
	/// <remarks>デフォルトコンストラクタが must です．</remarks>
	[XmlRootAttribute( "Usb488Device", Namespace = "Agilent.B1500.Instrumentation.Bus" )]
	public class Usb488Device
		: NetWorks.AutoMarshalByRefObject, IUsb488Device, IDevice
	{
		#region constructors

		public Usb488Device()
			: this( new GpibInterface( string.Empty ), string.Empty )
		{ }

		/// <summary>
		/// The parameter is stored unchecked, unlike through Usb488IfParameter, so the default
		/// constructor can leave it empty.
		/// </summary>
		public Usb488Device( GpibInterface usb488Interface, string interfaceParam )
		{
			if ( null == usb488Interface ) { throw new ArgumentNullException() ; }
			this.usb488Interface = usb488Interface ;
			this.usb488IfParam = interfaceParam ;
			this.io = null ;
		}

		#endregion

		#region IUsb488Device members

		private GpibInterface usb488Interface ;
		private string usb488IfParam ;

		IGpibInterface IUsb488Device.Usb488Interface
		{ get { return usb488Interface ; } }

		public GpibInterface Usb488Interface { set { if ( null == value ) { throw new ArgumentException() ; }
													 usb488Interface = value ; }
											   get { return usb488Interface ; } }

		/// <summary>
		/// Assigning an empty string throws Usb488InterfaceParameterEmptyException naming the
		/// interface.
		/// </summary>
		public string Usb488IfParameter { set { usb488IfParam = VerifyUsb488IfParam( value ) ; }
										  get { return usb488IfParam ; } }

		#endregion

		#region IDevice members

		/// <summary>
		/// Stays null until a session opens successfully; afterwards the same wrapper is reused.
		/// </summary>
		private IDeviceIO io ;


		/// <summary>
		/// Opening is lazy: each access while io is null retries InitIO, and any open failure
		/// propagates to the caller.
		/// </summary>
		[XmlIgnore]
		public IDeviceIO DeviceIO
		{ get { return (null != io) ? io : InitIO() ; } }


		/// <summary>
		/// Reports whether a session exists, attempting one open if needed and swallowing its
		/// exception; once io is set it returns true without touching the device again.
		/// </summary>
		public bool TestAvailability()
		{
			if ( null == io ) {
				try { InitIO() ; }
				catch { }
			}
			return ( null != io ) ;
		}

		#endregion

		#region Object overrides

		/// <summary>
		/// Two devices are equal when both their interfaces and their parameters are equal;
		/// GetHashCode XORs the same two hashes, so equal devices hash alike.
		/// </summary>
		public override bool Equals( object obj )
		{
			Usb488Device target = obj as Usb488Device ;
			return null != target
				&& usb488Interface.Equals( target.usb488Interface ) && usb488IfParam.Equals( target.usb488IfParam ) ;
		}

		public override int GetHashCode()
		{ return usb488Interface.GetHashCode() ^ usb488IfParam.GetHashCode() ; }

		#endregion

		#region internal methods

		private IDeviceIO InitIO()
		{
			// io is assigned only after the wrapper constructor returns, so a failed open leaves
			// io null for the next retry.
			io = new Usb488SiclWrapper( this.SiclAddress ) ;	// may throw
			return io ;
		}

		private string VerifyUsb488IfParam( string value )
		{
			if ( 0 >= value.Length ) { throw new ServiceInterface.Usb488InterfaceParameterEmptyException( usb488Interface.SymbolicName, value ) ; }
			return value ;
		}

		#endregion

		#region SICL internal address

		public string SiclAddress {
			get
			{
				// Worked cases: "1024::435::SN1" is looked up as "0x0400::0x01b3::SN1"; if that
				// lookup returns empty, the result is SymbolicName plus "[1024::435::SN1]"; if
				// anything throws, such as a parameter with no "::", the raw parameter is
				// returned.
				string retVal = this.usb488IfParam;
				try
				{
					string rv = GetSiclAddress();
					if ( String.IsNullOrEmpty( rv ) )
						retVal = MakeSiclAddress();
					else
						retVal = rv;
				}
				catch
				{
					retVal = this.usb488IfParam;
				}
				return retVal;
			}
		}

		/// <summary>.ini ファイル内部からエイリアス名を取り出す．</summary>
		/// <returns>エイリアス名文字列．見つからなければ空文字列．</returns>
		private string GetSiclAddress()
		{
			string param = UsbSerialDec2Hex( this.usb488IfParam ) ;
			return usb488Interface.RetriveSiclAddress( param ) ;
		}

		/// <summary>SICL アドレスを生成するだけ．</summary>
		/// <returns>SICL アドレス文字列．</returns>
		private string MakeSiclAddress()
		{ return usb488Interface.SymbolicName + "[" + this.usb488IfParam + "]" ; }

		private static String UsbSerialDec2Hex( String usbIfParam )
		{
			string[] s_adrs = usbIfParam.Split( new string[]{"::"}, StringSplitOptions.RemoveEmptyEntries ) ;

			// Fewer than two non-empty fields, for example "SN1" alone, throws, so SiclAddress
			// falls back to the raw parameter.
			if ( s_adrs.Length < 2 ) { throw new System.Exception( ) ; }

			// Only the first two fields are converted, each only when it is all digits: 1024
			// becomes "0x0400" via lowercase four-digit hex, and a value too large for int makes
			// int.Parse throw.
			for ( int i = 0; i < 2; i++ )
			{
				if ( isNumeric( s_adrs[i] ) )
					s_adrs[i] = "0x" + int.Parse( s_adrs[i] ).ToString( "x4" ) ;
			}

			// Rejoining with "::" drops the empty fields that Split removed, so "a::::b" comes
			// back as "a::b".
			string retVal = s_adrs[0] ;
			for ( int i = 1; i < s_adrs.Length; i++ )
				retVal = retVal + "::" + s_adrs[i] ;

			return retVal ;
		}

		/// <summary>
		/// An empty string counts as numeric, but Split has already removed empty fields before
		/// this is called.
		/// </summary>
		private static bool isNumeric( string st )
		{
			foreach ( char c in st )
			{
				if ( c < '0' || '9' < c ) return false ;
			}

			return true ;
		}

		#endregion
	}


// ======================================================================


	/// <summary>リモート可能な USB 488 デバイスの具象コレクション クラス．</summary>
	public class Usb488DeviceCollection
		: DeviceCollection, IUsb488DeviceCollection
	{
		#region constructors

		public Usb488DeviceCollection() : base() { this.core = new Usb488DeviceCollectionCore() ; }

		/// <summary>
		/// The core passed in is cloned, so the caller's instance stays independent of this
		/// collection.
		/// </summary>
		public Usb488DeviceCollection( Usb488DeviceCollectionCore core ) : base()
		{ this.core = (Usb488DeviceCollectionCore) core.Clone(); }

		#endregion

		private Usb488DeviceCollectionCore core ;

		#region accessors

		IUsb488Device IUsb488DeviceCollection.this[int index] { get { return core[index] ; } }
		public Usb488Device this[int index] { get { return core[index] ; } }

		#endregion

		#region methods

		public void Add( Usb488Device device ) { core.Add( device ) ; }
		public void Remove( Usb488Device device ) { core.Remove( device ) ; }
		/// <summary>
		/// ToCore also clones, handing out a snapshot.
		/// </summary>
		public Usb488DeviceCollectionCore ToCore() { return (Usb488DeviceCollectionCore) core.Clone() ; }

		#endregion

		/// <summary>
		/// The base DeviceCollection works on the devices through this core.
		/// </summary>
		protected override DeviceCollectionCore GetCore() { return core ; }
	}


// ======================================================================

	/// <summary>リモート可能な USB 488 デバイスの具象コレクション クラスの、remoting 具象ストラクチャ．</summary>
	[XmlRootAttribute( "Usb488DeviceCollectionCore", Namespace="Agilent.B1500.Instrumentation.Bus" )]
	public class Usb488DeviceCollectionCore
		: DeviceCollectionCore
	{
		public Usb488DeviceCollectionCore() : base() { }

		protected Usb488DeviceCollectionCore( Usb488DeviceCollectionCore x ) : base( x ) { }

		#region accessors

		[XmlArrayItemAttribute( typeof(Usb488Device) )]
		public Usb488Device[] Devices
		{
			// Validation precedes Clear, so existing entries are discarded only after the whole
			// array has been checked.
			set { VerifyNoNull( value ) ; Clear() ; AddRange( value ) ; }
			get { return ToArray() ; }
		}

		public new Usb488Device this[int index] { get { return (Usb488Device)base[index] ; } }

		public override object Clone()
		{ return new Usb488DeviceCollectionCore( this ) ; }

		#endregion

		#region methods

		public void Add( Usb488Device device )
		{ base.Add( VerifyNotNull( device ) ) ; }

		public void Remove( Usb488Device device )
		{ base.Remove( device ) ; }

		public Usb488Device[] ToArray()
		{ return (Usb488Device[]) base.ToArray( typeof( Usb488Device ) ) ; }

		#endregion

	}


// ======================================================================

	/// <summary>USB バスインターフェース製品向けの SICL ラッパークラス．</summary>
	public class Usb488SiclWrapper
		: SiclWrapper
	{
		private string alias ;

		/// <summary>Opens the specified alias by USB-488 with a default "detectionTimeout" value.</summary>
		/// <param name="alias">USB-488 alias name to open.</param>
		/// <since>5.3</since>
		public Usb488SiclWrapper( string alias )
			: this( alias, Default.Timeout ) { }

		/// <summary>Opens the specified alias as a pointer of USB-488 SICL communication.</summary>
		/// <param name="alias">SICL address to open.</param>
		/// <param name="detectionTimeout">The integer value of detectionTimeout(It is millisecond order). </param>
		/// <since>5.3</since>
		public Usb488SiclWrapper( string alias, int detectionTimeout )
			: base( Open( alias, detectionTimeout ) )
		{ this.alias = alias ; }

		protected override string GetAddress()
		{ return alias ; }

		protected override ServiceInterface.TimeoutException CreateTimeoutException( int timeout, string reason )
		{ return new ServiceInterface.Usb488TimeoutException( alias, timeout, reason, new System.IO.IOException( ConcatenateHistory() ) ) ; }

		protected override ServiceInterface.GenericException CreateGenericException( string reason )
		{ return new ServiceInterface.Usb488GenericException( alias, reason, new System.IO.IOException( ConcatenateHistory() ) ) ; }

		protected override ServiceInterface.GenericException CreateGenericException( string reason, SystemException inner )
		{ return new ServiceInterface.Usb488GenericException( alias, reason, inner ) ; }

		/// <summary>
		/// Verifies the session by setting detectionTimeout and reading the status byte; any
		/// failure, including a non-zero SICL code, closes the handle before rethrowing so no
		/// session stays open.
		/// </summary>
		private static int Open( string alias, int detectionTimeout )
		{
			if ( null == alias ) { throw new ArgumentNullException() ; }

			// This resolves to the one-argument Open below, which may retry with a probe-resolved
			// address.
			int id = Usb488SiclWrapper.Open( alias ) ;
			try {
				int timeout = SiclMarshaling.Timeout( id, detectionTimeout ) ;
				if ( SiclMarshaling.NoError != timeout ) {
					throw new ServiceInterface.Usb488DeviceNotFoundException( alias, SiclMarshaling.GetErrStr( timeout) ) ;
				}
				byte stb = 0 ;
				int err = SiclMarshaling.ReadStb( id, ref stb ) ;
				if ( SiclMarshaling.NoError != err ) {
					throw new ServiceInterface.Usb488DeviceNotFoundException( alias, SiclMarshaling.GetErrStr( err ) ) ;
				}
			}
			catch ( Exception ) {
				SiclMarshaling.Close( id ) ;
				throw ;
			}
			return id ;
		}

		/// <summary>Opens the specified alias as a pointer of SICL communication.</summary>
		/// <param name="alias">USB Serial Number to open.</param>
		/// <returns>Session handle.</returns>
		/// <since>5.2</since>
		private static int Open( string alias )
		{
			// Only Usb488DeviceNotFoundException triggers the second attempt; a failure in the
			// fallback propagates.
			try { return OpenByName( alias ) ; }
			catch ( ServiceInterface.Usb488DeviceNotFoundException ) { return OpenByName( ResolveAddress( alias ) ) ; }
		}

		/// <summary>Opens the specified alias as a pointer of SICL communication.</summary>
		/// <param name="name">SICL address to open.</param>
		/// <returns>Session handle.</returns>
		/// <since>5.2</since>
		private static int OpenByName( string name )
		{
			int id = SiclMarshaling.Open( name ) ;
			// SICL returns handle 0 on failure, and the error number is read at once so the
			// message describes this open.
			if ( 0 == id ) {
				throw new ServiceInterface.Usb488DeviceNotFoundException( name, SiclMarshaling.GetErrStr( SiclMarshaling.GetErrNo() ) ) ;
			}
			return id ;
		}

		/// <summary>Translates the given device alias such as "USB0::0x0400::0x01B3::xxxxx::INSTR" to SICL address such as "USB2[1::2226::C80]".</summary>
		/// <param name="alias">Device alias such as "USB0::0x0400::0x01B3::xxxxx::INSTR".</param>
		/// <returns>SICL address such as "USB2[1::2226::C80]".</returns>
		/// <since>5.2</since>
		private static string ResolveAddress( string alias )
		{
			string address = IOLibraryProbe.RetrieveDeviceSiclAddress( alias ) ;
			// A null probe result becomes a not-found exception naming the original alias.
			if ( null == address ) {
				throw new ServiceInterface.Usb488DeviceNotFoundException( alias, "No SICL address for " + alias + "." ) ;
			}
			return address ;
		}

	}
}
