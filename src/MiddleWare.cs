/*
 * Wraps what a setup tool asks of a management server's REST API, its MongoDB and a file-server
 * machine. Most InternalAPIs methods build a JSON body and post it through PostJson to
 * HttpRequest.Post, which adds the bearer token and the TenantGuid and DomainGuid headers when
 * they are not null, and hands back the response text. Discovery and benchmark runs come in pairs:
 * the start call sends a task id, and the status check polls the domain's database for a
 * TaskStatus document with that id. The file-server method maps the remote share through
 * NetUseServer, rewrites keys of its config file, then restarts the service with sc.
 */
using DraroMex.Common.Utility;
using DraroMex.DAL.Mongodb;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace DraroMex.MiddleWare
{
    /// <summary>
    /// Runs Windows console commands as child processes and reports their exit codes.
    /// </summary>
    public static class NetUseServer
    {
        /// <summary>
        /// map the share: net use drive: path password /user:user
        /// </summary>
        /// <returns>the exit code, 0 when mapped</returns>
        public static int NetUseCommand(string path, string user, string password, string driveLetter)
        {
            // The arguments go in the order net use expects: drive, share path, password, then
            // /user:name. For example, driveLetter "Z" gives the argument "Z:".
            return RunCommand("net", "use", driveLetter + ":", path, password, "/user:" + user);
        }

        /// <summary>
        /// Blocks until the child process exits and returns its exit code. Each argument goes into
        /// ArgumentList, so the runtime quotes it as one argument, even when it contains spaces.
        /// Process.Start throws when the command cannot be found.
        /// </summary>
        internal static int RunCommand(string command, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo(command) { UseShellExecute = false };
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    public static class InternalAPIs
    {
        /// <summary>
        /// Built by plain concatenation of three settings, so the settings must carry their own
        /// slashes. A missing key reads as null, which concatenation treats as empty. Static field
        /// initializers run once, before the class is first used.
        /// </summary>
        private static string APIURL_DoNotScanClear = ConfigurationManager.AppSettings["BaseURL"] + ConfigurationManager.AppSettings["APIbaseUrl"] + ConfigurationManager.AppSettings["DoNotScanClear"];
        /// <summary>
        /// The account used only to map the file-server share in RemoteEditFSConfigAndRegiterFS.
        /// </summary>
        private static string RemoteUser = ConfigurationManager.AppSettings["RemoteUser"];
        private static string RemotePassword = ConfigurationManager.AppSettings["RemotePassword"];

        private const string FSConfigFile = "FSConfig.ini";
        private const string FSServiceName = "FSService";
        private const string TaskCollection = "TaskStatus";
        /// <summary>
        /// With the one-second sleep in TaskStatusCheck, this allows about a minute of polling per
        /// task.
        /// </summary>
        private const int StatusCheckTimes = 60;

        #region Tenant and Domain
        public static string PrepareTenantCreate(string tenantName, string tenantGuid, string token, int noteSize, int portSize, int cpuSize, string url)
        {
            // tenantGuid goes both in the body and in the TenantGuid header; no domain header is
            // sent.
            return PostJson(url, new JObject { ["tenantName"] = tenantName, ["tenantGuid"] = tenantGuid, ["noteSize"] = noteSize, ["portSize"] = portSize, ["cpuSize"] = cpuSize }, token, tenantGuid, null);
        }

        public static string PrepareDomainCreate(string tenantName, string tenantGuid, string domainName, string token, int noteSize, int portSize, int cpuSize, string url)
        {
            return PostJson(url, new JObject { ["tenantName"] = tenantName, ["tenantGuid"] = tenantGuid, ["domainName"] = domainName, ["noteSize"] = noteSize, ["portSize"] = portSize, ["cpuSize"] = cpuSize }, token, tenantGuid, null);
        }

        public static string PrepareDomainDelete(string tenantName, string domainName, string owner, string token, string url)
        {
            // Sends no tenant or domain header, so the domain is named only by tenantName and
            // domainName in the body.
            return PostJson(url, new JObject { ["tenantName"] = tenantName, ["domainName"] = domainName, ["owner"] = owner }, token, null, null);
        }

        /// <summary>
        /// tell the server not to clear the domain's data on a scan
        /// </summary>
        public static string DoNotScan_Clear(string token, string tenantGuid, string domainGuid)
        {
            // The only call here whose URL comes from configuration rather than from the caller.
            return PostJson(APIURL_DoNotScanClear, new JObject { ["tenantGuid"] = tenantGuid, ["domainGuid"] = domainGuid }, token, tenantGuid, domainGuid);
        }
        #endregion

        #region FSC and FS
        public static string AddFSC(string fscName, string fscIP, string userName, string password, string token, int port, string url)
        {
            return PostJson(url, new JObject { ["name"] = fscName, ["ip"] = fscIP, ["userName"] = userName, ["password"] = password, ["port"] = port }, token, null, null);
        }

        public static string AddFS(string tenantName, string fsName, string fsKey, string token, string url)
        {
            return PostJson(url, new JObject { ["tenantName"] = tenantName, ["name"] = fsName, ["key"] = fsKey }, token, null, null);
        }

        /// <summary>
        /// write the FS settings into the config file on the FS machine's share, then restart the FS
        /// service so that it registers to the FSC again
        /// </summary>
        public static void RemoteEditFSConfigAndRegiterFS(string fsName, string tenantName, string fsKey, string fscIP, string fsIP, int fscPort, string remoteServer, string driveLetter)
        {
            // A nonzero exit code stops the method before any file is touched, so the config and
            // the service stay as they were.
            if (NetUseServer.NetUseCommand(remoteServer, RemoteUser, RemotePassword, driveLetter) != 0)
            {
                Console.WriteLine("Net use " + remoteServer + " Failed, FS config not changed!");
                return;
            }
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                ["FSName"] = fsName, ["TenantName"] = tenantName, ["FSKey"] = fsKey, ["FSIP"] = fsIP, ["FSC"] = fscIP + ":" + fscPort
            };
            // The file is opened through the remoteServer path, with backslashes turned into the
            // local separator, not through the mapped drive letter.
            string configPath = Path.Combine(CommonFileUtility.LocalPath(remoteServer), FSConfigFile);
            string[] lines = File.ReadAllLines(configPath);
            for (int i = 0; i < lines.Length; i++)
            {
                // The key is the text before the first '='. A line without '=' becomes its own key
                // and stays unchanged. Matching is exact and case-sensitive with no trimming, so
                // "FSName = x" keeps its old value. Every line with a listed key is rewritten,
                // duplicates included, and keys the file lacks are not added.
                string key = lines[i].Split('=')[0];
                if (values.ContainsKey(key))
                {
                    lines[i] = key + "=" + values[key];
                }
            }
            File.WriteAllLines(configPath, lines);
            // Stops and then starts the service on the FS host so that it reads the new config.
            // The exit codes of both sc calls are not checked, so the method returns normally
            // whatever sc reports.
            NetUseServer.RunCommand("sc", @"\\" + fsIP, "stop", FSServiceName);
            NetUseServer.RunCommand("sc", @"\\" + fsIP, "start", FSServiceName);
        }
        #endregion

        #region Discover
        public static string Importnetworksetting(string body, string tenantGuid, string domainGuid, string token, string url)
        {
            // The caller's body is sent as given, without going through a JObject.
            return HttpRequest.Post(url, HttpRequest.Content(body, "application/json"), token, tenantGuid, domainGuid);
        }

        public static string GetAllNetworkSetting(string tenantGuid, string domainGuid, string token, string url)
        {
            return PostJson(url, new JObject(), token, tenantGuid, domainGuid);
        }

        /// <summary>
        /// start discovery of the IP list with the ids of all network settings
        /// </summary>
        public static string StartRunDiscover(string taskId, string ipList, int maxHops, int discoverType, string tenantGuid, string domainGuid, string token, string url, string networkSettingIdsUrl)
        {
            // Fetches the ids of the domain's network settings first. The response must be a JSON
            // array; otherwise JArray.Parse throws before discovery is requested.
            JArray settingIds = JArray.Parse(PostJson(networkSettingIdsUrl, new JObject(), token, tenantGuid, domainGuid));
            // ipList goes as one string, in whatever form the caller joined the addresses.
            return PostJson(url, new JObject { ["taskId"] = taskId, ["ipList"] = ipList, ["maxHops"] = maxHops, ["discoverType"] = discoverType, ["networkSettingIds"] = settingIds }, token, tenantGuid, domainGuid);
        }

        /// <summary>
        /// taskId must be the id passed to StartRunDiscover. domainName is used as the database
        /// name.
        /// </summary>
        public static bool DiscoverStatusCheck(string taskId, string domainName)
        {
            return TaskStatusCheck(taskId, domainName);
        }
        #endregion

        #region Benchmark
        /// <summary>
        /// The same benchmarkGuid is used as the id to define, start and check the benchmark.
        /// </summary>
        public static string UpInsertBenchmarkDefinition(string benchmarkGuid, string benchmarkName, string tenantGuid, string domainGuid, string token, string url)
        {
            return PostJson(url, new JObject { ["id"] = benchmarkGuid, ["name"] = benchmarkName }, token, tenantGuid, domainGuid);
        }

        public static string StartRunBenchmark(string benchmarkGuid, string tenantGuid, string domainGuid, string token, string url)
        {
            return PostJson(url, new JObject { ["id"] = benchmarkGuid }, token, tenantGuid, domainGuid);
        }

        public static bool BenchmarkStatuscheck(string benchmarkGuid, string domainName)
        {
            return TaskStatusCheck(benchmarkGuid, domainName);
        }

        /// <summary>
        /// poll the task's state in the domain's database: true when finished, false when failed or
        /// still unknown after the last check
        /// </summary>
        private static bool TaskStatusCheck(string taskId, string domainName)
        {
            // Reads the status once a second, at most StatusCheckTimes times. For example, if
            // "Finished" appears on the third read, this returns true after two sleeps.
            for (int i = 0; i < StatusCheckTimes; i++)
            {
                // Gives "" while no document with that _id exists yet. MongodbBase indexes the
                // found document by "status", so a matching document without that field throws
                // instead.
                string status = MongodbBase.DB_GetOneNodeDataByFilter("_id", taskId, "status", domainName, TaskCollection);
                // Any other value, such as "" or an in-progress state, leads to another sleep and
                // read.
                if (status == "Finished" || status == "Failed")
                {
                    return status == "Finished";
                }
                Thread.Sleep(1000);
            }
            // Running out of reads returns false, the same result as "Failed", so the caller
            // cannot tell a timeout from a failure.
            return false;
        }
        #endregion

        #region Folder and Map
        public static string FolderRoot(string tenantGuid, string domainGuid, string token, string url)
        {
            // Posts an empty JSON object. The tenant and domain are given only by the headers.
            return PostJson(url, new JObject(), token, tenantGuid, domainGuid);
        }

        /// <summary>
        /// send the file as multipart form data under parameterName
        /// </summary>
        public static string ImportFileByUploadFile(string url, string filepath, string parameterName, string contentType, string tenantGuid, string domainGuid, string token)
        {
            filepath = CommonFileUtility.LocalPath(filepath);
            // Reads the whole file into memory before sending it.
            ByteArrayContent file = new ByteArrayContent(File.ReadAllBytes(filepath));
            // contentType must be a bare media type such as text/csv. This constructor throws a
            // FormatException when it is given parameters such as a charset.
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
            // One form part, named parameterName, with the file's own name as its filename.
            MultipartFormDataContent form = new MultipartFormDataContent { { file, parameterName, Path.GetFileName(filepath) } };
            return HttpRequest.Post(url, form, token, tenantGuid, domainGuid);
        }
        #endregion

        /// <summary>
        /// Serializes the JObject with ToString, which gives indented JSON, and posts it as UTF-8
        /// application/json. HttpRequest.Post reads the response whatever its status, so error
        /// bodies come back as ordinary text.
        /// </summary>
        private static string PostJson(string url, JObject body, string token, string tenantGuid, string domainGuid)
        {
            return HttpRequest.Post(url, HttpRequest.Content(body.ToString(), "application/json"), token, tenantGuid, domainGuid);
        }
    }
}
