/*
 * One license record: product and edition details, an expiry date, a signature and the store it
 * belongs to. Status checks the signature against a hash built from the store's salt and the
 * record's own fields, then checks the expiry date against today.
 */
using System;

namespace TalroRix.Contexer
{
    class LicenseEntry
    {
        internal enum LicenseKind
        {
            Trial = 1,
            Full = 2
        }

        internal LicenseDetails details;
        internal DateTime expiryDate;
        internal string signature;
        internal LicenseKind kind = LicenseKind.Trial;

        internal string note;
        private LicenseStore store;

        internal LicenseEntry(LicenseKind kind, string product, string edition, string expiryDate, string signature, LicenseStore store)
        {
            // The last two details fields are passed as empty strings; only product and edition
            // are given.
            LicenseDetails licenseDetails = new LicenseDetails(product, edition, "", "");
            this.Assign(kind, licenseDetails, expiryDate, signature, store);
        }

        internal LicenseEntry(LicenseKind kind, LicenseDetails licenseDetails, string expiryDate, string signature, LicenseStore store)
        {
            this.Assign(kind, licenseDetails, expiryDate, signature, store);
        }

        internal void Assign(LicenseKind kind, LicenseDetails licenseDetails, string expiryDate, string signature, LicenseStore store)
        {
            this.kind = kind;
            this.details = licenseDetails;
            // If the text does not parse, TryParse leaves expiryDate at DateTime.MinValue, which
            // is then hashed as "0001-01-01" in Status and reads as long expired.
            DateTime.TryParse(expiryDate, out this.expiryDate);
            this.signature = signature;
            // Status reads secretSalt from this store, so it must not be null when Status is read.
            this.store = store;
        }

        public override string ToString()
        {
            return Product + " " + Edition + " " + expiryDate.ToShortDateString();
        }

        public LicenseStatus Status
        {
            get
            {
                // The hash input is salt + product + edition + the date as yyyy-MM-dd; a record
                // whose stored signature does not equal this hash is Invalid, even before its date
                // is looked at.
                string value = LicenseManager.ComputeLicenseHash(this.store.secretSalt
                    + Product + Edition + expiryDate.ToString("yyyy-MM-dd"));
                if (this.signature != value)
                {
                    return LicenseStatus.Invalid;
                }
                // Only dates before today count as expired; a license expiring today is still
                // Licensed.
                if (this.expiryDate < System.DateTime.Now.Date)
                {
                    return LicenseStatus.Expired;
                }
                return LicenseStatus.Licensed;
            }
        }

        public string Product
        {
            get
            {
                return this.details.Product;
            }
        }

        public string Edition
        {
            get
            {
                return this.details.Edition;
            }
        }
    }
}
