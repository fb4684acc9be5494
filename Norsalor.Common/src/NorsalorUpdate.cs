/*
 * Runs a periodic self-update check for the application, and guards against a second running
 * instance. NorsalorUpdate is a singleton. Initialize stores the settings and schedules
 * CheckUpdateInfo after a random first delay. That method fetches a plain-text ini file, reads the
 * current platform's values into Info and, when their version is newer, calls DownloadUpdate.
 * DownloadUpdate fetches the installer into a download folder, verifies it with CheckFileUpdate
 * and publishes Status through DownloadStatusChanged, after which a caller can run LaunchUpdate.
 * Rounds that fail or find nothing newer push the next check back. SingleApplicationDetector uses
 * a named global mutex.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Norsalor.Common
{
    /// <summary>
    /// Update application 
    /// Call Rainbow sdk to get update info from the Url provided
    /// Download executable update
    /// </summary>
    public sealed class NorsalorUpdate
    {
        /// <summary>
        /// These are static but are set by each Initialize call that has an update URL, and every
        /// later schedule or postpone reads them. Until then they are TimeSpan.Zero.
        /// </summary>
        private static TimeSpan DELAY_FIRST_CHECK_UPDATE_URL;
        private static TimeSpan DELAY_BETWEEN_CHECK_UPDATE_URL;

        private static readonly ILogger log = Rainbow.LogFactory.CreateLogger<NorsalorUpdate>();

        private Rainbow.Application RbApplication;
        private string ApplicationCurrentVersion;
        private string ApplicationUpdateUrl; // complete Url where the ini file with the update info is stored
        private string ApplicationUpdateFolder; // local folder where download the update file
        /// <summary>
        /// Only ever NONE, IN_PROGRESS, SUCCESSFUL or ERROR. Callers read it through
        /// GetDownloadStatus after DownloadStatusChanged fires.
        /// </summary>
        private DownloadStatus Status;
        /// <summary>
        /// Rebuilt on each check and null until an ini file has been parsed. GetSetupFilePath
        /// returns null while it is null.
        /// </summary>
        private UpdateInfo Info;
        /// <summary>
        /// Raised with null event arguments directly from DownloadUpdate and also from inside its
        /// task continuation, each time Status is set during a download attempt.
        /// </summary>
        public event EventHandler<EventArgs> DownloadStatusChanged;

        /// <summary>
        /// The single delay object behind every later check. The first Initialize creates it, and
        /// after that it is only postponed.
        /// </summary>
        private CancelableDelay CheckUpdateFile;

        // Singleton 
        private class Nested // the nested class determine when instance will be created. In this case we tell singleton creation explicitly
        {
            /// <summary>
            /// An explicit static constructor stops the compiler from marking Nested
            /// beforefieldinit. As a result, instance is built on the first read of Instance and
            /// not earlier.
            /// </summary>
            static Nested()
            {
            }
            public Nested()
            {
            }
            internal static readonly NorsalorUpdate instance = new NorsalorUpdate();
        }
        public static NorsalorUpdate Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        /// <summary>
        /// Stores the settings and resets Status to NONE first, so a call with an empty URL still
        /// records them but schedules nothing. The first delay is drawn in whole seconds: a minimum
        /// of 2 minutes and a maximum of 5 give 120 to 299 seconds, because Random.Next excludes
        /// its upper bound. A minimum above the maximum makes Random.Next throw. Calling Initialize
        /// again postpones the existing delay instead of starting a second one.
        /// </summary>
        public void Initialize(string currentVersion, string updateUrl, string appFolder, Rainbow.Application rbApplication, int minDelayFirstUpdateCheckInMinutes, int maxDelayFirstUpdateCheckInMinutes, int delayBetweenUpdateCheckInMinutes)
        {
            ApplicationCurrentVersion = currentVersion;
            ApplicationUpdateUrl = updateUrl;
            // The ini copy and the installer are both written to a "download" subfolder of
            // appFolder.
            ApplicationUpdateFolder = Path.Combine(appFolder, "download");
            RbApplication = rbApplication;
            Status = DownloadStatus.NONE;

            if (string.IsNullOrEmpty(updateUrl))
            {
                log.LogInformation("No automatic update: UpdateURL not provided");
                return;
            }

            DELAY_FIRST_CHECK_UPDATE_URL= TimeSpan.FromSeconds(new Random().Next((int)minDelayFirstUpdateCheckInMinutes*60, (int)maxDelayFirstUpdateCheckInMinutes*60));
            DELAY_BETWEEN_CHECK_UPDATE_URL = TimeSpan.FromMinutes(delayBetweenUpdateCheckInMinutes);
            log.LogInformation("First check for update:[{0}] Then check for update every:[{1}]", DELAY_FIRST_CHECK_UPDATE_URL.ToString("c"), DELAY_BETWEEN_CHECK_UPDATE_URL.ToString("c"));

            try
            {
                // CreateDirectory does nothing when the folder already exists. If it throws,
                // Initialize returns and no check is ever scheduled.
                Directory.CreateDirectory(ApplicationUpdateFolder);
            }
            catch (Exception e)
            {
                log.LogWarning("Cannot create folder used to download application update. Exception:[{0}]", Rainbow.Util.SerializeException(e));
                return;
            }


            if (CheckUpdateFile == null)
            {
                log.LogDebug("Start {Delay} delay before CheckUpdateInfo()", DELAY_FIRST_CHECK_UPDATE_URL);
                CheckUpdateFile=CancelableDelay.StartAfter(DELAY_FIRST_CHECK_UPDATE_URL, () => { CheckUpdateInfo(); });
            }
            else
            {
                log.LogDebug("Postpone {Delay} delay before CheckUpdateInfo()", DELAY_FIRST_CHECK_UPDATE_URL);
                CheckUpdateFile.PostPone(DELAY_FIRST_CHECK_UPDATE_URL);
            }
        }

        public DownloadStatus GetDownloadStatus()
        {
            return Status;
        }
        /// <summary>
        /// Starts the installer at GetSetupFilePath, so it needs Info from an earlier check and a
        /// file already in the download folder. It returns true as soon as Process.Start does not
        /// throw and does not wait for the installer to finish.
        /// </summary>
        public bool LaunchUpdate()
        {
            string setupPath = GetSetupFilePath();
            String commandLine = "";
            try
            {
                if (string.IsNullOrEmpty(setupPath))
                {
                    // Missing information
                    log.LogWarning("Can not start update process - setupPath is null/empty");
                    return false;
                }


                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // On macOS the process is started through the shell by bare file name, with
                    // the file's own folder as the working directory.
                    commandLine = string.Format("{0}", Path.GetFileName(setupPath));
                    String workingDirectory = string.Format("{0}", Path.GetDirectoryName(setupPath));
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = commandLine,
                        WorkingDirectory = workingDirectory,
                        UseShellExecute=true
                    };
                    log.LogDebug("Start update process - commandLine:[{0}] - working directory:[{1}]", commandLine, workingDirectory);
                    Process.Start(startInfo);
                }
                else
                {
                    // We use double quotes for setup path because it is not sensitive enough to handle only single quotes
                    commandLine = string.Format("\"{0}\"", setupPath);
                    log.LogDebug("Start update process - commandLine:[{0}] /VERYSILENT", commandLine);
                    // The quoted path is the file to run, and /VERYSILENT is its only argument.
                    Process.Start(commandLine, "/VERYSILENT");
                }
                return true;
            }
            catch (Exception e)
            {
                log.LogWarning("Cannot start update process - commandLine:[{0}] - Exception:[{1}]", commandLine, Rainbow.Util.SerializeException(e));
            }
            return false;
        }

        /// <summary>
        /// Pushes the next check back by the full interval between checks. When Initialize never
        /// created the delay, the null-conditional call makes this do nothing.
        /// </summary>
        public void PostponePerformed()
        {
            log.LogWarning("");
            
            log.LogDebug("Postpone {Delay} delay before CheckUpdateInfo()", DELAY_BETWEEN_CHECK_UPDATE_URL);
            CheckUpdateFile?.PostPone(DELAY_BETWEEN_CHECK_UPDATE_URL);
        }

        /// <summary>
        /// Stages of one download attempt: NONE from Initialize, IN_PROGRESS while the installer is
        /// fetched, then SUCCESSFUL or ERROR after verification.
        /// </summary>
        public enum DownloadStatus
        {
            NONE,
            IN_PROGRESS,
            SUCCESSFUL,
            ERROR,
        }

        /// <summary>
        /// The values read for one platform from the ini file. Size is 0 when its entry is missing
        /// or not a number, and MD5Checksum is lower-cased so it compares directly with GetFileMD5.
        /// </summary>
        public class UpdateInfo
        {
            public string Version;
            public string Type;
            public long Size;
            public string MD5Checksum;
            public string Url;
        }

        /// <summary>
        /// Builds the installer path from Info. For example, version 2.1.0 with type exe on Windows
        /// gives Norsalor_Notifier_Installer_2.1.0.exe in the download folder, and macOS drops the
        /// Installer_ part. The result is null when no ini file has been parsed.
        /// </summary>
        private string GetSetupFilePath()
        {
            string setupPath = null;
            if (Info != null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    setupPath = Path.Combine(ApplicationUpdateFolder, "Norsalor_Notifier_" + Info.Version + "." + Info.Type);
                }
                else
                {
                    // On Windows, Desktop installer is already called Norsalor_Notifier_Installer_ ...
                    setupPath = Path.Combine(ApplicationUpdateFolder, "Norsalor_Notifier_Installer_" + Info.Version + "." + Info.Type);
                }
            }
            return setupPath;
        }

        /// <summary>
        /// Clears Info, starts an asynchronous GET of the ini URL and returns without waiting,
        /// leaving the continuation to choose the next step. Each round ends in one of two ways: a
        /// postpone of the next check, or a call to DownloadUpdate when a strictly newer version is
        /// found.
        /// </summary>
        private void CheckUpdateInfo()
        {
            log.LogDebug("");

            // Clean update information
            Info = null;

            bool bTestUriOk = false;
            if (this.ApplicationUpdateUrl != null)
            {
                if (Uri.TryCreate(this.ApplicationUpdateUrl, UriKind.Absolute, out Uri testUri))
                {
                    if (testUri != null)
                    {   // url contient une uri, on peut faire le test http

                        bTestUriOk = true;
                        // The request URL is rebuilt from scheme, authority, path and query, so
                        // any fragment in the configured URL is dropped.
                        string newUri = testUri.Scheme + "://" + testUri.Authority;
                        string PandQ = testUri.PathAndQuery;
                        // création de la requete pour notre test
                        Rainbow.HttpClient httpClient = RbApplication.GetSecondaryHttpClient();
                        string method = "GET";
                        var httpRequestDescriptor = new Rainbow.Model.HttpRequestDescriptor(newUri + PandQ, method, null, null);
                        // Only text/plain is accepted, matching the ini content expected.
                        httpRequestDescriptor.AddAcceptContentTypes(new List<string> { "text/plain" });
                        // async call
                        httpClient.RequestAsStringAsync(httpRequestDescriptor).ContinueWith((task) =>
                        {
                            // main process of response
                            bool postPoneInFinally = true;
                            // The postPoneInFinally flag stays true on every path except a
                            // strictly newer version. Errors, equal versions and older versions
                            // therefore all end with a postpone in finally.
                            try
                            {
                                // If the request faulted, task.Result rethrows the failure wrapped
                                // in an AggregateException, and the outer catch logs it.
                                Rainbow.SdkResult<string> downloadResult = task.Result;
                                if (downloadResult.Success)
                                {
                                    string content = downloadResult.Data;
                                    try
                                    {
                                        // A copy of the raw ini text is saved. If writing it
                                        // fails, the failure is only logged and parsing continues
                                        // from the text in memory.
                                        File.WriteAllText(Path.Combine(ApplicationUpdateFolder, "UpdateInfo.ini"), content);
                                    }
                                    catch (Exception e)
                                    {
                                        log.LogWarning("Cannot create new file - Exception:[{0}]", Rainbow.Util.SerializeException(e));
                                    }

                                    // Each value is looked up with a platform key, Windows by
                                    // default and Mac on macOS.
                                    String platformKey = "Windows";
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                                    {
                                        platformKey = "Mac";
                                    }

                                    var sectionsData = Rainbow.IniFileParser.FromText(content);
                                    Info = new UpdateInfo();
                                    Info.Version = sectionsData.GetValue("Version", platformKey);
                                    Info.Type = sectionsData.GetValue("Type", platformKey);
                                    long sizeValue;
                                    // A missing or non-numeric size becomes 0, which later
                                    // switches the size check off in CheckFileUpdate.
                                    if(long.TryParse(sectionsData.GetValue("Size", platformKey), out sizeValue))
                                    {
                                        Info.Size = sizeValue;
                                    }
                                    else
                                    {
                                        Info.Size = 0;
                                    }

                                    Info.MD5Checksum = sectionsData.GetValue("MD5Checksum", platformKey).ToLowerInvariant();
                                    Info.Url = sectionsData.GetValue("Url", platformKey);
                                    sectionsData = null;

                                    // Type, Url and Version are checked in that order, and only
                                    // the first missing one is logged. Any of them missing leaves
                                    // the round to end with a postpone.
                                    if (string.IsNullOrEmpty(Info.Type))
                                    {
                                        log.LogWarning("Type is null");
                                    }
                                    else if (string.IsNullOrEmpty(Info.Url))
                                    {
                                        log.LogWarning("Url is null");
                                    }
                                    else if (string.IsNullOrEmpty(Info.Version))
                                    {
                                        log.LogWarning("Version is null");
                                    }
                                    else
                                    {
                                        Version currentVersion;
                                        Version newVersion;
                                        try
                                        {
                                            // Version accepts two to four numeric parts. For
                                            // example, current 2.0.5 against update 2.1.0 counts
                                            // as newer and leads to a download. A malformed or
                                            // null string throws and is logged below, which ends
                                            // the round with a postpone. Equal versions match
                                            // neither branch.
                                            currentVersion = new Version(ApplicationCurrentVersion);
                                            newVersion = new Version(Info.Version);
                                            if (newVersion > currentVersion)
                                            {
                                                // The actual application version is less the one expected, an update is required
                                                log.LogDebug("A new version is available - Current Version:[{0}] - Update Version:[{1}]", currentVersion, newVersion);
                                                postPoneInFinally = false;
                                            }
                                            else if (newVersion < currentVersion)
                                            {
                                                // Current version is up to date or update is lower (shouldn't be a reason we updgrade), so nothing to do
                                                log.LogDebug("Up to date version - Current Version:[{0}] - Update Version:[{1}]", currentVersion, newVersion);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            log.LogWarning("Cannot compare version - Exception:[{0}]", Rainbow.Util.SerializeException(e));
                                        }
                                    }
                                }
                                else
                                {
                                    // Failure details are logged according to the error type, and
                                    // the round still ends with a postpone.
                                    if (downloadResult.Result.Type == Rainbow.Enums.SdkErrorType.Exception)
                                    {
                                        String info = downloadResult.Result.ResponseStatus;
                                        info += " / " + downloadResult.Result.ExceptionError?.Message;
                                        log.LogWarning("[{0}] has NOT been dwl - Exception error: [{1}] message:[{2}]", testUri.ToString(), downloadResult.Result.HttpStatusCode, info);
                                    }
                                    else if (downloadResult.Result.Type == Rainbow.Enums.SdkErrorType.IncorrectUse)
                                    {
                                        log.LogWarning("[{0}] has NOT been dwl - IncorrectUse error: [{1}] message: [{2}]", testUri.ToString(), downloadResult.Result.HttpStatusCode, downloadResult.Result.IncorrectUseError.ErrorMsg);
                                    }
                                    else
                                    {
                                        log.LogWarning($"[{testUri}] download problem: {downloadResult.Result}");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // catch any other not already treated problem
                                log.LogError("[{0}] has NOT been dwl - exception:[{1}]", testUri, Rainbow.Util.SerializeException(e));
                            }
                            finally
                            {
                                // finally runs after every path above, including exceptions, so no
                                // round ends without either rescheduling or downloading.
                                if (postPoneInFinally)
                                {
                                    log.LogDebug("Postpone {Delay} delay before CheckUpdateInfo()", DELAY_BETWEEN_CHECK_UPDATE_URL);
                                    CheckUpdateFile?.PostPone(DELAY_BETWEEN_CHECK_UPDATE_URL);
                                }
                                else
                                {
                                    DownloadUpdate();
                                }
                            }
                        });
                    }
                }
             }

            // bTestUriOk is false only when the URL is null or not an absolute URI. The round then
            // ends here with a postpone and no request.
            if (!bTestUriOk)
            {
                // test de l'uri impossible
                log.LogWarning("Url for update info is incorrect:[{0}]", ApplicationUpdateUrl);

                log.LogDebug("Postpone {Delay} delay before CheckUpdateInfo()", DELAY_BETWEEN_CHECK_UPDATE_URL);
                CheckUpdateFile?.PostPone(DELAY_BETWEEN_CHECK_UPDATE_URL);
            }
        }

        /// <summary>
        /// Accepts an existing installer when its file version matches and its MD5 and size match
        /// wherever the ini gave them. With no checksum and a size of 0, the version check alone
        /// decides. With no checksum and a size of 1000, only the file length is compared. A
        /// missing file gives false, and so does a null path when Info is null.
        /// </summary>
        private bool CheckFileUpdate()
        {
            string setupPath = GetSetupFilePath();
            if (File.Exists(setupPath))
            {
                if (FileVersionIsCorrect(setupPath) == false)
                {
                    log.LogError("Wrong file version");
                    return false;
                }
                if (string.IsNullOrEmpty(Info.MD5Checksum) && Info.Size == 0)
                {
                    log.LogDebug("ok");
                    return true;
                }
                else if (!string.IsNullOrEmpty(Info.MD5Checksum) && GetFileMD5(setupPath) != Info.MD5Checksum)
                {
                    // The MD5 is computed a second time just for this log message.
                    log.LogError("Error on MD5 checksum, update.ini file value: [{0}]  downloaded file value: [{1}]", Info.MD5Checksum, GetFileMD5(setupPath));
                }
                else if (Info.Size > 0 && GetFileSize(setupPath) != Info.Size)
                {
                    log.LogError("Error on file size, update.ini file value: [{0}]  downloaded file value: [{1}]", Info.Size, GetFileSize(setupPath));
                }
                else
                {
                    log.LogDebug("ok");
                    return true;
                }
            }
            else
            {
                // Idle
                log.LogDebug("Local file [{File}] is absent", setupPath);
            }
            return false;
        }

        private bool FileVersionIsCorrect(string filePath)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // We can not use FileVersionInfo on mac OS
                return true;
            }

            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(filePath);
            if (versionInfo != null)
            {
                string newProductName = (versionInfo.ProductName ?? "").Trim();
                if (newProductName.ToLowerInvariant() != "Norsalor Notifier".ToLowerInvariant())
                {
                  return false;
                }
                
                if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                {
                    string newFileVersion = versionInfo.FileVersion.Trim();
                    Version versionExpected = new Version(Info.Version);
                    // A failed parse is not an error here, because versionToCompare is then null
                    // and compares unequal to versionExpected.
                    Version.TryParse(newFileVersion, out Version versionToCompare);
                    if(versionExpected != versionToCompare)
                    {
                        log.LogWarning("The file downloaded has not the version specified");
                    }
                    return (versionExpected == versionToCompare);
                }
            }
            // A file with no product or file version information fails the check.
            return false;
        }

        /// <summary>
        /// Returns 0 when the length cannot be read, which fails any comparison against a positive
        /// expected size.
        /// </summary>
        private long GetFileSize(string filePath)
        {
            long size = 0;
            try
            {
                FileInfo info = new FileInfo(filePath);
                size = info.Length;
            }
            catch (Exception e)
            {
                log.LogWarning("Cannot get size of file - Exception:[{0}]", Rainbow.Util.SerializeException(e));
            }
            return size;
        }

        /// <summary>
        /// Returns the MD5 of the whole file as hex. BitConverter joins the byte pairs with dashes,
        /// which are removed and lower-cased so the text compares directly with Info.MD5Checksum.
        /// On a read error it returns "", so a non-empty expected checksum then fails to match.
        /// </summary>
        private string GetFileMD5(string filePath)
        {
            var md5Value = "";
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        md5Value = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            catch (Exception e)
            {
                log.LogWarning("Cannot get MD5 of file - Exception:[{0}]", Rainbow.Util.SerializeException(e));
            }
            return md5Value;
        }

        /// <summary>
        /// Called only from the CheckUpdateInfo continuation once Info is set. An installer already
        /// in the folder that passes CheckFileUpdate is reported SUCCESSFUL at once, with no
        /// download. Otherwise the file is fetched asynchronously, written to the setup path and
        /// verified again.
        /// </summary>
        private void DownloadUpdate()
        {
            log.LogDebug("");

            if (CheckFileUpdate())
            {
                Status = DownloadStatus.SUCCESSFUL;
                DownloadStatusChanged?.Invoke(this, null);
                return;
            }

            bool bTestUriOk = false;
            if (Uri.TryCreate(this.Info.Url, UriKind.Absolute, out Uri testUri))
            {
                if (testUri != null)
                {   // url contient une uri, on peut faire le test http

                    bTestUriOk = true;
                    string newUri = testUri.Scheme + "://" + testUri.Authority;
                    string PandQ = testUri.PathAndQuery;
                    // création de la requete pour notre test
                    Rainbow.HttpClient httpClient = RbApplication.GetSecondaryHttpClient();
                    string method = "GET";
                    var httpRequestDescriptor = new Rainbow.Model.HttpRequestDescriptor(newUri + PandQ, method, null, null);
                    // Only binary content is accepted for the installer.
                    httpRequestDescriptor.AddAcceptContentTypes(new List<string> { "application/octet-stream" });

                    {

                        // async call
                        Status = DownloadStatus.IN_PROGRESS;

                        // Listeners see IN_PROGRESS before the request starts. The continuation
                        // raises the event again with the final status.
                        DownloadStatusChanged?.Invoke(this, null);

                        httpClient.RequestAsByteArrayAsync(httpRequestDescriptor).ContinueWith((task) =>
                        {
                            // main process of response
                            try
                            {
                                Rainbow.SdkResult<byte[]> downloadResult = task.Result;
                                if (downloadResult.Success)
                                {
                                    try
                                    {
                                        // The download overwrites any earlier file of the same
                                        // name, including one that failed verification.
                                        File.WriteAllBytes(GetSetupFilePath(), downloadResult.Data);
                                        log.LogInformation("[{Uri}] setup file has been dwl", testUri.ToString());
                                        if (CheckFileUpdate())
                                        {
                                            Status = DownloadStatus.SUCCESSFUL;
                                        }
                                        else
                                        {
                                            // A written file that fails verification stays in
                                            // place and is reported as ERROR.
                                            Status = DownloadStatus.ERROR;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        log.LogWarning("Cannot create new file - Exception:[{0}]", Rainbow.Util.SerializeException(e));
                                        Status = DownloadStatus.ERROR;
                                    }
                                }
                                else
                                {
                                    if (downloadResult.Result.Type == Rainbow.Enums.SdkErrorType.Exception)
                                    {
                                        String info = downloadResult.Result.ResponseStatus;
                                        info += " / " + downloadResult.Result.ExceptionError?.Message;
                                        log.LogWarning("[{0}] setup file has NOT been dwl - Exception error: [{1}] message:[{2}]", testUri.ToString(), downloadResult.Result.HttpStatusCode, info);
                                    }
                                    else if (downloadResult.Result.Type == Rainbow.Enums.SdkErrorType.IncorrectUse)
                                    {
                                        log.LogWarning("[{0}] setup has NOT been dwl - IncorrectUse error: [{1}] message: [{2}]", testUri.ToString(), downloadResult.Result.HttpStatusCode, downloadResult.Result.IncorrectUseError.ErrorMsg);
                                    }
                                    else
                                    {
                                        log.LogWarning($"[{testUri}] setup file download problem: {downloadResult.Result}");
                                    }
                                    Status = DownloadStatus.ERROR;
                                }
                            }
                            catch (Exception e)
                            {
                                // catch any other not already treated problem
                                log.LogError("[{0}] setup file has NOT been dwl - exception:[{1}]", testUri, Rainbow.Util.SerializeException(e));
                                Status = DownloadStatus.ERROR;
                            }
                            finally
                            {
                                DownloadStatusChanged?.Invoke(this, null);

                                // Only an outcome other than SUCCESSFUL reschedules the next
                                // check. After a success, no postpone is made here.
                                if (Status != DownloadStatus.SUCCESSFUL) // [Update Application]
                                {
                                    log.LogDebug("Postpone {Delay} delay before CheckUpdateFile()", DELAY_BETWEEN_CHECK_UPDATE_URL);
                                    CheckUpdateFile?.PostPone(DELAY_BETWEEN_CHECK_UPDATE_URL);
                                }
                            }
                        });
                    }
                }
            }

            // An invalid Info.Url leaves Status unchanged and raises no event. It only postpones
            // the next check.
            if (!bTestUriOk)
            {
                // test de l'uri impossible
                log.LogWarning("Url for setup download is incorrect:[{0}]", Info.Url);

                log.LogDebug("Postpone {Delay} delay before CheckUpdateInfo()", DELAY_BETWEEN_CHECK_UPDATE_URL);
                CheckUpdateFile?.PostPone(DELAY_BETWEEN_CHECK_UPDATE_URL);
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to reach the object.
        /// </summary>
        private NorsalorUpdate() { }
    }

    /// <summary>
    /// A singleApplication detector
    /// </summary>
    public static class SingleApplicationDetector
    {
        /// <summary>
        /// The GUID of the MUTEX
        /// </summary>
        static readonly string GUID = "NorsalorAlert_28EDB420-22E7-4C2F-AC0F-9A0AEAB88424";
        /// <summary>
        /// The mutex
        /// </summary>
        static System.Threading.Mutex __mutex;
        /// <summary>
        /// launch the mutex; The first time called tells if the application is the first instance else tells it's a second one
        /// </summary>
        /// <returns>true if it is not the first instance, else false</returns>
        public static bool IsRunning()
        {
            // The Global\ prefix puts the mutex name in the machine-wide namespace on Windows, so
            // instances in other sessions see it too.
            string arg = "Global\\" + GUID;
            try
            {
                // When the mutex already exists, another instance created it. This handle is
                // closed at once and true is returned.
                __mutex = System.Threading.Mutex.OpenExisting(arg);
                Close();
                return true;
            }
            catch (System.Exception)
            {
                // OpenExisting throws when no mutex of that name exists, and any exception lands
                // here. A new mutex is then created, owned by this process and kept in __mutex
                // until Close.
                __mutex = new System.Threading.Mutex(true, arg);
                return false;
            }
        }
        /// <summary>
        /// closes the mutex
        /// </summary>
        public static void Close()
        {
            // Once the handle has been cleared, further calls do nothing.
            if (__mutex != null)
            {
                __mutex.Close();
                __mutex = null;
            }
        }
    }
}
