/*
 * Groups the USB488, GPIB and LAN settings into one object that can be XML-serialized and also
 * handed out through IBusConfiguration. Each bus has one backing field, read both by an
 * interface-typed read-only property and by a concrete read-write property, so both views return
 * the same instance. The constructor and each setter keep all three fields non-null by putting a
 * freshly constructed default in place of null.
 */
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Bus {
    public class BusConfiguration: AutoMarshalByRefObject, IBusConfiguration {
        private Usb488Configuration usb488;
        private GpibConfiguration gpib;
        private LanConfiguration lanTcpip;

        public BusConfiguration() {
            this.usb488 = new Usb488Configuration();
            this.gpib = new GpibConfiguration();
            this.lanTcpip = new LanConfiguration();
        }

        /// <summary>
        /// Interface view of the same object the public Usb488 property returns, so callers through
        /// IBusConfiguration see whatever the serializer or a setter last stored.
        /// </summary>
        [ XmlIgnore() ]
        IUsb488Configuration IBusConfiguration.Usb488 {
            get {
                return this.usb488;
            }
        }
        public Usb488Configuration Usb488 {
            get {
                return this.usb488;
            }
            set {
                // Null resets to a default configuration, so the getters here never return null.
                this.usb488 = (value == null ? new Usb488Configuration() : value);
            }
        }

        [ XmlIgnore() ]
        IGpibConfiguration IBusConfiguration.Gpib {
            get {
                return this.gpib;
            }
        }
        public GpibConfiguration Gpib {
            get {
                return this.gpib;
            }
            set {
                this.gpib = (value == null ? new GpibConfiguration() : value);
            }
        }

        [ XmlIgnore() ]
        ILanConfiguration IBusConfiguration.LanTcpip {
            get {
                return this.lanTcpip;
            }
        }
        public LanConfiguration LanTcpip {
            get {
                return this.lanTcpip;
            }
            set {
                this.lanTcpip = (value == null ? new LanConfiguration() : value);
            }
        }
    }
}
