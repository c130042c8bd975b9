using System ;
using System.Collections.Generic ;
using System.Runtime.InteropServices ;
using System.Text ;
using System.Xml.Serialization ;

using NetWorks = Agilent.B1500.InterOpModels ;
using ServiceKernel = Agilent.B1500.InterOpModels ;
using ILanConfiguration = Agilent.B1500.Instrumentation.Bus.ServiceInterface.ILanConfiguration ;
using ILanDeviceCollection = Agilent.B1500.Instrumentation.Bus.ServiceInterface.ILanDeviceCollection ;
using ILanDevice = Agilent.B1500.Instrumentation.Bus.ServiceInterface.ILanDevice ;
using IGpibInterface = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IGpibInterface ;

namespace Agilent.B1500.Instrumentation.Bus
{
	/// <summary>リモート可能な LAN 通信設定クラス．</summary>
	/// <remarks>デフォルトコンストラクタが must です．</remarks>
	[XmlRootAttribute( "LanConfiguration", Namespace = "Agilent.B1500.Instrumentation.Bus" )]
	public class LanConfiguration
		: NetWorks.AutoMarshalByRefObject, ILanConfiguration
	{
		/// <summary>
		/// Parameterless constructor so XmlSerializer and remoting can create the object; it starts
		/// with an empty device list and the default "lan" interface.
		/// </summary>
		public LanConfiguration()
		{
			lanDevices = new LanDeviceCollection() ;
			lanInterface = new GpibInterface( DefaultInterfaceName ) ;
		}

		#region ILanConfiguration members

		public const string DefaultInterfaceName = "lan" ;
		private LanDeviceCollection lanDevices ;
		private GpibInterface lanInterface ;


		[XmlIgnore]
		ILanDeviceCollection ILanConfiguration.LanDevices
		{ get { return lanDevices ; } }

		[XmlIgnore]
		public LanDeviceCollection LanDevices { get { return lanDevices ; } }
		/// <summary>
		/// This is the property XmlSerializer saves and loads. The getter returns a clone, so
		/// changing the returned core does not touch the live list. The setter clones again into a
		/// new collection.
		/// </summary>
		public LanDeviceCollectionCore DevicesCore { set { lanDevices = new LanDeviceCollection( value ) ; }
													 get { return lanDevices.ToCore() ; } }


		/// <summary>
		/// The "as" cast turns any IGpibInterface that is not a GpibInterface into null, and the
		/// LanDevice constructor then throws ArgumentNullException.
		/// </summary>
		public void AddLanDevice( IGpibInterface lanInterface, string lanIfParam )
		{ lanDevices.Add( new LanDevice( lanInterface as GpibInterface, lanIfParam ) ) ; }
		/// <summary>
		/// Removal goes by LanDevice.Equals (same interface and parameter), not by reference. An
		/// object that is not a LanDevice arrives as null.
		/// </summary>
		public void RemoveLanDevice( ILanDevice device )
		{ lanDevices.Remove( device as LanDevice ) ; }


		[XmlIgnore]
		IGpibInterface ILanConfiguration.LanInterface
		{ get { return lanInterface ; } }

		/// <summary>
		/// A null value falls back to a fresh "lan" interface, so LanInterface is never null after
		/// a set.
		/// </summary>
		public GpibInterface LanInterface { set { lanInterface = (null != value) ? value : new GpibInterface( DefaultInterfaceName ) ; }
											get { return lanInterface ; } }

		#endregion
	}


// ======================================================================


