using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Site and license identity plus the list of license entries; Reset clears the identity
    /// fields, the salt and the list but keeps productName and userName.
    /// </summary>
    class LicenseStore
    {
        internal string productName;
        internal string userName;
        internal string licenseId;
        internal string secretSalt;
        internal DateTime lastUpdated;
        internal string siteId;
        internal string siteName;

        internal void Reset()
        {
            licenseId = null;
            secretSalt = null;
            siteId = null;
            siteName = null;
            // MinValue marks the store as never updated.
            lastUpdated = DateTime.MinValue;
            Licenses.Clear();
        }

        internal List<LicenseEntry> Licenses = new List<LicenseEntry>();

        public LicenseStore()
        {
        }
    }
}
