/*
 * Looks up an add-in's license status as a sub-license of the main license service, keyed by the
 * add-in's author, id, version and name. If an entry is found but is not Licensed, that
 * sub-license is refreshed and the status read before the refresh is returned. If no entry exists,
 * it is refreshed and looked up once more, and the result falls back to None.
 */
using System;

namespace TalroRix.Contexer
{
    //========================================================================

    public static class CTAddinLicenseManager
    {
        public static LicenseStatus GetStatus(IContexerAddin addin)
        {
            ProductVendorInfo addinInfo = new ProductVendorInfo(addin.Author, addin.Id, addin.Version, addin.Name);
            LicenseEntry ctAddinLicense;
            if (Startup.LicenseService.FindSubLicense(addinInfo, out ctAddinLicense))
            {
                if (ctAddinLicense.Status != LicenseStatus.Licensed)
                {
                    Startup.LicenseService.UpdateSubLicenses(new ProductVendorInfo[] { addinInfo });
                }
                return ctAddinLicense.Status;
            }
            // ライセンスキーの認証処理
            Startup.LicenseService.UpdateSubLicenses(new ProductVendorInfo[] { addinInfo });
            if (Startup.LicenseService.FindSubLicense(addinInfo, out ctAddinLicense))
            {
                return ctAddinLicense.Status;
            }
            return LicenseStatus.None;
        }
    }

    //========================================================================
}