	/// <summary>リモート可能な LAN デバイス クラス．</summary>
	/// <remarks>デフォルトコンストラクタが must です．</remarks>
	[XmlRootAttribute( "LanDevice", Namespace = "Agilent.B1500.Instrumentation.Bus" )]
	public class LanDevice
		: NetWorks.AutoMarshalByRefObject, ILanDevice, IDevice
	{
		#region constructors

		/// <summary>
		/// Needed by XmlSerializer. The empty interface name and parameter are meant to be
		/// overwritten by the deserialized properties.
		/// </summary>
		public LanDevice()
			: this( new GpibInterface( string.Empty ), string.Empty )
		{ }

		/// <summary>
		/// The parameter is stored without the empty check that the LanIfParameter setter runs. A
		/// null parameter makes Equals, GetHashCode and SiclAddress throw later.
		/// </summary>
		public LanDevice( GpibInterface lanInterface, string interfaceParam )
		{
			if ( null == lanInterface ) { throw new ArgumentNullException() ; }
			this.lanInterface = lanInterface ;
			this.lanIfParam = interfaceParam ;
			this.io = null ;
		}

		#endregion

		#region ILanDevice members

		private GpibInterface lanInterface ;
		private string lanIfParam ;


		IGpibInterface ILanDevice.LanInterface
		{ get { return lanInterface ; } }

		public GpibInterface LanInterface { set { if ( null == value ) { throw new ArgumentException() ; }
												lanInterface = value ; }
											get { return lanInterface ; } }

		/// <summary>
		/// An empty string throws here. A null value throws NullReferenceException from
		/// VerifyLanIfParam.
		/// </summary>
		public string LanIfParameter { set { lanIfParam = VerifyLanIfParam( value ) ; }
										 get { return lanIfParam ;  } }


		#endregion

		#region IDevice members

		private IDeviceIO io ;


		/// <summary>
		/// The session is opened lazily on first access. If opening fails, the exception reaches
		/// the caller and io stays null, so the next access tries again.
		/// </summary>
		[XmlIgnore]
		public IDeviceIO DeviceIO
		{ get { return (null != io) ? io : InitIO() ; } }


		/// <summary>
		/// Opening is tried at most once per call. Any failure is swallowed and reported as false.
		/// Once a session exists, this returns true without touching the device again.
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
		/// Two devices are equal when both the interface and the parameter match. Collection Remove
		/// and duplicate handling depend on this.
		/// </summary>
		public override bool Equals( object obj )
		{
			LanDevice target = obj as LanDevice ;
			return null != target
				&& lanInterface.Equals( target.lanInterface ) && lanIfParam.Equals( target.lanIfParam ) ;
		}

		/// <summary>
		/// Kept consistent with Equals by combining the same two fields.
		/// </summary>
		public override int GetHashCode()
		{ return lanInterface.GetHashCode() ^ lanIfParam.GetHashCode() ; }

		#endregion


		#region internal methods

		/// <summary>
		/// The false argument means a non-socket session. Passing true always makes
		/// LanSiclWrapper.Open throw.
		/// </summary>
		private IDeviceIO InitIO()
		{ return io = new LanSiclWrapper( this.SiclAddress, false ) ; }

		private string VerifyLanIfParam( string value )
		{
			if ( 0 >= value.Length ) { throw new ServiceInterface.LanInterfaceParameterEmptyException( lanInterface.SymbolicName, value ) ; }
			return value ;
		}

		#endregion

		#region SICL internal address

		/// <summary>
		/// An alias found through the interface is used first. If the lookup returns an empty
		/// string, an address is built from the parameter.
		/// </summary>
		public string SiclAddress {
			get {
				String addr = GetSiclAddress();
				if ( addr.Equals( String.Empty ) ) {
					addr = MakeSiclAddress();
				}
				return( addr );
			}
		}

		/// <summary>.ini ファイル内部からエイリアス名を取り出す．</summary>
		/// <returns>エイリアス名文字列．見つからなければ空文字列．</returns>
		private string GetSiclAddress()
		{ return lanInterface.RetriveSiclAddress( lanIfParam ) ; }

		/// <summary>SICL アドレスを生成するだけ．</summary>
		/// <returns>SICL アドレス文字列．</returns>
		private string MakeSiclAddress()
		{
			string[] s_adrs = lanIfParam.Split( new string[]{"::"}, StringSplitOptions.RemoveEmptyEntries ) ;
			return lanInterface.SymbolicName + "[" + s_adrs[0] + "]" + ( s_adrs.Length > 1 ? ":" + s_adrs[1] : String.Empty ) ;
		}

		#endregion
	}


// ======================================================================


