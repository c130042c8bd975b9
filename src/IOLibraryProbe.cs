/*
 * Internal static front over the I/O libraries suite. Each method creates a new probe from
 * IOLibrariesProbeFactory and forwards one query to it, keeping no state between calls.
 * SiclWrapper uses TestApiAlive to decide whether sessions can still be closed.
 */
using Agilent.B1500.InterOpModels.IOLibrariesSuite;


namespace Agilent.B1500.Instrumentation.Bus
{
	class IOLibraryProbe {
        public static bool TestApiAlive() {
            return IOLibrariesProbeFactory.Create().TestApiAlive();
        }

        public static string RetrieveInterfaceSiclName( string visaName ) {
            return IOLibrariesProbeFactory.Create().QueryInterfaceSiclName( visaName );
        }

        public static string RetrieveInterfaceSiclAddress( string visaName, string interfaceParam, string sessionType ) {
            return IOLibrariesProbeFactory.Create().QueryInterfaceSiclAddress( visaName, interfaceParam, sessionType );
        }
		public static string RetrieveDeviceSiclAddress( string alias ) {
            return IOLibrariesProbeFactory.Create().QueryDeviceSiclAddress( alias );
        }
	}
}
