/*
 * Holds the USB-488 settings: a collection of devices, the bus interface, and one fixed device
 * opened under the parameter "AgB1500A" on its own interface named "usb0". Devices are added from
 * an interface and parameter pair and removed by equality. XML persistence goes through
 * DevicesCore and Usb488Interface, which hand over copies or default replacements. The live
 * collection and the fixed device stay out of the serialized form.
 */
using System.Collections.Generic ;
using System.Xml.Serialization ;

using NetWorks = Agilent.B1500.InterOpModels ;
using ServiceKernel = Agilent.B1500.InterOpModels ;
using ServiceInterface = Agilent.B1500.Instrumentation.Bus.ServiceInterface ;
using IUsb488Configuration = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IUsb488Configuration ;
using IUsb488DeviceCollection = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IUsb488DeviceCollection ;
using IGpibInterface = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IGpibInterface ;
using IUsb488Device = Agilent.B1500.Instrumentation.Bus.ServiceInterface.IUsb488Device ;

namespace Agilent.B1500.Instrumentation.Bus
{
	/// <summary>リモート可能な USB 488 通信設定クラス．</summary>
	/// <remarks>デフォルトコンストラクタが must です．</remarks>
	[XmlRootAttribute( "Usb488Configuration", Namespace = "Agilent.B1500.Instrumentation.Bus" )]
	public class Usb488Configuration
		: ServiceKernel.AutoMarshalByRefObject, IUsb488Configuration
	{
		/// <summary>USB-488 の既定名．</summary>
		public const string DefaultInterfaceName = "usb0" ;

		/// <summary>デフォルトコンストラクタ．</summary>
		public Usb488Configuration()
			: base()
		{
			// Every field is seeded here, so an instance starts with an empty collection and a
			// default interface before any setter overwrites them.
			this.usb488Devices = new Usb488DeviceCollection() ;
			this.usb488Interface = new GpibInterface( DefaultInterfaceName ) ;
			// The fixed device gets its own GpibInterface instance rather than usb488Interface, so
			// replacing Usb488Interface later does not change it.
			this.agilentB1500 = new Usb488Device( new GpibInterface( DefaultInterfaceName ), "AgB1500A" ) ;
		}


		#region IUsb488Configuration members

		/// <summary>コレクション．当該インターフェースのデバイスたち．</summary>
		private Usb488DeviceCollection usb488Devices ;
		[XmlIgnore]
		IUsb488DeviceCollection IUsb488Configuration.Usb488Devices { get { return this.usb488Devices ; } }
		[XmlIgnore]
		public Usb488DeviceCollection Usb488Devices { get { return this.usb488Devices ; } }
		/// <summary>
		/// The getter hands out a cloned core and the setter builds a new collection from a clone,
		/// so serialization never shares storage with the live collection.
		/// </summary>
		public Usb488DeviceCollectionCore DevicesCore { get { return this.usb488Devices.ToCore() ; }
			set { this.usb488Devices = new Usb488DeviceCollection( value ) ; } }

		/// <summary>当該インターフェースに、デバイスを追加する．</summary>
		/// <param name="usb488Interface">追加デバイス の USB バスインターフェース．</param>
		/// <param name="usb488IfParam">追加デバイス の USB-488 インターフェース パラメータ．</param>
		public void AddUsb488Device( IGpibInterface usb488Interface, string usb488IfParam )
		{ this.usb488Devices.Add( new Usb488Device( usb488Interface as GpibInterface, usb488IfParam ) ) ; }

		/// <summary>(同じバス上のデバイスどうしの等値判定に基づき)指定デバイスを削除する．</summary>
		/// <param name="device">削除するデバイス．</param>
		public void RemoveUsb488Device( IUsb488Device device )
		{ this.usb488Devices.Remove( device as Usb488Device ) ; }


		/// <summary>Agilent B1500 デバイス．</summary>
		private Usb488Device agilentB1500 ;
		/// <summary>Agilent B1500 デバイス．</summary>
		[XmlIgnore]
		IUsb488Device IUsb488Configuration.AgilentB1500 { get { return this.agilentB1500 ; } }
		/// <summary>
		/// With only a getter, XmlSerializer leaves this fixed device out of the serialized form.
		/// </summary>
		public Usb488Device AgilentB1500 { get { return this.agilentB1500 ; } }


		/// <summary>インターフェースは、リモート計測に際に、主要な .NET remote object である．</summary>
		private GpibInterface usb488Interface ;
		/// <summary>USB-488 インターフェース．</summary>
		[XmlIgnore]
		IGpibInterface IUsb488Configuration.Usb488Interface { get { return this.usb488Interface ; } }
		/// <summary>
		/// A null assignment falls back to a fresh interface named "usb0" instead of storing null.
		/// </summary>
		public GpibInterface Usb488Interface { get { return this.usb488Interface ; }
			set { this.usb488Interface = ( null != value ) ? value : new GpibInterface( DefaultInterfaceName ) ; } }

		#endregion
	}
}