	// ======================================================================
	/// <summary>リモート可能な LAN デバイスの具象コレクション クラス．</summary>
	public class LanDeviceCollection
		: DeviceCollection, ILanDeviceCollection
	{
		#region constructors

		/// <summary>
		/// The wrapper owns its core exclusively. Both constructors and ToCore clone, so no core
		/// instance is ever shared with a caller.
		/// </summary>
		public LanDeviceCollection() : base() { core = new LanDeviceCollectionCore() ; }

		public LanDeviceCollection( LanDeviceCollectionCore core ) : base()
		{ this.core = (LanDeviceCollectionCore) core.Clone(); }

		#endregion

		private LanDeviceCollectionCore core ;

		#region accessors

		ILanDevice ILanDeviceCollection.this[int index] { get { return core[index] ; } }
		public LanDevice this[int index] { get { return core[index] ; } }

		#endregion

		#region methods

		public void Add( LanDevice device ) { core.Add( device ) ; }
		public void Remove( LanDevice device ) { core.Remove( device ) ; }
		public LanDeviceCollectionCore ToCore() { return (LanDeviceCollectionCore) core.Clone() ; }

		#endregion

		/// <summary>
		/// The base DeviceCollection works on the same core instance that Add and Remove change.
		/// </summary>
		protected override DeviceCollectionCore GetCore() { return core ; }
	}


	[XmlRootAttribute( "LanDeviceCollectionCore", Namespace="Agilent.B1500.Instrumentation.Bus" )]
	public class LanDeviceCollectionCore
		: DeviceCollectionCore
	{
		public LanDeviceCollectionCore() : base() { }

		protected LanDeviceCollectionCore( LanDeviceCollectionCore x ) : base( x ) { }

		#region accessors

		[XmlArrayItemAttribute( typeof(LanDevice) )]
		public LanDevice[] Devices
		{
			// The whole array is checked for null entries before Clear. A rejected array therefore
			// leaves the existing contents unchanged.
			set { VerifyNoNull( value ) ; Clear() ; AddRange( value ) ; }
			get { return ToArray() ; }
		}

		public new LanDevice this[int index] { get { return (LanDevice)base[index] ; } }

		/// <summary>
		/// A copy is made through the protected copy constructor. Whether device items are shared
		/// with the copy depends on the base copy constructor.
		/// </summary>
		public override object Clone()
		{ return new LanDeviceCollectionCore( this ) ; }

		#endregion

		#region methods

		/// <summary>
		/// Null devices are rejected here, so the indexer cast never meets a null added this way.
		/// </summary>
		public void Add( LanDevice device ) { base.Add( VerifyNotNull( device ) ) ; }
		public void Remove( LanDevice device ) { base.Remove( device ) ; }
		public LanDevice[] ToArray() { return (LanDevice[]) base.ToArray( typeof( LanDevice ) ) ; }

		#endregion

	}


// ======================================================================

