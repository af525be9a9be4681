/*
 * Keeps the app's three local SQLite databases (reference, core and inventory) in step with the
 * server and uploads local inventory changes. Downloads either go through a SOAP client, with the
 * three databases fetched in parallel, or use a ZenDatabases result from the REST layer that
 * already holds each file's URI and MD5. Each file goes through SaveDatabase, which downloads a
 * gzip file, checks its MD5, unpacks it and copies it over the live file while that database's
 * connection is closed. The SOAP calls read the session that GetSession stores in App.oldSession,
 * so GetSession must succeed before them. Every step reports its outcome through SyncMessager
 * messages, which the UI subscribes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using Pelviria.Rest;
using System.IO.Compression;
using System.Threading.Tasks;
using Xamarin.Essentials;


namespace Pelviria
{
    /// <summary>
    /// Static, so its state is shared by every caller, including the tasks that DownloadDatabases
    /// runs in parallel.
    /// </summary>
    public static class SyncManager
    {
        private static string DocumentsPath;

        private static string mErrorDownloadRefernceDatabase;
        private static string mErrorDownloadCoreDatabase;
        private static string mErrorDownloadInventoryDatabase;
        private static string mErrorProcessInventoryData;
        private static string mConnectionError;

        /// <summary>
        /// A single instance sends every message, so subscribers registered for the SyncMessager
        /// sender type receive them all.
        /// </summary>
        private static SyncMessager Messager;

        /// <summary>
        /// Runs once, before the first use of the class, so the error texts come from the language
        /// file as it stands at that moment and are not reloaded later.
        /// </summary>
        static SyncManager()
        {
            //Text from Lang file
            mErrorDownloadRefernceDatabase = App.GetString("ErrorDownloadRefernceDatabase");
            mErrorDownloadCoreDatabase = App.GetString("ErrorDownloadCoreDatabase");
            mErrorDownloadInventoryDatabase = App.GetString("ErrorDownloadInventoryDatabase");
            mErrorProcessInventoryData = App.GetString("ErrorProcessInventoryData");
            mConnectionError = App.GetString("ConnectionError");

            Messager = new SyncMessager();
        }

        /// <summary>
        /// Returns an empty string on success and an error text otherwise. On success it stores the
        /// session in App.oldSession, which the SOAP download and upload requests read.
        /// </summary>
        public static string GetSession(Pelviria.Droid.com.pelviria.app.pelviria zenSoap, string username, string password)
        {
            Droid.com.pelviria.app.GetSessionRequest body = new Droid.com.pelviria.app.GetSessionRequest();

            body.username = username;
            body.password = password;

            Droid.com.pelviria.app.GetSessionResponse respon;
            
            string returnError = "";

                //Attempt to create session 
            try
            {
                respon = zenSoap.GetSession(body);

                if (respon.status != Droid.com.pelviria.app.ResponseStatus.Success)
                {
                    // A failed status with no error text gets the connection message, so the
                    // return value is never empty on failure; callers treat an empty string as
                    // success.
                    if (respon.error == null || respon.error == "") { respon.error = mConnectionError; }
                    returnError = respon.error;
                }
                else
                { 
                    //If session is created succesfully, assign the session in the App class
                    App.oldSession = respon.session;            
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a timeout, is reported as a connection error.
                returnError = mConnectionError;
            }

            //If no error occurred in Session creation, signal success, else, signal an error
            if (String.IsNullOrEmpty(returnError))
            {
                Messager.SendMessage(SyncMessager.GetSessionSuccess);
            }
            else
            {
                Messager.SendMessage(SyncMessager.GetSessionFailure, returnError);
            }

            return returnError;
        }

        /// <summary>
        /// Uses REST when App.restfulSession is set and a SOAP client with a 50000 ms timeout
        /// otherwise. Because it is async void, callers cannot await it or see its result.
        /// </summary>
        public static async void ForceSync()
        {
            Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null;
            ZenDatabases dbs = null;
            if (App.restfulSession != null)
            {
                dbs = await RestManager.GetZenDatabases();
            }
            else
            {
                zenSoap = new Pelviria.Droid.com.pelviria.app.pelviria(App.WebServiceURL);
                zenSoap.Timeout = 50000; //50 Seconds
            }
            
            // The string that DownloadDatabases returns is discarded here, so the outcome reaches
            // the UI only through messages.
            await Task.Run(() => { DownloadDatabases(dbs, zenSoap); });
        }

        /// <summary>
        /// With dbs null, it takes the SOAP path and downloads all three databases at once;
        /// otherwise it saves the files that dbs names one after another.
        /// </summary>
        public static string DownloadDatabases(ZenDatabases dbs = null, Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null)
        {
            // Load all databases
            if (dbs == null)
            {
                // The three downloads write to different file names and close different
                // connections, so they can run at the same time.
                Task<string> taskReference = Task.Run(() => { return DownloadReference(zenSoap); });
                Task<string> taskCore = Task.Run(() => { return DownloadCore(zenSoap); });
                Task<string> taskInventory = Task.Run(() => { return DownloadInventory(zenSoap); });

                //Wait until tasks return
                taskReference.Wait();
                taskCore.Wait();
                // Each result is empty on success. Joined with spaces and trimmed, "", "E", ""
                // gives "E", and three empty results give "", which means all three succeeded.
                taskInventory.Wait();

                // Put all results in returnError
            string returnError = String.Format("{0} {1} {2}", taskReference.Result, taskCore.Result, taskInventory.Result).Trim();
                
                //Messages to signal success or failure of databases downloads.
                if (returnError == "")
                {
                    Messager.SendMessage(SyncMessager.DownloadDatabasesSuccess);
                }
                else
                {
                    Messager.SendMessage(SyncMessager.DownloadDatabasesFailure, returnError);
                }

                // Saved requests are replayed whether or not the downloads succeeded, once a user
                // is known; a login replays them when its user is set.
                if (App.LoggedInUser != null) { RestRecoveryManager.ProcessSavedRequests(); }
                // The result is the joined error texts, or empty when all three downloads
                // succeeded.
                return returnError;
            }
            else
            {
                // In this path saved requests are replayed before any database file is replaced,
                // once a user is known; a login replays them when its user is set.
                if (App.LoggedInUser != null) { RestRecoveryManager.ProcessSavedRequests(); }

                string returnError = "";

                try
                {
                    // The connection is closed while its file is overwritten. SaveDatabase returns
                    // false instead of throwing, so ResetConnection runs even when the save fails.
                    Pelviria.Data.ReferenceDataAccess.CloseConnection();
                    bool saved = SaveDatabase(dbs.ReferenceData.Database, dbs.ReferenceData.MD5, "zen_reference");
                    Pelviria.Data.ReferenceDataAccess.ResetConnection();

                    // A false result becomes an exception so that it goes through the same failure
                    // handling as a thrown error.
                    if (!saved) { throw new IOException(mErrorDownloadRefernceDatabase); }
                    Messager.SendMessage(SyncMessager.DownloadReferenceSuccess);
                }
                catch (Exception e)
                {
                    // A failure is reported only when a URI was given; an exception for an entry
                    // with no URI, such as one from CloseConnection, leaves no message.
                    if (!String.IsNullOrEmpty(dbs.ReferenceData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadReferenceFailure, mErrorDownloadRefernceDatabase);
                        returnError += " " + mErrorDownloadRefernceDatabase;
                    }
                }

                // Each database is attempted even when an earlier one failed. returnError only
                // chooses the final message.
                try
                {
                    // In this path inventory is saved before core, the reverse of the SOAP path's
                    // order.
                    Pelviria.Data.InventoryDataAccess.CloseConnection();
                    bool saved = SaveDatabase(dbs.InvData.Database, dbs.InvData.MD5, "zen_inventory");
                    Pelviria.Data.InventoryDataAccess.ResetConnection();

                    if (!saved) { throw new IOException(mErrorDownloadInventoryDatabase); }
                    Messager.SendMessage(SyncMessager.DownloadInventorySuccess);
                }
                catch (Exception e)
                {
                    if (!String.IsNullOrEmpty(dbs.InvData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadInventoryFailure, mErrorDownloadInventoryDatabase);
                        returnError += " " + mErrorDownloadInventoryDatabase;
                    }
                }

                try
                {
                    Pelviria.Data.CoreDataAccess.CloseConnection();
                    bool saved = SaveDatabase(dbs.CoreData.Database, dbs.CoreData.MD5, "zen_core");
                    Pelviria.Data.CoreDataAccess.ResetConnection();
                    if (!saved) { throw new IOException(mErrorDownloadCoreDatabase); }
                    Messager.SendMessage(SyncMessager.DownloadCoreSuccess);
                }
                catch (Exception e)
                {
                    if (!String.IsNullOrEmpty(dbs.CoreData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadCoreFailure, mErrorDownloadCoreDatabase);
                        returnError += " " + mErrorDownloadCoreDatabase;
                    }
                }

                // Each failure adds a leading space plus its text, so two failures give " A B",
                // which is sent trimmed as "A B".
                if (returnError != "")
                {
                    Messager.SendMessage(SyncMessager.DownloadDatabasesFailure, returnError.Trim());
                }
                else
                {
                    Messager.SendMessage(SyncMessager.DownloadDatabasesSuccess);
                }

                // The last-sync time is set in this path whether or not the saves succeeded, and
                // the lexicon is rebuilt after the files are replaced.
                App.Settings.lastsync = DateTime.UtcNow;
                Lang.Lexicon.Build();
                // This path always returns an empty string; failures reach the UI only through the
                // messages above.
                return "";
            }
        }

        /// <summary>
        /// Sends the session and the local database version, then saves the file the response
        /// names. A failed status with a null error becomes the connection error, and an exception,
        /// including one from a null zenSoap, becomes the reference download error.
        /// </summary>
        private static string DownloadReference(Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null)
        {
            // Download database
            Droid.com.pelviria.app.DownloadReferenceDataRequest body = new Droid.com.pelviria.app.DownloadReferenceDataRequest();

            body.session = App.oldSession;
            body.version = Pelviria.Data.ReferenceDataAccess.GetVersion();

            Droid.com.pelviria.app.DownloadReferenceDataResponse respon = new Droid.com.pelviria.app.DownloadReferenceDataResponse();
            string returnError = "";

            //Attempt getting database
            try
            {
                respon = zenSoap.DownloadReferenceData(body);

                if (respon.status != Droid.com.pelviria.app.ResponseStatus.Success)
                {
                    returnError = respon.error;
                    if (returnError == null) { returnError = mConnectionError; }
                }
            }
            catch (System.Exception e)
            {
                returnError = mErrorDownloadRefernceDatabase;
            }

            if (!String.IsNullOrEmpty(returnError))
            {
                Messager.SendMessage(SyncMessager.DownloadReferenceFailure, returnError);
                // On a request failure the local file is left as it is.
                return returnError;
            }

            Data.ReferenceDataAccess.CloseConnection();
            // An empty database URI in the response makes SaveDatabase return true without
            // changing anything.
            bool success = SaveDatabase(respon.database, respon.databaseMD5, "zen_reference");
            Data.ReferenceDataAccess.ResetConnection();

            if (success)
            {
                Messager.SendMessage(SyncMessager.DownloadReferenceSuccess);
            }
            else
            {
                Messager.SendMessage(SyncMessager.DownloadReferenceFailure, mErrorDownloadRefernceDatabase);
            }

            // The text returned here is the same one sent in the failure message.
            if (!success) { return mErrorDownloadRefernceDatabase; }

            return "";
        }

        /// <summary>
        /// Works the same way as DownloadReference, for the core database and its own messages.
        /// </summary>
        private static string DownloadCore(Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null)
        {
            // Download database
            Droid.com.pelviria.app.DownloadCoreDataRequest body = new Droid.com.pelviria.app.DownloadCoreDataRequest();

            body.session = App.oldSession;
            body.version = Data.CoreDataAccess.GetVersion();

            // Attempt getting database
            Droid.com.pelviria.app.DownloadCoreDataResponse respon = new Droid.com.pelviria.app.DownloadCoreDataResponse();
            string returnError = "";

            try
            {
                respon = zenSoap.DownloadCoreData(body);

                if (respon.status != Droid.com.pelviria.app.ResponseStatus.Success)
                {
                    returnError = respon.error;
                    if (returnError == null) { returnError = mConnectionError; }
                }
            }
            catch (System.Exception e)
            {
                returnError = mErrorDownloadCoreDatabase;
            }

            // Send fail message
            if (!String.IsNullOrEmpty(returnError))
            {
                Messager.SendMessage(SyncMessager.DownloadCoreFailure, returnError);
                return returnError;
            }

            Data.CoreDataAccess.CloseConnection();
            bool success = SaveDatabase(respon.database, respon.databaseMD5, "zen_core");
            Data.CoreDataAccess.ResetConnection();

            if (success)
            {
                Messager.SendMessage(SyncMessager.DownloadCoreSuccess);
            }
            else
            {
                Messager.SendMessage(SyncMessager.DownloadCoreFailure, mErrorDownloadCoreDatabase);
            }

            if (!success) { return mErrorDownloadCoreDatabase; }

            return "";
        }

        /// <summary>
        /// Works the same way as DownloadReference, for the inventory database and its own
        /// messages.
        /// </summary>
        private static string DownloadInventory(Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null)
        {
            // Download database
            Droid.com.pelviria.app.DownloadInventoryDataRequest body = new Droid.com.pelviria.app.DownloadInventoryDataRequest();

            body.session = App.oldSession;
            body.version = Data.InventoryDataAccess.GetVersion();

            Droid.com.pelviria.app.DownloadInventoryDataResponse respon = new Droid.com.pelviria.app.DownloadInventoryDataResponse();
            string returnError = "";

            try //Attempt getting database
            {
                respon = zenSoap.DownloadInventoryData(body);

                if (respon.status != Droid.com.pelviria.app.ResponseStatus.Success)
                {
                    returnError = respon.error;

                    if (returnError == null) { returnError = mConnectionError; }
                }
            }
            catch (System.Exception e)
            {
                returnError = mErrorDownloadInventoryDatabase;
            }

            if (!String.IsNullOrEmpty(returnError))
            {
                Messager.SendMessage(SyncMessager.DownloadInventoryFailure, returnError);
                return returnError;
            }

            Data.InventoryDataAccess.CloseConnection();
            bool success = SaveDatabase(respon.database, respon.databaseMD5, "zen_inventory");
            Data.InventoryDataAccess.ResetConnection();

            if (success)
            {
                Messager.SendMessage(SyncMessager.DownloadInventorySuccess);
            }
            else
            {
                Messager.SendMessage(SyncMessager.DownloadInventoryFailure, mErrorDownloadInventoryDatabase);
            }

            if (!success) { return mErrorDownloadInventoryDatabase; }

            return "";
        }

        /// <summary>
        /// When there are local inventory changes, it builds a slim copy of the inventory database,
        /// gzips it and sends it as Base64 with a lowercase MD5 of the compressed bytes. A null
        /// zenSoap sends it over REST and a client sends it over SOAP. In both cases the local
        /// changes are purged only after the upload succeeds.
        /// </summary>
        public static string ProcessInventoryData(Pelviria.Droid.com.pelviria.app.pelviria zenSoap = null)
        {
            if (Data.InventoryDataAccess.GetChangesCount() > 0)
            {
                Data.InventoryDataAccess.CreateSlimDatabase();

                byte[] compressed = CompressData(Data.InventoryDataAccess.GetDatabasePath(true));
                // GetCheckSum returns uppercase hex, which is lowered here before it is sent.
                string checksum = GetCheckSum(compressed).ToLower();
                string encodedDB = Convert.ToBase64String(compressed);

                if (zenSoap == null)
                {
                    // Wait() holds this call until the REST upload has finished, before success is
                    // signalled; as over SOAP, the changes are purged only once the server took them.
                    try
                    {
                        // An exception thrown inside the task reaches this catch through Wait,
                        // wrapped in an AggregateException.
                        Task.Run(() => RestManager.ProcessInvDb(encodedDB, checksum)).Wait();
                    }
                    catch (System.Exception e)
                    {
                        Messager.SendMessage(SyncMessager.ProcessInventoryFailure, mErrorProcessInventoryData);
                        return mErrorProcessInventoryData;
                    }
                    Data.InventoryDataAccess.PurgeChanges();
                }
                else
                {
                    Droid.com.pelviria.app.ProcessInventoryDataRequest body = new Droid.com.pelviria.app.ProcessInventoryDataRequest();

                    body.session = App.oldSession;
                    body.database = encodedDB;
                    body.md5 = checksum;

                    Droid.com.pelviria.app.ProcessInventoryDataResponse respon;
                    string returnError = "";

                    try 
                    {
                        respon = zenSoap.ProcessInventoryData(body);

                        if (respon.status != Droid.com.pelviria.app.ResponseStatus.Success)
                        {
                            // An empty or null error text is replaced, so a failed status is never
                            // treated as success below.
                            if (respon.error == null || respon.error == "") { respon.error = mErrorProcessInventoryData; }
                            returnError = respon.error;
                        }
                    }
                    catch (System.Exception e)
                    {
                        returnError = mErrorProcessInventoryData;
                    }

                    if (!String.IsNullOrEmpty(returnError))
                    {
                        Messager.SendMessage(SyncMessager.ProcessInventoryFailure, returnError);
                        return returnError;
                    }

                    // The changes are purged only after the server accepted the upload, so a
                    // failed upload leaves them for the next sync.
                    Data.InventoryDataAccess.PurgeChanges();
                }
                Messager.SendMessage(SyncMessager.ProcessInventorySuccess);
            }
            else
            {
                // With nothing to upload, success is still sent, so listeners waiting on the
                // upload can go on to the downloads.
                Messager.SendMessage(SyncMessager.ProcessInventorySuccess);
            }

            return "";
        }

        /// <summary>
        /// Returns true without touching any file when no URI is given. Otherwise it downloads to
        /// &lt;AppData&gt;/&lt;customerid&gt;/&lt;name&gt;_new.gz, checks the MD5, unpacks the file
        /// to &lt;name&gt;_new.sqlite and copies that over &lt;name&gt;.sqlite. Any exception is
        /// reported and gives false.
        /// </summary>
        private static bool SaveDatabase(string databaseUri, string databaseMD5, string databaseName)
        {
            if (String.IsNullOrEmpty(databaseUri))
            {
                return true;
            }

            string zipfilename = databaseName + "_new.gz";
            try
            {
                Uri fileUri = new Uri(databaseUri);
                WebClient webClient = new WebClient();

                // The customer id comes from the SOAP session when it is set and from the REST
                // session otherwise; when both are null the exception is caught below and the
                // method returns false.
                string customerid = App.oldSession != null ? App.oldSession.user.customerid.ToString() : App.restfulSession.user.customerid.ToString();
                string filepath = System.IO.Path.Combine(FileSystem.AppDataDirectory, customerid);
                Directory.CreateDirectory(filepath);

                string localZip = System.IO.Path.Combine(filepath, zipfilename);
                webClient.DownloadFile(fileUri, localZip);

                // The hash is compared after lowering, so databaseMD5 must be lowercase to match.
                // On a mismatch the live .sqlite file is not touched.
                if ((GetCheckSum(localZip).ToLower() != databaseMD5)) { return false; }

                string filename = databaseName + "_new.sqlite";
                string fullFileName = System.IO.Path.Combine(filepath, filename);

                FileInfo fileToDecompress = new FileInfo(localZip);

                using (FileStream originalFileStream = fileToDecompress.OpenRead())
                {
                    string currentFileName = fileToDecompress.FullName;

                    using (FileStream decompressedFileStream = File.Create(fullFileName))
                    {
                        using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                        {
                            decompressionStream.CopyTo(decompressedFileStream);
                        }
                    }

                    string oldFileName = databaseName + ".sqlite";
                    string oldFileFullName = System.IO.Path.Combine(filepath, oldFileName);
                    // Overwriting the live file is the last step, so any earlier failure leaves
                    // the existing database in place.
                    File.Copy(fullFileName, oldFileFullName, true);
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// BitConverter gives text such as "9E-10-7D", and removing the dashes leaves 32 uppercase
        /// hex characters, the same format as the byte-array overload.
        /// </summary>
        private static string GetCheckSum(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// Each hash byte is written as two uppercase hex digits, so 0x0A becomes "0A" and the
        /// 16-byte MD5 becomes 32 characters.
        /// </summary>
        private static string GetCheckSum(byte[] input)
        {
            MD5 md5Hash = MD5.Create();

            byte[] hashinput = md5Hash.ComputeHash(input);
            StringBuilder returning = new StringBuilder();

            for (int i = 0; i < hashinput.Length; i++)
            {
                returning.Append(hashinput[i].ToString("X2"));
            }

            return returning.ToString();
        }

        /// <summary>
        /// Reads the file in chunks of up to 2048 bytes into a gzip stream over memory and returns
        /// the compressed bytes. On any exception it reports the error and returns null.
        /// </summary>
        private static byte[] CompressData(string filename)
        {
            try
            { 
                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream grr = new GZipStream(ms, CompressionMode.Compress))
                    {
                        using (FileStream fs = new FileStream(filename, FileMode.Open))
                        {
                            byte[] buffer = new byte[2048]; //It uses 2KB buffers. It is a safety margin.
                            int length = buffer.Length;
                            // length starts at 2048 so the first read happens, and a read of 0 at
                            // the end of the file ends the loop. Each read asks for as many bytes
                            // as the previous one returned, so a short read of 100 caps later
                            // reads at 100.
                            while (length > 0)
                            {
                                length = fs.Read(buffer, 0, length);

                                if (length > 0)
                                {
                                    grr.Write(buffer, 0, length);
                                }
                            }
                            grr.Flush(); //lets write the rest from zlib's buffer and possible headers
                            // Closing the gzip stream writes its footer into the memory stream,
                            // and ToArray still works on the closed memory stream.
                            grr.Close();
                            return ms.ToArray();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
                return null;
            }
        }
    }

    /// <summary>
    /// Defines the message keys as success and failure pairs. Success messages carry no data and
    /// failure messages carry an error string, so subscribers must use the matching generic form,
    /// &lt;SyncMessager&gt; or &lt;SyncMessager, string&gt;.
    /// </summary>
    public class SyncMessager
    {
        public const string GetSessionSuccess = "getsession1";
        public const string GetSessionFailure = "getsession0";

        public const string DownloadDatabasesSuccess = "downloaddatabases1";
        public const string DownloadDatabasesFailure = "downloaddatabases0";

        public const string DownloadReferenceSuccess = "downloadreference1";
        public const string DownloadReferenceFailure = "downloadreference0";

        public const string DownloadCoreSuccess = "downloadcore1";
        public const string DownloadCoreFailure = "downloadcore0";

        public const string DownloadInventorySuccess = "downloadinventory1";
        public const string DownloadInventoryFailure = "downloadinventory0";

        public const string ProcessInventorySuccess = "processinventory1";
        public const string ProcessInventoryFailure = "processinventory0";

        public bool SendMessage(string messageType)
        {
            // Always returns true.
            Xamarin.Forms.MessagingCenter.Send(this, messageType);
            return true;
        }

        public bool SendMessage(string messageType, string message)
        {
            Xamarin.Forms.MessagingCenter.Send(this, messageType, message);
            return true;
        }
    }
}
