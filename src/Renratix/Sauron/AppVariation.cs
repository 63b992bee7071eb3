/*
 * Holds the app name, build type, store and variation ID set once by the constructor;
 * RequestParameters reads them for the appID, build and store parameters.
 */
namespace Renratix.Sauron
{
	public class AppVariation
	{
		public string AppName { get; private set; }
		
		public string Build { get; private set; }
		
		public AppStore Store { get; private set; }
		
		public short AppVariationID { get; private set; }
		
		public AppVariation(string appID, string buildType, AppStore storeType, short appVariationID)
		{
			AppName = appID;
			Build = buildType;
			Store = storeType;
			AppVariationID = appVariationID;
		}
	}
}