	/// <summary>LAN インターフェース製品向けの SICL ラッパー クラス．</summary>
	public class LanSiclWrapper
		: SiclWrapper
	{
		private string alias ;

		/// <summary>Opens the specified alias by real-device with Ethernet.
		///	A "detectionTimeout" is two second. </summary>
		/// <param name="alias">Ethernet alias name to open.</param>
		/// <param name="bSocket">true if instrument connected by socket; otherwise false.</param>
		/// <since>5.3</since>
		public LanSiclWrapper( string alias, bool bSocket )
			: this( alias, Default.Timeout, bSocket ) { }

		/// <summary>Opens the specified alias as a pointer of Ethernet SICL communication.</summary>
		/// <param name="alias">SICL address to open.</param>
		/// <param name="detectionTimeout">The integer value of detectionTimeout(It is millisecond order). </param>
		/// <param name="bSocket">true if instrument connected by socket; otherwise false.</param>
		/// <since>5.3</since>
		public LanSiclWrapper( string alias, int detectionTimeout, bool bSocket )
			: base( Open( alias, detectionTimeout, bSocket ) )
		{ this.alias = alias ; }

		protected override string GetAddress()
		{ return alias ; }

		protected override ServiceInterface.TimeoutException CreateTimeoutException( int timeout, string reason )
		{ return new ServiceInterface.LanTimeoutException( alias, timeout, reason, new System.IO.IOException( ConcatenateHistory() ) ) ; }

		protected override ServiceInterface.GenericException CreateGenericException( string reason )
		{ return new ServiceInterface.LanGenericException( alias, reason, new System.IO.IOException( ConcatenateHistory() ) ) ; }

		protected override ServiceInterface.GenericException CreateGenericException( string reason, SystemException inner )
		{ return new ServiceInterface.LanGenericException( alias, reason, inner ) ; }

		/// <summary>Opens the specified alias ethernet device.</summary>
		/// <param name="alias">SICL address to open.</param>
		/// <param name="detectionTimeout">The integer value of detectionTimeout(It is millisecond order). </param>
		/// <param name="bSocket">true if instrument connected by socket; otherwise false.</param>
		/// <returns>GWSL session value.</returns>
		private static int Open( string alias, int detectionTimeout, bool bSocket )
		{
			if ( null == alias ) { throw new ArgumentNullException() ; }

			// A zero handle means the open failed. The error text is read right away, because a
			// later SICL call can replace it.
			int id = SiclMarshaling.Open( alias ) ;
			if ( 0 == id ) {
				throw new ServiceInterface.LanDeviceNotFoundException( alias, SiclMarshaling.GetErrStr( SiclMarshaling.GetErrNo() ) ) ;
			}
			// From here on the handle is open, so every failure path has to close it before
			// rethrowing, or the session leaks.
			try {
				if ( bSocket )
				{
					// Socket sessions are not supported. Any request for one closes the session
					// and fails as not found.
					throw new ServiceInterface.LanDeviceNotFoundException( alias, "Cannot connect by session type SOCKET." ) ;
				}
				// The short detection timeout bounds the status-byte read that follows. That read
				// is the actual check that the instrument answers.
				int timeout = SiclMarshaling.Timeout( id, detectionTimeout ) ;
				if ( SiclMarshaling.NoError != timeout ) {
					throw new ServiceInterface.LanDeviceNotFoundException( alias, SiclMarshaling.GetErrStr( timeout) ) ;
				}
				byte stb = 0 ;
				int err = SiclMarshaling.ReadStb( id, ref stb ) ;
				if ( SiclMarshaling.NoError != err ) {
					throw new ServiceInterface.LanDeviceNotFoundException( alias, SiclMarshaling.GetErrStr( err ) ) ;
				}
			}
			catch ( Exception ) {
				SiclMarshaling.Close( id ) ;
				throw ;
			}
			// On success, the caller (the SiclWrapper base) takes over the open handle.
			return id ;
		}
	}


// ======================================================================

	/// <summary>SICL を直接に触るクラス．</summary>
	public class SiclMarshaling
	{
		/// <summary>
		/// These values are passed straight to sicl32.dll, so they must match the native library's
		/// constants.
		/// </summary>
		public const int I_BUF_READ = 1 ;
		public const int I_BUF_WRITE = 2 ;
		public const int I_ERR_NOERROR = 0 ;
		public const int I_ERR_TIMEOUT = 15 ;
		public const int I_TERM_MAXCNT = 1 ;
		public const int I_TERM_CHR = 2 ;
		public const int I_TERM_END = 4 ;
		public const int NoError = I_ERR_NOERROR ;
		public const int IOTimeOut = I_ERR_TIMEOUT ;
		/// <summary>iread が読み込みを終えた理由 (reason のビット)．</summary>
		public class IORC
		{
			public const int IORCompletedDueToReceivingMaximumNumberOfBytesWithoutEndOfSourceString = I_TERM_MAXCNT ;
			public const int IORComplatedDueToReceivingEndOfSourceString = I_TERM_CHR ;
			public const int IORComplatedDueToReceivingCharacterContainingEOI = I_TERM_END ;
		}
		/// <summary>status byte のビット．</summary>
		public class STB
		{
			/// <summary>request service (RQS) ビット．</summary>
			public const int Requesting = 0x40 ;
		}
		/// <summary>エラー文字列バッファのサイズ．</summary>
		public const int ErrStrBufSize = 4096 ;

