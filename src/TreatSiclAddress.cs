namespace Agilent.B1500.Instrumentation.Bus {
    public class TreatSiclAddress {
        #region Methods
        /// <summary>
        /// Returns 0 on success, -1 for a missing or non-numeric HiSLIP port, -2 when the HiSLIP
        /// parameter does not split into exactly two parts.
        /// </summary>
        public int CreateLanSiclAddress( string ifSiclName, string ifParam, string sessionType, out string siclAddress ) {
            int status = 0;
            // ifParam is split on "::", so "host::inst0" gives ["host", "inst0"]. Fewer than two
            // parts makes the socket address below throw.
            string[] splitedIfParam = ifParam.Split( new string[]{ "::" }, System.StringSplitOptions.RemoveEmptyEntries );
            siclAddress = string.Empty;
            if ( sessionType.ToUpper().Equals( "SOCKET" ) ) {
                // For a socket session, "host::5025" with name "lan" gives "lan,5025[host]".
                siclAddress = ifSiclName + "," + splitedIfParam[1] + "[" + splitedIfParam[0] + "]";
                return status;
            } else if ( ifParam.ToUpper().Contains( "HISLIP" ) ) {
                string[] extendedParams = new string[2];
                if ( splitedIfParam.Length == 2 ) {
                    // "host::hislip0,4881" gives device "hislip0" and port "4881". An empty port
                    // string passes isNumeric.
                    if ( splitedIfParam[1].Contains( "," ) ) {
                        extendedParams = splitedIfParam[1].Split( new string[]{ "," }, System.StringSplitOptions.RemoveEmptyEntries );
                        if ( extendedParams.Length < 2 ) {
                            return -1; //port number is missing
                        }
                        if ( !this.isNumeric( extendedParams[1] ) ) {
                            status = -1; //port number specified is invalid
                        }
                    } else {
                        extendedParams[0] = splitedIfParam[1];
                        extendedParams[1] = "4880"; //default port
                    }
                    // For example "lan,4880;hislip[host]:hislip0". The address is still built when
                    // the port check set status -1.
                    siclAddress = ifSiclName + "," + extendedParams[1] + ";hislip[" + splitedIfParam[0] + "]:" + extendedParams[0];
                } else {
                    status = -2; //HiSLIP address doesn't exist
                }
            } else {
                // VXI-11 style address, for example "lan[host]:inst0", or "lan[host]" from "host".
                siclAddress = ifSiclName + "[" + splitedIfParam[0] + "]" + ( splitedIfParam.Length > 1 ? ":" + splitedIfParam[1] : "" );
            }
            return status;
        }
        public int CreateUsbSiclAddress( string ifSiclName, string ifParam, out string siclAddress ) {
            siclAddress = ifSiclName + "[" + ifParam + "]";
            return 0;
        }
        /// <summary>
        /// Rewrites the first two "::" fields from decimal to four-digit hex when they are all
        /// digits, so "2391::1234::SN" gives "0x0957::0x04d2::SN". The input needs at least two
        /// fields.
        /// </summary>
        public string usbSerialDec2Hex( string usbIfParam ) {
            string[] usbifparams = usbIfParam.Split( new string[] { "::" }, System.StringSplitOptions.RemoveEmptyEntries );
            for( int i = 0 ; i < 2 ; i++ ) {
                if( this.isNumeric( usbifparams[i] ) ) {
                    usbifparams[i] = "0x" + int.Parse( usbifparams[i] ).ToString( "x4" );
                }
            }
            string convertedUsbifparams = usbifparams[0];
            for ( int i = 1; i < usbifparams.Length; i++ ) {
                convertedUsbifparams = convertedUsbifparams + "::" + usbifparams[i];
            }
            return convertedUsbifparams;
        }
        #endregion
        /// <summary>
        /// Only ASCII digits count. The empty string returns true, and a long digit string can
        /// still overflow int.Parse.
        /// </summary>
        private bool isNumeric( string st ) {
            foreach ( char chr in st ) {
                if ( chr < '0' || '9' < chr ) return false;
            }
            return true;
        }
    }
}
