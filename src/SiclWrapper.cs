/*
 * Wraps one open instrument session, identified by an integer handle, with string and byte writes,
 * buffered reads, status-byte access and service-request events. Most native results pass through
 * ThrowOnError, which turns failures into timeout or generic exceptions built by the subclass;
 * GpibSiclWrapper supplies those and opens the session. Writes are logged in a Chronicler so
 * exception details can carry recent traffic. Both read paths share one byte queue under a lock,
 * so bytes a raw read leaves over come first in the next read.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace Agilent.B1500.Instrumentation.Bus
{
	public abstract class SiclWrapper : IDeviceIO, IDisposable
	{
		#region constructor
		/// <summary>
		/// The no-op Fallback is subscribed first, so srqAsserted is never null and the
		/// invocation-list counts in SrqAsserted hold. The onSrq delegate stays reachable through
		/// its field while it is registered with the library. The default timeout is applied to the
		/// session at once, and a failure throws.
		/// </summary>
		protected SiclWrapper( int id ) {
			this.id = id;
			this.newLine = Default.NewLine;
			this.listSeparator = Default.ListSeparator;
			this.srqAsserted += new SrqEventHandler( SiclWrapper.Fallback );
			this.onSrq = new SiclMarshaling.SrqCallback( OnSrq );
			this.readBuffer = new Queue();
			this.chronicler = new Chronicler();
      this.timeout = Default.Timeout;
			this.ThrowOnError( SiclMarshaling.Timeout( this.id, this.timeout ) );
		}

		~SiclWrapper() {
			Dispose( false );
		}
		#endregion

		#region destructor
		protected virtual void Dispose(bool disposing) {
			// Closes only a live handle, and only while the I/O libraries still respond, then
			// zeroes id so a later Dispose, Close or finalizer run does nothing.
			if (this.id != 0 && IOLibraryProbe.TestApiAlive()) {
				SiclMarshaling.Close(id);
				this.id = 0;
			}
		}
		#endregion

		#region properties
		public int Timeout {
			get {
        int timeout = 0;
				// Reads the value back from the session rather than trusting the cache, and
				// refreshes the cached value that timeout exceptions report.
				this.ThrowOnError( SiclMarshaling.GetTimeout( this.id, ref timeout ) );
				return this.timeout = timeout;
			}
			set {
				this.ThrowOnError( SiclMarshaling.Timeout( id, value ) );
				// The cache changes only after the session accepted the value, because
				// ThrowOnError throws first on failure.
				this.timeout = value;
			}
		}

		public string NewLine {
			get { return this.newLine; }
			// The newline is appended to each string write and its characters are trimmed from
			// string reads; null restores "\r\n".
			set { this.newLine = value == null ? Default.NewLine : value; }
		}

		public string ListSeparator {
			get { return this.listSeparator; }
			// Used as a regular-expression pattern by ReadListAsStringArray, so characters such as
			// '.' or '|' act as regex syntax; null restores ",".
			set { this.listSeparator = value == null ? Default.ListSeparator : value; }
		}

		public string Address {
			get { return this.GetAddress(); }
		}
		#endregion

		#region implementation of interface methods
		#region SRQ
		public event SrqEventHandler SrqAsserted {
			add {
				this.srqAsserted += value;
				// Fallback stays first in the list, so a length of 2 means the first real handler
				// was just added; the native callback is registered only then.
				if ( this.srqAsserted.GetInvocationList().Length == 2 ) {
					this.ThrowOnError( SiclMarshaling.OnSrq( this.id, this.onSrq ) );
				}
			}
			remove {
				this.srqAsserted -= value;
				// A length of 1 means only Fallback is left, so the native callback is cleared,
				// unless the session is closed or the libraries no longer respond.
				if ( this.srqAsserted.GetInvocationList().Length == 1 &&
				  this.id != 0 && IOLibraryProbe.TestApiAlive() ) {
					this.ThrowOnError( SiclMarshaling.OnSrq( this.id, null ) );
				}
			}
		}
		#endregion
		#region clean up
		public void Dispose() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		#endregion
		#region close session
		public void Close() {
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		#endregion
		#region clear
		public void Clear() {
      // Buffered bytes are dropped before the device clear, so a later read cannot return data
      // from before the clear.
      lock ( this.readBuffer ) { this.readBuffer.Clear(); }
      this.ThrowOnError( SiclMarshaling.Clear( id ) );
		}
    #endregion
		#region write
    public void Write( string value ) {
      this.chronicler.Chronicle( value );

      uint written = 0;
      // The value plus the newline is encoded as ASCII, so characters outside ASCII are sent as
      // '?'.
      this.ThrowOnError( SiclMarshaling.Write( id, System.Text.Encoding.ASCII.GetBytes( value + this.newLine ), 1, ref written ) );
		}

    public void Write( byte[] value ) {
      // Only the text up to the first CRLF is recorded in the history.
      this.chronicler.Chronicle( SiclWrapper.ExtractText( value ) );

      uint written = 0;
      this.ThrowOnError( SiclMarshaling.Write( id, value, 1, ref written ) );
    }
		#endregion
		#region READ
    public void ClearReadBuffer() {
      lock ( this.readBuffer ) { this.readBuffer.Clear(); }
    }

    public int ReadAsInt() {
      string str = this.ReadAsTrimmedString();
      // Parse failures and overflow, such as "ABC" or "99999999999", become generic exceptions
      // carrying the received text.
      try { return Int32.Parse( str ); } catch ( FormatException exception ) { throw this.CreateGenericException( str, exception ); } catch ( OverflowException exception2 ) { throw this.CreateGenericException( str, exception2 ); }
    }
		#region ReadAsRawString
    public string ReadAsString() {
      return this.ReadAsTrimmedString();
    }
		#endregion
		#region ReadListAsStringArray
		public string[] ReadListAsStringArray() {
			string str = this.ReadAsTrimmedString();
      // With the default ",", a reply of "1,2,3" gives three elements and an empty reply gives one
      // empty element.
      try { return Regex.Split( str, this.listSeparator ); } catch ( System.SystemException exception ) { throw this.CreateGenericException( str, exception ); }
		}
		#endregion
    #region ReadAsByteArray
    public byte[] ReadAsByteArray( int count ) {
      if ( count < 0 ) {
        throw new ArgumentOutOfRangeException( "Negative count for ReadAsByteArray() call." );
      }

      // A count of 0 returns an empty array without calling the session.
      return this.ReadAsRawByteArray( count );
    }
    #endregion
    #region ReadStatusByte
    public byte ReadStatusByte() {
      byte buf = 0;

      this.ThrowOnError( SiclMarshaling.ReadStb( id, ref buf ) );
      return buf;
    }
    #endregion
		#endregion
		#region SYSTEM MANAGEMENT
    public void ThrowTimeoutException() {
      // Does no I/O; it raises the subclass timeout exception with the cached timeout.
      throw this.CreateTimeoutException( this.timeout, "pseudo-timeout" );
    }

    #region Remote
    public void Remote() {
      // Its result code is not passed to ThrowOnError, so a failure here raises nothing.
      SiclMarshaling.Remote( id );
    }
    #endregion
		#region WarmUp
    public static void WarmUp() {
      SiclMarshaling.WarmUp();
    }
		#endregion
		#endregion
		#endregion

		#region implementation of abstract methods
		protected abstract string GetAddress();
		protected abstract Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException CreateTimeoutException( int timeout, string reason );
    protected abstract GenericException CreateGenericException( string reason );
    protected abstract GenericException CreateGenericException( string reason, System.SystemException inner );
		#endregion

    protected string ConcatenateHistory() {
      return this.chronicler.Concatenate();
    }

    #region implementation supports for conditional branches
    #region ReadAsTrimmedString
    private string ReadAsTrimmedString() {
      // Reads 1024-byte blocks into the shared queue until the descriptor reports an end-of-string
      // or EOI completion. A block flagged as stopped by the byte limit skips the error check and
      // the loop continues; otherwise a failing result such as a timeout throws. A 2500-byte reply
      // read as 1024, 1024 and 452 bytes, the last ending the string, is queued whole before
      // decoding.
      lock ( this.readBuffer ) {
        byte[] block;
        int descriptor;
        uint read;
        int result;
        while ( true ) {
          block = new byte[1024];
          descriptor = 0;
          read = 0;
          result = SiclMarshaling.Read( this.id, block, ref descriptor, ref read );
          for ( int i = 0; i < read; i++ ) {
            this.readBuffer.Enqueue( block[i] );
          }
          if ( ( descriptor & ( SiclMarshaling.IORC.IORComplatedDueToReceivingEndOfSourceString | SiclMarshaling.IORC.IORComplatedDueToReceivingCharacterContainingEOI ) ) != 0 ) {
            break;
          }
          if ( ( descriptor & SiclMarshaling.IORC.IORCompletedDueToReceivingMaximumNumberOfBytesWithoutEndOfSourceString ) == 0 ) {
            this.ThrowOnError( result );
          }
        }
        // Drains the whole queue, including bytes left by a raw read, decodes it as ASCII and
        // trims trailing newline characters in any order: with "\r\n", both "1.5\r\n" and
        // "1.5\n\r" give "1.5".
        byte[] buf = new byte[this.readBuffer.Count];
        for ( int i = 0; i < buf.Length; i++ ) {
          buf[i] = (byte) this.readBuffer.Dequeue();
        }
        return new string( Encoding.ASCII.GetChars( buf ) ).TrimEnd( this.newLine.ToCharArray() );
      }
    }
    #endregion
    #region ReadAsRawByteArray
    private byte[] ReadAsRawByteArray( int count ) {
      // Each pass asks only for the shortfall: for 10 bytes with 4 already buffered, it reads into
      // a 6-byte block. Any completion flag ends the loop, so the result can be shorter than
      // count, and surplus buffered bytes stay queued for the next read.
      lock ( this.readBuffer ) {
        byte[] block;
        int descriptor;
        uint read;
        int result;
        while ( this.readBuffer.Count < count ) {
          block = new byte[count - this.readBuffer.Count];
          descriptor = 0;
          read = 0;
          result = SiclMarshaling.Read( this.id, block, ref descriptor, ref read );
          for ( int i = 0; i < read; i++ ) {
            this.readBuffer.Enqueue( block[i] );
          }
          if ( ( descriptor & ( SiclMarshaling.IORC.IORCompletedDueToReceivingMaximumNumberOfBytesWithoutEndOfSourceString | SiclMarshaling.IORC.IORComplatedDueToReceivingEndOfSourceString | SiclMarshaling.IORC.IORComplatedDueToReceivingCharacterContainingEOI ) ) != 0 ) {
            break;
          }
          // Reached only when no completion flag was set, so a timeout or other failure throws
          // here.
          this.ThrowOnError( result );
        }
        byte[] buf = new byte[Math.Min( this.readBuffer.Count, count )];
        for ( int i = 0; i < buf.Length; i++ ) {
          buf[i] = (byte) this.readBuffer.Dequeue();
        }
        return buf;
      }
    }
		#endregion
    #region serial poll
		private void OnSrq() {
			// Runs from the native service-request callback. The status-byte result is not
			// checked, and when the requesting bit is clear no event is raised.
			byte stb = 0;
			SiclMarshaling.ReadStb(this.id, ref stb);
      if ( ( stb & SiclMarshaling.STB.Requesting ) == 0 ) {
        return;
      }
      this.srqAsserted( this, new SrqEventArgs( stb ) );
		}
    #endregion
    #region error handling
		private void ThrowOnError(int code) {
			// NoError passes. IOTimeOut becomes the subclass timeout exception with the cached
			// timeout, and any other code becomes a generic exception with the library's error
			// text.
			switch (code)
			{
				case SiclMarshaling.NoError :
					break;
				case SiclMarshaling.IOTimeOut :
					throw this.CreateTimeoutException(this.timeout, SiclMarshaling.GetErrStr(code));
				default :
					throw this.CreateGenericException(SiclMarshaling.GetErrStr(code));
			}
		}
    #endregion
    #region misc.
    #region extract text from byte array
    /// <summary>
    /// "ABC\r\nDEF" becomes "ABC"; without a CRLF, the whole decoded text is kept.
    /// </summary>
    private static string ExtractText( byte[] value ) {
      string str = Encoding.ASCII.GetString( value );
      int length = str.IndexOf( "\r\n", 0 );
      if ( length >= 0 ) {
        return str.Substring( 0, length );
      }
      return str;
    }
    #endregion
    #region fall back
    private static void Fallback( object sender, SrqEventArgs e ) {}
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Values the constructor and the null-resetting setters fall back to.
    /// </summary>
    public class Default {
      public const int Timeout = 2000;
      public const string NewLine = "\r\n";
      public const string ListSeparator = ",";
    }

		#region private members
		/// <summary>
		/// Session handle from Open; 0 means no open session.
		/// </summary>
		private int id;
    private string newLine;
    private string listSeparator;
		private SrqEventHandler srqAsserted;
		private SiclMarshaling.SrqCallback onSrq;
		/// <summary>
		/// Byte queue shared by both read paths and the clear methods, and also their lock object.
		/// </summary>
		private Queue readBuffer;
    private Chronicler chronicler;
    /// <summary>
    /// Last timeout known to be set on the session; it is reported in timeout exceptions.
    /// </summary>
    private int timeout;
		#endregion
	}

  #region implementation for GPIB
  /// <summary>
  /// Opens the session inside the base-constructor argument, so the handle exists before
  /// SiclWrapper applies the default timeout to it.
  /// </summary>
  public class GpibSiclWrapper : SiclWrapper {
    public GpibSiclWrapper( string interfaceName, int deviceAddress ) : this( interfaceName, deviceAddress, Default.Timeout, string.Empty ) { }

    public GpibSiclWrapper( string interfaceName, int deviceAddress, string siclAddress ) : this( interfaceName, deviceAddress, Default.Timeout, siclAddress ) { }

    /// <summary>
    /// detectionTimeout bounds only the presence probe in Open; the base constructor then sets the
    /// session to the 2000 default. An empty siclAddress means the address is built as
    /// interface,address.
    /// </summary>
    public GpibSiclWrapper( string interfaceName, int deviceAddress, int detectionTimeout, string siclAddress ) : base( Open( interfaceName, deviceAddress, detectionTimeout, siclAddress ) ) {
      this.interfaceName = interfaceName;
      this.deviceAddress = deviceAddress;
    }

    protected override string GetAddress() {
      return CreateSiclName( this.interfaceName, this.deviceAddress );
    }


    /// <summary>
    /// The inner IOException carries the recent write history, as it does for the single-argument
    /// generic exception.
    /// </summary>
    protected override Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException CreateTimeoutException( int timeout, string reason ) {
      return new GpibTimeoutException( this.interfaceName, this.deviceAddress, timeout, reason,
        new System.IO.IOException( this.ConcatenateHistory() ) );
    }

    protected override Agilent.B1500.Instrumentation.Bus.ServiceInterface.GenericException CreateGenericException( string reason ) {
      return new GpibGenericException( this.interfaceName, this.deviceAddress, reason,
        new System.IO.IOException( this.ConcatenateHistory() ) );
    }
    /// <summary>
    /// This overload keeps the caller's inner exception in place of the history.
    /// </summary>
    protected override Agilent.B1500.Instrumentation.Bus.ServiceInterface.GenericException CreateGenericException( string reason, System.SystemException inner ) {
      return new GpibGenericException( this.interfaceName, this.deviceAddress, reason, inner );
    }
    /// <summary>
    /// With an empty siclAddress, "gpib0" and 17 give "gpib0,17". A zero handle from Open throws
    /// GpibDeviceNotFoundException with the library's last error, and the probe steps then run
    /// under detectionTimeout.
    /// </summary>
    private static int Open( string siclInterfaceName, int deviceAddress, int detectionTimeout, string siclAddress ) {
      if ( siclInterfaceName == null ) { throw new ArgumentNullException(); }
      string realAddress = siclAddress;
      if ( realAddress.Equals(string.Empty) ){
        realAddress = CreateSiclName( siclInterfaceName, deviceAddress );
      }
      int id = SiclMarshaling.Open( realAddress );
      if ( id == 0 ) {
        throw new GpibDeviceNotFoundException( siclInterfaceName, deviceAddress, SiclMarshaling.GetErrStr( SiclMarshaling.GetErrNo() ) );
      }
      try {
        int result = SiclMarshaling.Timeout( id, detectionTimeout );
        if ( result != SiclMarshaling.NoError ) {
          throw new GpibDeviceNotFoundException( siclInterfaceName, deviceAddress, SiclMarshaling.GetErrStr( result ) );
        }
        // instead of ping...
        byte status = 0;
        result = SiclMarshaling.ReadStb( id, ref status );
        if ( result != SiclMarshaling.NoError ) {
          //ターゲットが電源OFFの状態など
          throw new GpibDeviceNotFoundException( siclInterfaceName, deviceAddress, SiclMarshaling.GetErrStr( result ) );
        }
      }
      catch ( Exception ) {
        // Any failure after a successful open closes the handle before rethrowing, so a failed
        // probe leaves no session open.
        SiclMarshaling.Close( id );
        throw;
      }

      return id;
    }

    private static string CreateSiclName( string interfaceName, int deviceAddress ) {
      return interfaceName + "," + deviceAddress;
    }

    private string interfaceName;
    private int deviceAddress;
  }
  #endregion

  #region event definition
  /// <summary>
  /// Event data for SrqAsserted, holding the status byte that OnSrq read with the requesting bit
  /// set.
  /// </summary>
  public class SrqEventArgs : EventArgs {
    public SrqEventArgs( byte statusByte ) {
      this.statusByte = statusByte;
    }

    public byte StatusByte {
      get { return this.statusByte; }
    }

    #region private members
    private byte statusByte;
    #endregion
  }
  #endregion
}