		public unsafe delegate void SrqCallback() ;

		#region Imported methods of sicl32.dll

		/// <summary>I/O Library を取り込むmechanism．</summary>
		public static void WarmUp()
		{ igeterrno() ; }

		/// <summary>GPIB I/O を clear する．</summary>
		/// <param name="session">GPIB セッション ハンドル．</param>
		/// <returns>success: 0 / error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iclear" )]
		private static extern int iclear( int id ) ;
		public static int Clear( int id ) { return iclear( id ) ; }

		/// <summary>SICL リソースを開放する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>success: 0 / error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iclose" )]
		private static extern int iclose( int id ) ;
		public static int Close( int id ) { return iclose( id ) ; }

		/// <summary>SICL デバイスから文字列データを読み込む．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="buf">文字列配列．</param>
		/// <param name="reason">終端文字の種類(out)．</param>
		/// <param name="actualcnt">読み込まれた文字列数(out)．</param>
		/// <returns>success: 0 / error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="ifread" )]
		private unsafe static extern int ifread( int id, byte* buf, uint bufsize, int* reason, uint* actualcnt ) ;
		/// <summary>
		/// The buffer is pinned only while the native call runs. The out values are copied back in
		/// finally, so they are set even if the call throws. The whole array length is passed as
		/// the buffer size.
		/// </summary>
		public unsafe static int FRead( int id, byte[] buf, ref int reason, ref UInt32 actualcnt )
		{
			fixed ( byte* p = buf ) {
				int lreason = 0 ;
				uint lactualcnt = 0 ;
				try { return ifread( id, p, (uint) buf.Length, &lreason, &lactualcnt ) ; }
				finally { reason = lreason ; actualcnt = lactualcnt ; }
			}
		}

		/// <summary>SICL デバイスへ文字列を書き込む．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="buf">文字列配列．</param>
		/// <param name="endi">終端マーク．0: no / non-0: end-if-identified．</param>
		/// <param name="actualcnt">書き込まれた文字列数(out)．</param>
		/// <returns>success: 0 / error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="ifwrite" )]
		private unsafe static extern int ifwrite( int id, byte* buf, UInt32 datalen, int endi, uint* actualcnt ) ;
		public unsafe static int FWrite( int id, byte[] buf, int endi, ref UInt32 actualcnt )
		{
			fixed ( byte* p = buf ) {
				uint lactualcnt = 0 ;
				try { return  ifwrite( id, p, (uint) buf.Length, endi, &lactualcnt ) ; }
				finally { actualcnt = lactualcnt ; }
			}
		}

		/// <summary>I/O failure にセットされたエラーナンバーを読み出す．</summary>
		/// <returns>エラーナンバー．</returns>
		[DllImport( "sicl32.dll", EntryPoint="igeterrno" )]
		private static extern int igeterrno() ;
		public static int GetErrNo() { return igeterrno() ; }

		/// <summary>エラーナンバー に関するerror message を返す．</summary>
		/// <param name="errorcode">SICL error code．</param>
		/// <returns>error message．</returns>
		[DllImport( "sicl32.dll", EntryPoint="igeterrstr" )]
		unsafe private static extern byte *igeterrstr( int errorcode ) ;
		/// <summary>
		/// The native string is copied into managed memory right away, because the next SICL call
		/// can overwrite it. Anything over 4096 bytes is cut off.
		/// </summary>
		public unsafe static String GetErrStr( int errorcode )
		{
			/// <remarks>SICL can set the error string up to the next call to any SICL function.
			/// すなわち、関数のエントリでいちいちバックアップを取る必要がある。
			/// さもなくば、値は吹き飛ぶ。</remarks>
			return new String( Encoding.ASCII.GetChars( StrCpy( new byte[ErrStrBufSize], igeterrstr( errorcode ) ) ) ) ;
		}

