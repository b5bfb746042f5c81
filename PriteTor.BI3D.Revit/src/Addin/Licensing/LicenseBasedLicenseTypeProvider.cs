/*
 * Gives the exporter side a numeric license type by reading the stored token and asking the auth
 * provider to interpret it.
 */
using PriteTor.BI3D.Revit.Addin.Auth;
using PriteTor.BI3D.Revit.Addin.Storage;
using PriteTor.BI3D.Revit.Core.Implementations.Exporters.ExporterV2;

namespace PriteTor.BI3D.Revit.Addin.Licensing
{
    internal class LicenseBasedLicenseTypeProvider : ILicenseTypeProvider
    {
        private readonly IGlobalStore globalStore;
        private readonly IAuthProvider authProvider;

        public LicenseBasedLicenseTypeProvider(IGlobalStore globalStore, IAuthProvider authProvider)
        {
            this.globalStore = globalStore;
            this.authProvider = authProvider;
        }

        public int GetLicenseType()
        {
            // The token is read fresh from the store on every call, so a newly saved token is
            // picked up. It is null when none has been saved.
            string? key = globalStore.GetToken();
            return authProvider.LicenseTypeInt(key);
        }
    }
}
