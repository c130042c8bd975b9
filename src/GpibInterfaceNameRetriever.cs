/*
 * Exposes the internal IOLibraryProbe name lookup as a public static call.
 */
namespace Agilent.B1500.Instrumentation.Bus
{
    public class GpibInterfaceNameRetriever {

        public static string RetrieveSiclName( string visaName ) {
            return IOLibraryProbe.RetrieveInterfaceSiclName( visaName );
        }
    }
}