		/// <summary>セッションを再表示する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>成功：セッション ハンドル．</returns>
		[DllImport( "sicl32.dll", EntryPoint="igetintfsess" )]
		unsafe static extern int igetintfsess( int id ) ;
		public unsafe static int GetIntfSess( int id ) { return igetintfsess( id ) ; }

		/// <summary>GPIB I/O 用 timeout 時間を取得する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="tval">timeout 時間(ミリ秒．out)．</param>
		[DllImport( "sicl32.dll", EntryPoint="igettimeout" )]
		unsafe private static extern int igettimeout( int id, int* tval ) ;
		public unsafe static int GetTimeout( int id, ref int tval )
		{
			int  ltval = 0 ;
			try { return igettimeout( id, &ltval ) ; }
			finally { tval = ltval ; }
		}

		/// <summary>GPIB の LLO (Local Lockout) を送信する．</summary>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="igpibllo" )]
		private static extern int igpibllo( int id ) ;
		public static int GpibLlo( int id ) { return igpibllo( id ) ; }

		/// <summary>seized(掌握状態)の session をローカル状態に戻す．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		/// <remarks>iremote と対になる command．</remarks>
		[DllImport( "sicl32.dll", EntryPoint="ilocal" )]
		private static extern int ilocal( int id ) ;
		public static int Local( int id ) { return ilocal( id ) ; }

		/// <summary>callback mechanism を設定する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="proc">Callback procedure．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="ionsrq" )]
		private static extern int ionsrq( int id, SrqCallback proc ) ;
		public static int OnSrq( int id, SrqCallback proc ) { return ionsrq( id, proc ) ; }

		/// <summary>SICL デバイスに接続する．</summary>
		/// <param name="addr">SICL address．</param>
		/// <returns>SICL セッション ハンドル．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iopen" )]
		private unsafe static extern int iopen( byte* addr );
		/// <summary>
		/// iopen needs a NUL-terminated ASCII string. Characters outside ASCII are replaced during
		/// encoding.
		/// </summary>
		public unsafe static int Open( String addr )
		{
			fixed ( byte* p = CreateCString( addr ) ) {
				return iopen( p );
			}
		}

		/// <summary>SICL デバイスに formatted 文字列を送る．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="fmt">format specifier．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iprintf" )]
		private unsafe static extern int iprintf( int id, byte* fmt ) ;
		/// <summary>
		/// Same pinning and copy-back rule as FRead, using iread.
		/// </summary>
		public unsafe static int Read( int id, byte[] buf, ref int reason, ref UInt32 actualcnt )
		{
			fixed ( byte* p = buf ) {
				int lreason = 0 ;
				uint lactualcnt = 0 ;
				try { return iread( id, p, (uint) buf.Length, &lreason, &lactualcnt ) ; }
				finally { reason = lreason ; actualcnt = lactualcnt ; }
			}
		}

		/// <summary> SICL デバイスから文字列データを読み込む．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="buf">文字列配列．</param>
		/// <param name="reason">終端文字の種類(out)．</param>
		/// <param name="actualcnt">読み込まれた文字列数(out)．</param>
		/// <returns>success: 0／error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iread" )]
		private unsafe static extern int iread( int id, byte* buf, UInt32 bufsize, int* reason, uint* actualcnt ) ;

		/// <summary>デバイスから status byte を読み込む．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="stb">byte stb (out)．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="ireadstb" )]
		private unsafe static extern int ireadstb( int id, byte* stb ) ;
		public unsafe static int ReadStb( int id, ref byte stb )
		{
			byte lstb = 0 ;
			try { return ireadstb( id, &lstb ) ; }
			finally { stb = lstb ; }
		}

		/// <summary>デバイスを remote control mode にする．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		/// <remarks>実質的意味合いは ilocal の逆．</remarks>
		[DllImport( "sicl32.dll", EntryPoint="iremote" )]
		private static extern int iremote( int id ) ;
		public static int Remote( int id ) { return iremote( id ) ; }

		/// <summary>SICL I/O buffer を設定する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="isetbuf" )]
		private static extern int isetbuf( int id, int mask, int size ) ;
		public static int SetBuf( int id, int mask, int size ) { return isetbuf( id, mask, size ) ; }

