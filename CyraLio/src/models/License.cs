/*
 * Describes a usage license with a trial or registered type, a limited or unlimited package, a
 * numeric limit, a usage counter, an expiry date kept as text, a key and a status. Both
 * constructors fill these fields. As their last step they serialize the object to JSON and encrypt
 * that JSON with the key through StringCipher, storing the result in LicenseCode. GetFree,
 * IsOverLimit and IsOverDue read the limit, counter and date to report remaining use, exhaustion
 * and expiry.
 */
using System;
using Newtonsoft.Json;
using CyraLio.utils;

namespace CyraLio.models
{
    [Serializable]
    public class License
    {
        #region License Constants 

        public const int MAX_FREE_SIGNED_FILES = 2;
        /// <summary>
        /// ValidUntil is written and parsed with this exact format and the invariant culture, so
        /// any stored text in another shape makes IsOverDue throw.
        /// </summary>
        public const String DATE_FORMAT = "dd/MM/yyyy";
        #endregion


        #region License Enums
        public enum LICENSE_TYPE
        {
            TRIAL,
            REGISTERED
        }

        public enum PACKAGE_TYPE
        {
            UNLIMITED,
            LIMITED
        }
        #endregion
        #region License Properties

        public LICENSE_TYPE LicenseType { get; set; }
        public PACKAGE_TYPE PackageType { get; set; }
        public decimal Limit { get; set; }
        public decimal Counter { get; set; }
        public String LicenseKey { get; set; }
        public String ValidUntil { get; set; }

        public String LicenseCode { get; set; }

       public LicenseStatus Status { get; set; } = new LicenseStatus();

        #endregion

        public License()
        {
            DateTime dt = DateTime.Now;
            dt = dt.AddDays(30);
            ValidUntil = dt.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            LicenseKey = Guid.NewGuid().ToString();
            LicenseType = LICENSE_TYPE.TRIAL;
            PackageType = PACKAGE_TYPE.LIMITED;
            Limit = 1200;
            Counter = 0;
            // LicenseCode is set last, so the encrypted JSON holds every field above, including
            // the Status set by its initializer, while LicenseCode itself is still null.
            LicenseCode = StringCipher.Encrypt(JsonConvert.SerializeObject(this), LicenseKey);


        }

        public decimal GetFree()
        {
            // This goes negative once Counter passes Limit: Limit 1200 and Counter 1250 give -50.
            return Limit - Counter;

        }

        public Boolean IsOverLimit()
        {
            // Reaching the limit already counts as over: Counter 1200 with Limit 1200 returns
            // true.
            return Counter >= Limit;
        }

        public Boolean IsOverDue()
        {
             // ValidUntil parses to midnight at the start of that day, so the license is overdue
             // throughout the stored day itself. For the default trial, that means from the start
             // of the thirtieth day after creation.
             return DateTime.Now > DateTime.ParseExact(ValidUntil, DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
           
        }

     

        public class LicenseStatus
        {
            public enum STATUS
            {
                VALID,
                INVALID,
                OVERDUE,
                NEAR_DUE,
                OVER_LIMIT,
                NEAR_LIMIT
            }



            public LicenseStatus()
            {
                StatusOfLicense = STATUS.VALID;
                Message = "License Created";

            }

            public String Message { get; set; }
            public STATUS StatusOfLicense { get; set; }

        }

        /// <summary>
        /// The caller's guid is used both as LicenseKey and as the encryption key. The time of day
        /// in end is dropped by the format, and Status keeps its default.
        /// </summary>
        public License(String guid, DateTime end, PACKAGE_TYPE package, LICENSE_TYPE type, decimal limit)
        {

            ValidUntil = end.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
            LicenseKey = guid;
            PackageType = package;
            LicenseType = type;
            Limit = limit;
            Counter = 0;
            LicenseCode = StringCipher.Encrypt(JsonConvert.SerializeObject(this), LicenseKey);

        }

    }

}
