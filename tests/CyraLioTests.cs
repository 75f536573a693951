using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyraLio.models;
using CyraLio.utils;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;
using Logger = ZENVIRENAutoSign_Service.Logger;

namespace ZENVIRENAutoSign.Tests
{
    public class CyraLioTests
    {
        [Fact]
        public void TrialLicenseRules()
        {
            License license = new License();

            // A new license is a 30-day trial with a limit of 1200.
            Assert.Equal(DateTime.Now.AddDays(30).ToString(License.DATE_FORMAT, CultureInfo.InvariantCulture), license.ValidUntil);
            Assert.Equal(License.LICENSE_TYPE.TRIAL, license.LicenseType);
            Assert.Equal(License.PACKAGE_TYPE.LIMITED, license.PackageType);
            Assert.Equal(1200, license.Limit);
            Assert.Equal(1200, license.GetFree());
            Assert.False(license.IsOverLimit());
            Assert.False(license.IsOverDue());

            // A Counter equal to Limit already counts as over the limit, and GetFree gives 0 at
            // that point.
            license.Counter = 1200;
            Assert.True(license.IsOverLimit());
            Assert.Equal(0, license.GetFree());
            license.ValidUntil = DateTime.Now.AddDays(-1).ToString(License.DATE_FORMAT, CultureInfo.InvariantCulture);
            Assert.True(license.IsOverDue());
        }

        [Fact]
        public void LicenseCodeIsTheEncryptedJson()
        {
            License license = new License(Guid.NewGuid().ToString(), DateTime.Now.AddYears(1), License.PACKAGE_TYPE.UNLIMITED, License.LICENSE_TYPE.REGISTERED, 5);
            string code = license.LicenseCode;
            // LicenseCode is cleared first, so the JSON is the license without its own code.
            license.LicenseCode = null;
            string json = JsonConvert.SerializeObject(license);

            byte[] cipher = Convert.FromBase64String(code);
            Assert.NotEqual(json, code);
            // The first 48 bytes are treated as fixed overhead. The rest must be whole 16-byte
            // blocks longer than the JSON, so a 300-character JSON needs at least 304 bytes, 352
            // in all.
            Assert.Equal(0, (cipher.Length - 48) % 16);
            Assert.True(cipher.Length - 48 > json.Length);
            // Encrypting the same JSON with the same key again must give a different code.
            Assert.NotEqual(code, StringCipher.Encrypt(json, license.LicenseKey));
        }

        [Fact]
        public void ErrorDescribesWhereTheExceptionWasThrown()
        {
            Exception thrown = null;
            try
            {
                Throw();
            }
            catch (Exception ex)
            {
                thrown = ex;
            }

            Error error = ExceptionUtils.GetError(thrown);

            Assert.Equal("Throw", error.Method);
            Assert.EndsWith("CyraLioTests.cs", error.FileName);
            Assert.True(error.LineNumber > 0);
            Assert.Same(thrown, error.Source);
            string description = error.GetFriendlyDescription();
            Assert.Contains("Throw", description);
            Assert.Contains("no such card", description);
            Assert.Contains(VersionUtils.GetProductName(), description);
        }

        /// <summary>
        /// NoInlining keeps Throw as its own stack frame, so GetError can name it as the method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Throw()
        {
            throw new InvalidOperationException("no such card");
        }

        [Fact]
        public void OpenProcessStartsRealProgramsOnly()
        {
            // With wait set, the call returns after the child ends. A path that does not exist
            // gives false, and so does a null one.
            Assert.True(SysUtils.OpenProcess("/bin/sleep", "0.1", true));
            Assert.True(SysUtils.OpenProcess("/bin/true", "", false));
            Assert.False(SysUtils.OpenProcess("/no/such/program", "", true));
            Assert.False(SysUtils.OpenProcess(null));
            // Where the service is not installed, the status begins with this fixed text.
            Assert.StartsWith("לא מותקן/שגיאה ", SysUtils.GetWindowsServiceStatus("ZENVIRENAutoSign_Service"));
        }

        [Fact]
        public void OpenProcessWaitsForAChildWithMuchOutput()
        {
            // The child writes about 1.3 MB. Both calls must still return true within 20 seconds.
            string loud = "-c \"seq 200000\"";
            Task<bool> sys = Task.Run(() => SysUtils.OpenProcess("/bin/sh", loud, true));
            Task<bool> service = Task.Run(() => ZENVIRENAutoSign_Service.MainService.OpenProcess("/bin/sh", loud, true));

            Assert.True(sys.Wait(20000) && sys.Result);
            Assert.True(service.Wait(20000) && service.Result);
        }

        [Fact]
        public void ServiceLoggerRoutesByName()
        {
            LoggingConfiguration saved = LogManager.Configuration;
            MemoryTarget service = new MemoryTarget { Layout = "${level} ${message}" };
            MemoryTarget web = new MemoryTarget { Layout = "${level} ${message}" };
            LoggingConfiguration config = new LoggingConfiguration();
            // Each target takes only the logger of its own name, so the lines show where each call
            // was routed.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, service, "Service");
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, web, "Web");
            LogManager.Configuration = config;
            try
            {
                Logger.Log(Logger.LOG_LEVEL.Debug, "one", Logger.LOGGER_NAME.Service);
                Logger.Log(Logger.LOG_LEVEL.Warn, "two", Logger.LOGGER_NAME.Service);
                // With no name given, the call goes to Web.
                Logger.Log(Logger.LOG_LEVEL.Info, "three");
            }
            finally
            {
                // The global configuration is restored even if logging throws, so other tests keep
                // their targets.
                LogManager.Configuration = saved;
            }

            Assert.Equal(new[] { "Debug one", "Warn two" }, service.Logs.ToArray());
            Assert.Equal(new[] { "Info three" }, web.Logs.ToArray());
        }
    }
}