		/// <summary>I/O 操作に timeout を設定する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="tval">timeout 時間(ミリ秒)．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="itimeout" )]
		private static extern int itimeout( int id, int tval ) ;
		public static int Timeout( int id, int tval ) { return itimeout( id, tval ) ; }

		/// <summary>デバイスをトリガーに設定する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="itrigger" )]
		private static extern int itrigger( int id ) ;
		public static int Trigger( int id ) { return itrigger( id ) ; }

		/// <summary>SICL デバイスへ文字列を書き込む．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="buf">文字列配列．</param>
		/// <param name="endi">終端マーク．0: no / non-0: end-if-identified．</param>
		/// <param name="actualcnt">書き込まれた文字列数(out)．</param>
		/// <returns>success: 0 / error: SICL error code．</returns>
		[DllImport( "sicl32.dll", EntryPoint="iwrite" )]
		private unsafe static extern int iwrite( int id, byte* buf, UInt32 datalen, int endi, uint* actualcnt ) ;
		public unsafe static int Write( int id, byte[] buf, int endi, ref UInt32 actualcnt )
		{
			fixed ( byte* p = buf ) {
				uint lactualcnt = 0 ;
				try { return iwrite( id, p, (UInt32) buf.Length, endi, &lactualcnt ) ; }
				finally { actualcnt = lactualcnt ; }
			}
		}

		/// <summary>SICL I/O の terminating character を設定する．</summary>
		/// <param name="session">SICL セッション ハンドル．</param>
		/// <param name="tchr">terminating character．</param>
		/// <returns>成功：0／エラー：SICL エラーコード．</returns>
		[DllImport( "sicl32.dll", EntryPoint="itermchr" )]
		private static extern int itermchr( int id, int tchr ) ;
		public static int SetTerminationCharacter( int id, int tchr ) { return itermchr( id, tchr ) ; }

		/// <summary>NUL 終端の文字列をバッファに写し、実際の長さの配列を返す．</summary>
		private unsafe static byte[] StrCpy( byte[] buf, byte* str )
		{
			int len = 0 ;
			// The copy stops at the first NUL or when buf is full, whichever comes first. It never
			// reads past buf.Length bytes of str.
			for ( ; len < buf.Length && 0 != str[len] ; len++ ) {
				buf[len] = str[len] ;
			}
			byte[] result = new byte[len] ;
			Array.Copy( buf, 0, result, 0, len ) ;
			return result ;
		}

		/// <summary>NUL 終端の ASCII 文字列を生成する．</summary>
		private static byte[] CreateCString( string value )
		{ return Encoding.ASCII.GetBytes( value + '\0' ) ; }

		[DllImport( "sicl32.dll", EntryPoint="igetlu" )]
		private unsafe static extern int igetlu( int id, int* lu ) ;
		public unsafe static int GetLogicalUnit( int id, ref int lu )
		{
			int llu = 0 ;
			try { return igetlu( id, &llu ) ; }
			finally { lu = llu ; }
		}

		/// <summary>
		/// The layout must match the native lu_info struct exactly, including the filler fields, or
		/// igetluinfo writes into the wrong offsets.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct lu_info
		{
			public int logical_unit;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32 )]
			public string symname;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32 )]
			public string cardname;
			public int filler;	// 不正アドレス防止
			public int intftype;
			public int location;
			public int busaddr;
			/// <summary>
			/// This is an array of pointers, so the size of the struct differs between 32-bit and
			/// 64-bit processes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=16 )]
			public IntPtr[] hwarg;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32 )]
			public string visaname;
			public int flags;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=3 )]
			public int[] filler2;	// 不正アドレス防止
		}

		[ DllImport( "sicl32.dll", EntryPoint="igetluinfo" ) ]
		extern private static int igetluinfo(int lu,out lu_info luinfo);

		public static int GetLogicalUnitInfo( int lu, out lu_info luinfo )
		{
			return igetluinfo( lu, out luinfo ) ;
		}
		#endregion
	}
}
