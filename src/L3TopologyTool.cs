/*
 * Runs an L3 topology regression check from the command line in three stages, chosen by two
 * arguments. The first stage prepares a tenant, a domain and network data through HTTP APIs. The
 * second exports the current topology from MongoDB and appends it to a stored baseline CSV to form
 * a new baseline. The third compares a fresh export with the stored baseline and writes the added,
 * deleted and updated rows. Every stage first maps RemoteFilePath with net use and stops if that
 * fails. The export is built from Device and the current topology collection, plus Media and Zone
 * for IPv4 and IPv6, and all output goes to CSV files under TestResultFolder.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using Newtonsoft.Json.Linq;
using DraroMex.Common.Utility;
using DraroMex.DAL.Mongodb;
using DraroMex.MiddleWare;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace DraroMex.Tools.L3Topology
{
    /// <summary>
    /// All members are static and share the configuration fields below, so the tool keeps no state
    /// between stages except what it writes to MongoDB, the APIs and CSV files.
    /// </summary>
    public class L3TopologyTool
    {
        #region Configuration AppSettings

        /// <summary>
        /// Database and collection names used for every tenant lookup against MongoDB in
        /// PrepareTestData.
        /// </summary>
        private static string NGSystem = "NGSystem";
        private static string TenantCollection = "Tenant";

        /// <summary>
        /// These static initializers read AppSettings once, when the type is first used, and a
        /// missing key leaves the string field null.
        /// </summary>
        private static string BaseURL = System.Configuration.ConfigurationManager.AppSettings["BaseURL"];
        private static string AutoUserName = System.Configuration.ConfigurationManager.AppSettings["AutoUserName"];
        private static string AutoPassword = System.Configuration.ConfigurationManager.AppSettings["AutoPassword"];
        private static string IPListPath = System.Configuration.ConfigurationManager.AppSettings["IPListPath"];
        private static string BaseLine_IPV4 = System.Configuration.ConfigurationManager.AppSettings["BaseLine_IPV4"];
        private static string BaseLine_IPV6 = System.Configuration.ConfigurationManager.AppSettings["BaseLine_IPV6"];
        private static string BaseLine_IPSec = System.Configuration.ConfigurationManager.AppSettings["BaseLine_IPSec"];

        private static string NetworkSetting = System.Configuration.ConfigurationManager.AppSettings["NetworkSetting"];
        private static string ImportMapPath = System.Configuration.ConfigurationManager.AppSettings["ImportMapPath"];
        private static string TestResultFolder = System.Configuration.ConfigurationManager.AppSettings["TestResultFolder"];

        private static string RemoteFilePath = System.Configuration.ConfigurationManager.AppSettings["RemoteFilePath"];
        private static string RemoteUser = System.Configuration.ConfigurationManager.AppSettings["RemoteUser"];
        private static string RemotePassword = System.Configuration.ConfigurationManager.AppSettings["RemotePassword"];

        private static string TenantName = System.Configuration.ConfigurationManager.AppSettings["TenantName"];
        private static string DomainName = System.Configuration.ConfigurationManager.AppSettings["DomainName"];
        private static string DataPrepareMode = System.Configuration.ConfigurationManager.AppSettings["DataPrepareMode"];

        /// <summary>
        /// Convert.ToInt32 turns a missing setting (null) into 0, while a non-numeric value throws
        /// FormatException during static initialization, which surfaces as a
        /// TypeInitializationException before Main runs.
        /// </summary>
        private static int TenantNoteSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TenantNoteSize"]);
        private static int TenantPortSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TenantPortSize"]);
        private static int TenantCPUSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["TenantCPUSize"]);

        private static int DomainNoteSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DomainNoteSize"]);
        private static int DomainPortSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DomainPortSize"]);
        private static int DomainCPUSize = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DomainCPUSize"]);

        private static string FSC_Name = System.Configuration.ConfigurationManager.AppSettings["FSC_Name"];
        private static string FSC_IP = System.Configuration.ConfigurationManager.AppSettings["FSC_IP"];
        private static string FSC_UserName = System.Configuration.ConfigurationManager.AppSettings["FSC_UserName"];
        private static string FSC_Password = System.Configuration.ConfigurationManager.AppSettings["FSC_Password"];
        private static string FSC_Port = System.Configuration.ConfigurationManager.AppSettings["FSC_Port"];

        /// <summary>
        /// The field reads the key RomoteToFSServer, spelled differently from the field name, so
        /// the config file must use that exact key.
        /// </summary>
        private static string FS_RemoteServer = System.Configuration.ConfigurationManager.AppSettings["RomoteToFSServer"];
        private static string FS_IP = System.Configuration.ConfigurationManager.AppSettings["FS_IP"];

        

        private static string APIURL_Base = BaseURL + System.Configuration.ConfigurationManager.AppSettings["APIbaseUrl"];
        /// <summary>
        /// Every APIURL_* value below is only a path suffix; each call site prefixes it with
        /// APIURL_Base.
        /// </summary>
        private static string APIURL_Login = System.Configuration.ConfigurationManager.AppSettings["APIURL_Login"];
        private static string APIURL_CreateTenant = System.Configuration.ConfigurationManager.AppSettings["APIURL_CreateTenant"];
        private static string APIURL_CreateDomain = System.Configuration.ConfigurationManager.AppSettings["APIURL_CreateDomain"];
        private static string APIURL_DeleteDomain = System.Configuration.ConfigurationManager.AppSettings["APIURL_DeleteDomain"];

        private static string APIURL_Importnetworksetting = System.Configuration.ConfigurationManager.AppSettings["Importnetworksetting"];
        private static string APIURL_GetAllnetworksettingIds = System.Configuration.ConfigurationManager.AppSettings["GetAllnetworksettingIds"];
        private static string APIURL_GetAllnetworksetting = System.Configuration.ConfigurationManager.AppSettings["GetAllnetworksetting"];
        private static string APIURL_StartDiscover = System.Configuration.ConfigurationManager.AppSettings["StartDiscover"];

        private static string APIURL_StartBenchmarkTask = System.Configuration.ConfigurationManager.AppSettings["StartBenchmarkTask"];
        private static string APIURL_UpInsertBenchmarkDefinition = System.Configuration.ConfigurationManager.AppSettings["UpInsertBenchmarkDefinition"];
        private static string APIURL_FolderRoot = System.Configuration.ConfigurationManager.AppSettings["FolderRoot"];
        private static string APIURL_ImportMap = System.Configuration.ConfigurationManager.AppSettings["ImportMap"];

        private static string APIURL_AddFSC = System.Configuration.ConfigurationManager.AppSettings["AddFSC"];
        private static string APIURL_AddFS = System.Configuration.ConfigurationManager.AppSettings["AddFS"];

        #endregion Configuration AppSettings

        #region ExecuteMain
        /// <summary>
        /// Entry point: expects exactly two arguments, a stage key and a topology type, and prints
        /// usage for any other count.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                PrintHelp();
            }
            else
            {
                // Only the type argument is lowercased, so "2 IPv6" works but the key must already
                // be the digit 0, 1 or 2.
                ArgsProcess(args[0], args[1].ToLower());
            }
            // ReadLine blocks until a line is entered, which keeps the console window open after
            // any stage or the help text.
            System.Console.WriteLine("Press any key to Exist!");
            System.Console.ReadLine();
        }

        private static void ArgsProcess(string arg, string arg1)
        {
            // Joins the two arguments into one switch key; for example args "2" and "IPV6" give
            // "2:ipv6", which runs ExecuteL3TopoTest_IPV6, and any unknown pair falls through to
            // PrintHelp.
            switch (arg + ":" + arg1)
            {
                // Preparation ignores the type, so all three types run the same PrepareTestData.
                case "0:ipv4":
                case "0:ipv6":
                case "0:ipsec":
                    PrepareTestData();//prepare testing data
                    break;
                case "1:ipv4":
                    GenerateBaseLine_IPV4();//create baseline
                    break;
                case "1:ipv6":
                    GenerateBaseLine_IPV6();//create baseline
                    break;
                case "1:ipsec":
                    GenerateBaseLine_IPSec();//create baseline
                    break;
                case "2:ipv4":
                    ExecuteL3TopoTest_IPV4();//execute test
                    break;
                case "2:ipv6":
                    ExecuteL3TopoTest_IPV6();//execute test
                    break;
                case "2:ipsec":
                    ExecuteL3TopoTest_IPSec();//execute test
                    break;
                default:
                    PrintHelp();
                    break;

            }
        }
        #endregion

        #region PrintInfo
        /// <summary>
        /// Lists the accepted key and type values; they must stay in step with the case labels in
        /// ArgsProcess.
        /// </summary>
        private static void PrintHelp()
        {
            L3TopologyTool.PrintColorText("*********************************usage****************************************", ConsoleColor.Green);
            L3TopologyTool.PrintColorText("Command Line:", ConsoleColor.Green);
            L3TopologyTool.PrintColorText("L3TopologyTool.exe Key Type", ConsoleColor.Green);
            L3TopologyTool.PrintColorText("******************************************************************************", ConsoleColor.Green);
            L3TopologyTool.PrintColorText("[Key]:", ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    0-Execute Prepare Test Data",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    1-Execute Create BaseLine",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    2-Execute L3 Automation Test",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("[Type]:",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    ipv4-Execute IPV4 automaton Test",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    ipv6-Execute IPV6 automaton Test",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("    ipsec-Execute IPSec automaton Test",ConsoleColor.Green);
            L3TopologyTool.PrintColorText("*******************************end usage****************************************", ConsoleColor.Green);

        }

        /// <summary>
        /// print different color text
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="color"></param>
        private static void PrintColorText(string Text, ConsoleColor color)
        {
            // After each line the color is reset to White rather than to whatever color the
            // console had before.
            Console.ForegroundColor = color;
            Console.WriteLine(Text);
            Console.ForegroundColor = ConsoleColor.White;
        }

        #endregion

        #region TestPreparation
        /// <summary>
        /// if ‘net use’ command successfully,prepare basic data,otherwise,exit 
        /// </summary>
        private static void PrepareTestData()
        {
            Console.WriteLine("Start Test Data Preparation......");

            // A non-zero result from NetUseCommand counts as failure, and the method returns
            // before any file is read or any API is called.
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use "+RemoteFilePath+" Failed，Remote get IPList failed，Please double check network！");
                return;
            }

            #region PrepareData
            // The IP list and network setting files are read whole as text; the IP list is passed
            // to discovery and the network setting becomes the body of Importnetworksetting.
            string ipList = CommonFileUtility.ReadLog(IPListPath);
            string networkSetting = CommonFileUtility.ReadLog(NetworkSetting);

            //Login in Unite
            string LoginBody = "grant_type=password&username=" + Uri.EscapeDataString(AutoUserName) + "&password=" + Uri.EscapeDataString(AutoPassword) + "&client_id=ngAuthApp&scope=system";
            // Password-grant login sent as a form body; the user name and password are escaped
            // with Uri.EscapeDataString, so characters such as & or = cannot break the form
            // fields.
            string LoginResult = HttpRequest.SendHttpResponseWithForm(APIURL_Base + APIURL_Login, LoginBody, "application/json;charset=UTF-8");
            // The token read here is passed to every later API call in this method, so a failed
            // login stops the run at this point with an exception rather than continuing.
            string access_token = HttpRequest.Jobject(LoginResult)["access_token"].ToString();
            string userId = HttpRequest.Jobject(LoginResult)["userId"].ToString();
            //Get Tenant Guid
            string TenantNameGuid = "";
            #region judge Current Setting
            // This flag records which branch ran, because FSC and FS registration later depends on
            // whether the tenant was new.
            bool IsTenantExist = false;
            if (MongodbBase.IsTenantDBExist(TenantName, NGSystem, TenantCollection))
            {
                PrintColorText(TenantName + " Exist，Verify" + DomainName + "exist or not.", ConsoleColor.Green);
                IsTenantExist = true;
                // An existing tenant keeps the ID stored in MongoDB, so domains created below
                // attach to that ID.
                TenantNameGuid = MongodbBase.DB_GetTenantModule(TenantName, NGSystem, TenantCollection).ID;

                // An existing domain is deleted and then recreated, so each preparation run starts
                // from an empty domain with the configured domain sizes.
                if (MongodbBase.DB_IsDomainExit(TenantName, DomainName, NGSystem, TenantCollection))
                {
                    PrintColorText(DomainName + " Exist，Delete and Re-Create" + DomainName, ConsoleColor.Green);
                    //Delete Domain, ReCreate domain
                    InternalAPIs.PrepareDomainDelete(TenantName, DomainName, TenantName, access_token, APIURL_Base + APIURL_DeleteDomain);
                    InternalAPIs.PrepareDomainCreate(TenantName, TenantNameGuid, DomainName, access_token, DomainNoteSize, DomainPortSize, DomainCPUSize, APIURL_Base + APIURL_CreateDomain);
                }
                else
                {
                    PrintColorText(DomainName + " Doesn't exist，Create" + DomainName, ConsoleColor.Green);
                    //create domain
                    InternalAPIs.PrepareDomainCreate(TenantName, TenantNameGuid, DomainName, access_token, DomainNoteSize, DomainPortSize, DomainCPUSize, APIURL_Base + APIURL_CreateDomain);
                }
            }
            else
            {
                PrintColorText(TenantName + " Doesn't exist，Create Tenant：" + TenantName, ConsoleColor.Green);

                //Create Tenant
                TenantNameGuid = Guid.NewGuid().ToString();
                // A new tenant gets a fresh GUID from the client, which is then passed to both the
                // tenant and the domain creation calls.
                InternalAPIs.PrepareTenantCreate(TenantName, TenantNameGuid, access_token, TenantNoteSize, TenantPortSize, TenantCPUSize, APIURL_Base + APIURL_CreateTenant);
                PrintColorText("Create Domain：" + DomainName, ConsoleColor.Green);

                //Create Domain
                InternalAPIs.PrepareDomainCreate(TenantName, TenantNameGuid, DomainName, access_token, DomainNoteSize, DomainPortSize, DomainCPUSize, APIURL_Base + APIURL_CreateDomain);
            }
            #endregion

            #region RegisterFSC & FS
            // FSC and FS are added only when the tenant was created in this run; an existing
            // tenant is assumed to have them already.
            if (!IsTenantExist)//register FSC&FS to Tenant,if Tenant has been exist,don't need to register again.
            {
                PrintColorText(TenantName + " is new created Tenant ,Start to register and binding FSC &FS！", ConsoleColor.Green);
                //add FSC
                InternalAPIs.AddFSC(FSC_Name, FSC_IP, FSC_UserName, FSC_Password, access_token, Convert.ToInt32(FSC_Port), APIURL_Base + APIURL_AddFSC);
                PrintColorText("FSC added successfully！", ConsoleColor.Green);

                //add FS
                string FSNames = "AutoFS";//FS_Name_auto
                // The FS name and key are fixed values, and both the AddFS call and the remote FS
                // configuration below must receive the same pair.
                string FSKey = "AutoFSKey";//fskey

                InternalAPIs.AddFS(TenantName, FSNames, FSKey, access_token, APIURL_Base + APIURL_AddFS);
                PrintColorText("FS added successfully，Restarting FS service，Please waiting......", ConsoleColor.Green);
                // The remote edit must follow AddFS, because it uses the same FS name and key to
                // register the FS with the FSC at FSC_IP and FSC_Port.
                InternalAPIs.RemoteEditFSConfigAndRegiterFS(FSNames, TenantName, FSKey, FSC_IP, FS_IP, Convert.ToInt32(FSC_Port), FS_RemoteServer, "U");//edit FS config,restart FS service and re-register to FSC.
                PrintColorText("FS Restarted successfully", ConsoleColor.Green);
            }
            else
            {
                PrintColorText(TenantName + " Exist,By default,FSC & FC already  register and binding successfully！", ConsoleColor.Green);
            }
            #endregion           

            #region Prepare Baseline and Data(Discover or import map)
            // The domain GUID is read back from MongoDB only after the domain has been created or
            // recreated above, so this lookup depends on that order.
            string DomainGUID = MongodbBase.DB_GetDomainGuidByDomainName(TenantName, DomainName, NGSystem, TenantCollection);
            //dont't scan clear data
            InternalAPIs.DoNotScan_Clear(access_token, TenantNameGuid, DomainGUID);

            //Discover
            if (DataPrepareMode == "Discover")
            {
                // Only the exact, case-sensitive value Discover reaches this branch; any other
                // DataPrepareMode value, including a missing one, takes the map import path.
                string taskId = Guid.NewGuid().ToString();
                // Wraps the raw network setting text as the string property info of a JSON object,
                // for example {"info": "..."}.
                string importnetworksettingbody = new JObject { ["info"] = networkSetting }.ToString();
                //表格管理中创建Networksetting
                
                InternalAPIs.Importnetworksetting(importnetworksettingbody, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_Importnetworksetting);

                //锁定Networksetting
                string networksettings = InternalAPIs.GetAllNetworkSetting(TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_GetAllnetworksetting);
                //StartDiscover
                InternalAPIs.StartRunDiscover(taskId, ipList, 4, 0, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_StartDiscover, APIURL_Base + APIURL_GetAllnetworksettingIds);
                // A failed discovery only prints a red message; the benchmark below still runs on
                // whatever data exists.
                bool discover_status = InternalAPIs.DiscoverStatusCheck(taskId, DomainName);
                if (discover_status)
                {
                    PrintColorText("Execute Discover Success! ......", ConsoleColor.Green);
                }
                else
                {
                    PrintColorText("Execute Discover Failed! ......", ConsoleColor.Red);
                }
                // Start Run  Benchmark
                string baselineGuid = Guid.NewGuid().ToString();
                // The benchmark definition is first upserted under this GUID and name, then
                // started and polled with the same GUID, so all three calls must receive the same
                // value.
                string baselineName = "L3TopoAutomation" + RandomMethods.RandomString(3);
                //insert Benchmark configuration to table
                InternalAPIs.UpInsertBenchmarkDefinition(baselineGuid, baselineName, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_UpInsertBenchmarkDefinition);
                // Starts the benchmark that was defined just before; starting it before the upsert
                // would leave no definition for that GUID.
                InternalAPIs.StartRunBenchmark(baselineGuid, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_StartBenchmarkTask);
                bool benchmark_status = InternalAPIs.BenchmarkStatuscheck(baselineGuid, DomainName);
                if (benchmark_status)
                {
                    PrintColorText("Run Benchmark Success! ......", ConsoleColor.Green);
                }
                else
                {
                    PrintColorText("Run Benchmark Failed! ......", ConsoleColor.Red);
                }
            }
            else
            {
                //ImportMap
                InternalAPIs.FolderRoot(TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_FolderRoot);

                // Looks up the _id of the folder named Desktop in the domain's OSFolders
                // collection, after FolderRoot has been called for the domain; the map is imported
                // into that folder.
                string folderId = MongodbBase.DB_GetOneNodeDataByFilter("name", "Desktop", "_id", DomainName, "OSFolders");//get root folder

                // The folder ID is placed inside the path, followed by "/true"; for example suffix
                // "map/import/" and folder "abc" give ".../map/import/abc/true".
                string importUrl = APIURL_Base + APIURL_ImportMap + folderId + "/true";
                // The map title is taken from the file name; for example ImportMapPath
                // "D:\maps\Core.map" gives "Core", which the Map lookup below then matches on its
                // title field.
                string mapName = Path.GetFileNameWithoutExtension(ImportMapPath);

                string parameterName = "file";
                string contentType = "application/octet-stream";

                // The file is uploaded as a form part named file with a generic binary content
                // type.
                InternalAPIs.ImportFileByUploadFile(importUrl, ImportMapPath, parameterName, contentType, TenantNameGuid, DomainGUID, access_token);//import map

                // Success is judged only by whether a Map document titled mapName now exists in
                // the domain; an earlier map with the same title would also pass this check.
                bool IsMapImported = MongodbBase.DB_IsDataExits("title", mapName, DomainName, "Map");
                if (IsMapImported)
                {
                    PrintColorText("成功导入的map！:"+mapName, ConsoleColor.Green);
                }
                else
                {
                    PrintColorText("导入的map失败！:" + mapName, ConsoleColor.Red);
                }
                //run benchmark
                //get random guid
                string baselineGuid = RandomMethods.RandomString(8) + "-" + RandomMethods.RandomString(4) + "-" + RandomMethods.RandomString(4) + "-" + RandomMethods.RandomString(4) + "-" + RandomMethods.RandomString(12);
                // In this branch the baseline ID is put together from random strings in the
                // 8-4-4-4-12 shape of a GUID instead of coming from Guid.NewGuid.
                string baselineName = "L3TopoAutomation" + RandomMethods.RandomString(3);
                //insert Benchmark configuration to table
                InternalAPIs.UpInsertBenchmarkDefinition(baselineGuid, baselineName, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_UpInsertBenchmarkDefinition);
                // Same order as in the Discover branch: the benchmark definition must be upserted
                // before it is started and polled.
                InternalAPIs.StartRunBenchmark(baselineGuid, TenantNameGuid, DomainGUID, access_token, APIURL_Base + APIURL_StartBenchmarkTask);
                bool benchmark_status = InternalAPIs.BenchmarkStatuscheck(baselineGuid, DomainName);
                if (benchmark_status)
                {
                    PrintColorText("Run Benchmark Success! ......", ConsoleColor.Green);
                }
                else
                {
                    PrintColorText("Run Benchmark Failed! ......", ConsoleColor.Red);
                }
            }
            #endregion
            // The end message prints even when discovery, map import or the benchmark reported
            // failure.
            PrintColorText("End Test Data Preparation......", ConsoleColor.Green);
            #endregion
        }
        #endregion

        #region BaseLineGenerate
        /// <summary>
        /// export baseline from DB
        /// if ‘net use’ command successfully,create baseline,otherwise,exit 
        /// </summary>
        private static void GenerateBaseLine_IPV4()
        {
            Console.WriteLine("Start Generate IPV4 BaseLine......");
            // The same net use check guards every baseline and test stage, and failure returns
            // before any database read.
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            // The topology type string is used both as the topoType filter in
            // TopologyTableManageTable and as the prefix of the output CSV names.
            CreateBaseline("L3_Topo_Type", BaseLine_IPV4);//ipv4-N-Ipv4
            Console.WriteLine("End Generate IPV4 BaseLine......");
        }

        /// <summary>
        /// export baseline from DB
        /// if ‘net use’ command successfully,create baseline,otherwise,exit 
        /// </summary>
        private static void GenerateBaseLine_IPV6()
        {
            Console.WriteLine("Start Generate IPV6 BaseLine......");
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            // Ipv6_L3_Topo_Type also makes DT_BaseLine_FromDB_IPV4_6 add the P2P rows.
            CreateBaseline("Ipv6_L3_Topo_Type", BaseLine_IPV6);//Ipv6-IPV6_Ipv6
            Console.WriteLine("End Generate IPV6 BaseLine......");
        }
        /// <summary>
        ///  export baseline from DB
        ///  if ‘net use’ command successfully,create baseline,otherwise,exit 
        /// </summary>
        private static void GenerateBaseLine_IPSec()
        {
            Console.WriteLine("Start Generate IPSec BaseLine......");
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            // L3_VPN_Topo_Type is the only value that makes CreateBaseline use the IPSec export
            // and the VPN-specific append.
            CreateBaseline("L3_VPN_Topo_Type", BaseLine_IPSec);//IPSec-N-IPSec
            Console.WriteLine("End Generate IPSec BaseLine......");
        }
        #endregion

        #region L3TopoAutomationTest
        /// <summary>
        /// if ‘net use’ command successfully,prepare basic data,otherwise,exit 
        /// </summary>
        private static void ExecuteL3TopoTest_IPV4()
        {
            Console.WriteLine("Start Execute L3 IPV4 Automation Testing......");
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            // The baseline read here is the same BaseLine_IPV4 file that CreateBaseline uses as
            // its old baseline.
            ExecuteL3Test("L3_Topo_Type", BaseLine_IPV4);//ipv4-N-Ipv4
            Console.WriteLine("End Execute L3 IPV4 Automation Testing......");
        }

        /// <summary>
        /// if ‘net use’ command successfully,prepare basic data,otherwise,exit 
        /// </summary>
        private static void ExecuteL3TopoTest_IPV6()
        {
            Console.WriteLine("Start Execute L3 IPV6 Automation Testing......");
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            ExecuteL3Test("Ipv6_L3_Topo_Type", BaseLine_IPV6);//192.168.1.106-Ipv6
            Console.WriteLine("End Execute L3 IPV6 Automation Testing......");
        }

        /// <summary>
        /// if ‘net use’ command successfully,prepare basic data,otherwise,exit 
        /// </summary>
        private static void ExecuteL3TopoTest_IPSec()
        {
            Console.WriteLine("Start Execute L3 IPSec Automation Testing......");
            if (NetUseServer.NetUseCommand(RemoteFilePath, RemoteUser, RemotePassword, "X") != 0)
            {
                Console.WriteLine("Net use" + RemoteFilePath + " Failed，远程获取IPList失败，请检查网络！");
                return;
            }
            ExecuteL3Test("L3_VPN_Topo_Type", BaseLine_IPSec);//IPSec-N-IPSec
            Console.WriteLine("End Execute L3 IPSec Automation Testing......");
        }

        /// <summary>
        ///  Get L3 CollectionName
        /// </summary>
        /// <param name="topoType"></param>
        /// <returns></returns>
        private static string GetL3CollectionName(string topoType)
        {
            // Returns an empty string when no matching record exists; callers pass the result
            // straight on as a collection name.
            string CollectionName = string.Empty;
            #region  judge L3CollectionName exist or not
            IMongoQuery filter1 = Query.EQ("topoType", topoType);
            IMongoQuery filter2 = Query.EQ("isCurrent", true);
            IMongoQuery[] filters = { filter1, filter2 };
            // Both filters are passed together, so a record must have this topoType and also have
            // isCurrent set to true.
            var result = MongodbBase.DB_QueryFilters(filters, DomainName, "TopologyTableManageTable");
            if (result.Count == 0)
            {
                PrintColorText("Baseline Create Failed - No find 'Current' and '" + topoType + "' record in TopologyTableManageTable!", ConsoleColor.Red);
            }
            else
            {
                // If several records match, only the first returned one is used.
                CollectionName = result[0]["name"].ToString();
            }
            #endregion
            return CollectionName;
        }

        /// <summary>
        /// get DT of merged L3 topo,media,device and zone
        /// used for create IPV4,IPV6 baseline,not need linenumber and geometry information
        /// </summary>
        /// <param name="topoType"></param>
        /// <returns></returns>
        private static DataTable DT_BaseLine_FromDB_IPV4_6(string topoType)
        {
            // Builds the IPv4 or IPv6 export by merging the current topology with Media, Device
            // and Zone data, then renaming zone IDs to zone names.
            DataTable DT_Result = new DataTable();
            #region Get DB L3 Topology  
            string CollectionName = GetL3CollectionName(topoType);
            List<BsonDocument> topolayerData = MongodbBase.DB_GetALLData(DomainName, CollectionName);
            // Only these four topology fields are kept; BsonToDataTable requires each one to be
            // present on every document.
            List<string> columns = new List<string> { "linkType", "localDevId", "localIntfName", "nbrDevId" };
            DataTable L3_Topo = BsonToDataTable(topolayerData, columns);//L3 Topo DB
            #endregion
            #region Get DB Media 
            List<BsonDocument> media = MongodbBase.DB_GetALLData(DomainName, "Media");
            // The Media columns, including uniName, vrf and zone, carry through the merges and are
            // used later as comparison keys.
            List<string> column_media = new List<string> { "_id", "type", "hsrp", "uniName", "vrf", "zone" };
            DataTable Medias = BsonToDataTable(media, column_media);
            #endregion
           
            #region Create baseline 

            #region Get devices
            List<BsonDocument> devices = MongodbBase.DB_GetALLData(DomainName, "Device");
            List<string> column_devices = new List<string> { "_id", "name" };
            DataTable Devices = BsonToDataTable(devices, column_devices);
            // Zones are loaded only so that ConverZoneGUIDTOName can replace zone IDs with zone
            // names.
            DataTable zones = BsonToDataTable(MongodbBase.DB_GetALLData(DomainName, "Zone"), new List<string> { "_id", "name" });
            #endregion

            #region NewBaseline
            // diff between L3 Topology and Media, Merge L3 Topo,devices data etc.
            DataTable DT_L3Media = MergeDataTable.MergeTwoTable(Medias, "_id", L3_Topo, "nbrDevId");
            // The Media _id column is removed before the second merge, which again keys on a
            // column named _id, this time in Devices.
            DT_L3Media.Columns.Remove("_id");
            DataTable DT_L3MediaDevices = MergeDataTable.MergeTwoTable(DT_L3Media, "localDevId", Devices, "_id");
            // After this merge the ID columns are removed, so the export holds names and
            // attributes only, and ExecuteL3Test compares it on uniName, localIntfName and name.
            DT_L3MediaDevices.Columns.Remove("_id");
            DT_L3MediaDevices.Columns.Remove("localDevId");
            DT_L3MediaDevices.Columns.Remove("nbrDevId");
            // Zone renaming runs before the P2P rows are added, so P2P rows keep an empty zone.
            DT_Result = ConverZoneGUIDTOName(DT_L3MediaDevices,zones);//convert zone guid value to name            
            if (topoType == "Ipv6_L3_Topo_Type")
            {
                // P2P links are added only for IPv6; ExecuteL3Test and CreateBaseline then treat
                // those rows like any other row.
                DT_Result = AddP2P_IPV6(DT_Result, L3_Topo, Devices);
            }            
            #endregion

            #endregion   
            return DT_Result;
        }

        /// <summary>
        /// Builds the IPSec export straight from topology and device data, without Media or Zone.
        /// </summary>
        private static DataTable DT_BaseLine_FromDB_IPSec(string topoType)
        {
            DataTable DT_Result = new DataTable();
            #region Get DB L3 Topology  
            string CollectionName = GetL3CollectionName(topoType);
            List<BsonDocument> topolayerData = MongodbBase.DB_GetALLData(DomainName, CollectionName);
            // Unlike IPv4 and IPv6, the neighbour interface name is kept here, because the VPN
            // comparison uses it as a key.
            List<string> columns = new List<string> { "linkType", "localDevId", "localIntfName", "nbrDevId", "nbrIntfName"};
            DataTable L3_Topo = BsonToDataTable(topolayerData, columns);//L3 Topo DB
            #endregion

            #region Create baseline 

            #region Get devices
            // Device rows are used only to turn localDevId and nbrDevId into device names.
            List<BsonDocument> devices = MongodbBase.DB_GetALLData(DomainName, "Device");
            List<string> column_devices = new List<string> { "_id", "name" };
            DataTable Devices = BsonToDataTable(devices, column_devices);
            #endregion

            #region NewBaseline
            // diff between L3 Topology and Media, Merge L3 Topo,devices data etc.            
            DT_Result = MergeDataTable_DB(L3_Topo, Devices); 
            #endregion
            #endregion 
            return DT_Result;
        }

        /// <summary>
        /// Merge Topo and Devices(for IPSec)
        /// </summary>
        /// <param name="VPN_Topo"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        private static DataTable MergeDataTable_DB(DataTable VPN_Topo,DataTable device)
        {
            // The five column names defined here must match the key columns used for the VPN
            // comparison in ExecuteL3Test and the VPN append in CreateBaseline.
            DataTable DT_Result = new DataTable();

            #region Define Baseline DataTable Columns
            DT_Result.Columns.Add("LocalDeviceName");
            DT_Result.Columns.Add("LocalInterFace");
            DT_Result.Columns.Add("NbrDeviceName");
            DT_Result.Columns.Add("NbrInterFace");
            DT_Result.Columns.Add("LinkType");            
            #endregion

           
            #region Merge main data
            // Produces exactly one output row per topology row, in the same order, with both
            // device IDs replaced by names.
            foreach (DataRow vrows in VPN_Topo.Rows)
            {
                DataRow rows = DT_Result.NewRow();
                // An ID with no matching device gives an empty name rather than an error.
                rows["LocalDeviceName"] = GetDeviceName(vrows["localDevId"].ToString(), device);
                rows["LocalInterFace"] = vrows["localIntfName"].ToString();
                rows["NbrDeviceName"] = GetDeviceName(vrows["nbrDevId"].ToString(), device);
                rows["NbrInterFace"] = vrows["nbrIntfName"].ToString();
                rows["LinkType"] = vrows["linkType"].ToString();
                DT_Result.Rows.Add(rows);
            }
            #endregion

            return DT_Result;
        }

        /// <summary>
        /// Get device name by id
        /// </summary>
        /// <param name="DevID"></param>
        /// <param name="Device"></param>
        /// <returns></returns>
        private static string GetDeviceName(string DevID, DataTable Device)
        {
            // Returns an empty string when no device has this ID.
            string DevName = "";
            // Scans every row without stopping early, so if two rows share an ID, the last one
            // wins; each call costs a full pass over the device table.
            foreach (DataRow rows in Device.Rows)
            {
                if (rows["_id"].ToString() == DevID)
                {
                    DevName = rows["name"].ToString();
                }
            }
            return DevName;
        }

        /// <summary>
        /// String转换公共函数
        /// </summary>
        /// <param name="list"></param>
        /// <param name="columns"></param>
        /// <returns></returns>
        private static DataTable BsonToDataTable(List<BsonDocument> list, List<string> columns)
        {
            // Turns each Bson document into one row holding only the requested fields, all stored
            // as strings.
            DataTable dt = new DataTable();
            #region Create DataTable structure
            foreach (string column in columns)
            {
                dt.Columns.Add(column);
            }
            #endregion
            #region Populate DatTable from BasONDocument objects
            // An empty document list returns a table with the requested columns and no rows.
            foreach (BsonDocument document in list)
            {
                DataRow datarow = dt.NewRow();
                foreach (string column in columns)
                {
                    // The BsonDocument indexer throws KeyNotFoundException for a missing field,
                    // and commas are replaced with &, so "Gi0/1,Gi0/2" becomes "Gi0/1&Gi0/2"
                    // before the tables are written as CSV.
                    datarow[column] = document[column].ToString().Replace(',', '&');
                }
                dt.Rows.Add(datarow);
            }
            #endregion
            return dt;
        }

        /// <summary>
        /// create baseline
        /// </summary>
        /// <param name="topoType"></param>
        /// <param name="BaselinePath"></param>
        /// <returns></returns>
        private static DataTable CreateBaseline(string topoType,string BaselinePath)
        {
            // The returned table is never filled, and the callers ignore it; the baseline reaches
            // disk only through the three CSV files written below.
            DataTable DT_Result  = new DataTable();

            #region Get L3_Topo_B_DB            
            DataTable L3_Topo_DB = new DataTable();
            // Any type other than L3_VPN_Topo_Type takes the IPv4 and IPv6 export path.
            if (topoType != "L3_VPN_Topo_Type")
            {
                 L3_Topo_DB = DT_BaseLine_FromDB_IPV4_6(topoType);
            }
            else
            {
                 L3_Topo_DB = DT_BaseLine_FromDB_IPSec(topoType);
            }
            // For example topoType L3_Topo_Type writes
            // TestResultFolder\BaseLine\L3_Topo_Type_BaseLine_DB.csv; the folder path is joined
            // with a backslash.
            ParseCSV.SaveDataToCSV(L3_Topo_DB, TestResultFolder + @"\BaseLine\" + topoType + "_BaseLine_DB.csv");
            #endregion

            #region Get old baseline
            // The stored baseline is copied into the output folder, so the old, database and new
            // baselines can be compared side by side.
            DataTable L3_Topo_OldBaseline = ParseCSV.ParserCSV(BaselinePath);
            ParseCSV.SaveDataToCSV(L3_Topo_OldBaseline, TestResultFolder + @"\BaseLine\" + topoType + "_BaseLine_Old.csv");
            #endregion

            #region Create new Baseline 
            DataTable New_Baseline = new  DataTable();
            if (topoType == "L3_VPN_Topo_Type")
            {
                // The VPN append is keyed on LocalDeviceName, with NbrDeviceName as an extra key,
                // matching the columns built by MergeDataTable_DB.
                New_Baseline = MergeDataTable.AppendTwoTableByKeyNotEqual_OblyForVPN(L3_Topo_OldBaseline, "LocalDeviceName", L3_Topo_DB, "LocalDeviceName", "NbrDeviceName");
            }
            else
            {
                // For IPv4 and IPv6 the append is keyed on the name column, which holds the local
                // device name after the merges.
                New_Baseline = MergeDataTable.AppendTwoTableByKeyNotEqual(L3_Topo_OldBaseline, "name", L3_Topo_DB, "name");
            }                                
            // The new baseline is only written here; it is used in testing only once it is placed
            // at the configured BaseLine_* path.
            ParseCSV.SaveDataToCSV(New_Baseline, TestResultFolder + @"\BaseLine\" + topoType+"_BaseLine_New.csv");
            #endregion
            return DT_Result;

        }

        /// <summary>
        ///  run test,compare baseline and DB
        /// </summary>
        /// <param name="topoType"></param>
        /// <param name="BaselinePath"></param>
        /// <returns></returns>
        private static DataTable ExecuteL3Test(string topoType, string BaselinePath)
        {
            // As in CreateBaseline, the returned table stays empty; the results exist only as CSV
            // files under TestResultFolder\Execute.
            DataTable DT_Result = new DataTable();

            #region Get L3_Topo_B_DB
            
            DataTable L3_Topo_DB = new DataTable();
            // The export uses the same code as baseline generation, so the stored baseline and the
            // fresh export have matching columns.
            if (topoType != "L3_VPN_Topo_Type")
            {
                L3_Topo_DB = DT_BaseLine_FromDB_IPV4_6(topoType);
            }
            else
            {
                L3_Topo_DB = DT_BaseLine_FromDB_IPSec(topoType);
            }
            
            // The export is saved before the comparison, so the raw database side can still be
            // inspected if the comparison throws.
            ParseCSV.SaveDataToCSV(L3_Topo_DB, TestResultFolder + @"\Execute\" +  topoType + "_DB.csv");            
            #endregion

            #region Get  old Baseline                        
            DataTable L3_Topo_OldBaseline = ParseCSV.ParserCSV(BaselinePath);
            #endregion

            #region Compare

            // By how the results are saved below, index 0 holds added rows, 1 deleted rows and 2
            // updated rows.
            List<DataTable> list_Add_Del_Update = new List<DataTable>();
            if (topoType == "L3_VPN_Topo_Type")
            {              
                // VPN rows are matched on both device names and both interface names, but not on
                // LinkType.
                list_Add_Del_Update = MergeDataTable.CompareDataTable(L3_Topo_DB, L3_Topo_OldBaseline, new string[] { "LocalDeviceName", "LocalInterFace", "NbrDeviceName", "NbrInterFace" });
            }
            else
            {                
                // IPv4 and IPv6 rows are matched on uniName, localIntfName and name.
                list_Add_Del_Update = MergeDataTable.CompareDataTable(L3_Topo_DB, L3_Topo_OldBaseline, new string[] { "uniName","localIntfName", "name" });
            }

            // For IPv6 and IPSec the added and deleted rows are written as they are; IPv4 writes
            // them only after pairing below.
            if (topoType != "L3_Topo_Type")
            {
                ParseCSV.SaveDataToCSV(list_Add_Del_Update[0], TestResultFolder + @"\Execute\" + topoType + "_Add.csv");
                ParseCSV.SaveDataToCSV(list_Add_Del_Update[1], TestResultFolder + @"\Execute\" + topoType + "_Delete.csv");
            }
            // The updated rows are written for every type, before any IPv4 pairing.
            ParseCSV.SaveDataToCSV(list_Add_Del_Update[2], TestResultFolder + @"\Execute\" + topoType + "_Update.csv");

            // For IPv4, added and deleted rows are first paired by Compare_Add_Del, which moves
            // matched pairs into a third table before the add and delete files are written.
            if (topoType == "L3_Topo_Type")
            {
                DataTable dt_add = list_Add_Del_Update[0];
                DataTable dt_del = list_Add_Del_Update[1];
                // Compare_Add_Del removes rows from dt_add and dt_del in place, so these two
                // tables in list_Add_Del_Update change too.
                List<DataTable> list_Add_Del_Update_un = Compare_Add_Del(dt_add, dt_del);

                // For example this writes L3_Topo_Type_Add.csv, while the pairs go to
                // L3_Topo_TypeCompare_Add_Del.csv, which has no underscore before Compare.
                ParseCSV.SaveDataToCSV(list_Add_Del_Update_un[0], TestResultFolder + @"\Execute\" + topoType + "_Add.csv");
                ParseCSV.SaveDataToCSV(list_Add_Del_Update_un[1], TestResultFolder + @"\Execute\" + topoType + "_Delete.csv");
                ParseCSV.SaveDataToCSV(list_Add_Del_Update_un[2], TestResultFolder + @"\Execute\" + topoType + "Compare_Add_Del.csv");

            }
            #endregion
            return DT_Result;
        }

        /// <summary>
        /// Get add_delete data of L3 Topo
        /// </summary>
        /// <param name="DB_L3_Topo"></param>
        /// <param name="Baseline_L3_Topo"></param>
        private static void CompareDBAndBaseLine(string topoType,DataTable DB_L3_Topo, DataTable Baseline_L3_Topo)
        {            
            // Added rows are those in the export but not in the baseline; deleted rows are the
            // reverse.
            DataTable add = MergeDataTable.GetExcept(DB_L3_Topo, Baseline_L3_Topo);
            DataTable delete = MergeDataTable.GetExcept(Baseline_L3_Topo, DB_L3_Topo);
            DataTable change = new DataTable();

            // When both sides have rows, the change table is their union; otherwise it is
            // whichever side is non-empty.
            if (add.Rows.Count != 0 && delete.Rows.Count != 0)//有添加行且有删除行
            {
                change = MergeDataTable.GetUnion(add, delete);
            }
            else if (add.Rows.Count == 0)
            {
                change = delete;
            }
            else if (delete.Rows.Count == 0)
            {
                change = add;
            }            

            // The intersection is taken in both directions and joined, so rows found on both sides
            // end up in the no-change output.
            DataTable result1 = MergeDataTable.GetIntersection(DB_L3_Topo, Baseline_L3_Topo);
            DataTable result2 = MergeDataTable.GetIntersection(Baseline_L3_Topo, DB_L3_Topo);
            DataTable unchange = new DataTable();
            if (result1.Rows.Count != 0 && result2.Rows.Count != 0)
            {
                unchange = MergeDataTable.GetUnion(result1, result2);
            }
            else if (result1.Rows.Count == 0)
            {
                unchange = result2;
            }
            else if (delete.Rows.Count != 0)
            {
                unchange = result1;
            }            

            // Writes four CSVs named after topoType, for example L3_Topo_Type_Changed.csv.
            ParseCSV.SaveDataToCSV(add, TestResultFolder + @"\Execute\" + topoType + "_Add.csv");
            ParseCSV.SaveDataToCSV(delete, TestResultFolder + @"\Execute\" + topoType + "_Delete.csv");
            ParseCSV.SaveDataToCSV(change, TestResultFolder + @"\Execute\" + topoType + "_Changed.csv");
            ParseCSV.SaveDataToCSV(unchange, TestResultFolder + @"\Execute\" + topoType + "_NoChange.csv");
        }

        /// <summary>
        ///  Convert zone data in DT from GUID to name.
        /// </summary>
        /// <param name="SourceDT"></param>
        /// <param name="zoneDT"></param>
        /// <returns></returns>
        private static DataTable ConverZoneGUIDTOName(DataTable SourceDT,DataTable zoneDT)
        {

            // Works on a copy, so the source table keeps its zone IDs.
            DataTable DT_Result = SourceDT.Copy();
            for (int i =0;i< DT_Result.Rows.Count;i++)
            {
                // An empty zone value becomes Default Zone.
                if (DT_Result.Rows[i]["zone"].ToString()=="")
                {
                    DT_Result.Rows[i]["zone"] = "Default Zone";
                }
                else
                {
                    // The first zone whose _id matches is used; an ID with no matching zone is
                    // left unchanged.
                    foreach (DataRow rows in zoneDT.Rows)
                    {
                        if (DT_Result.Rows[i]["zone"].ToString() == rows["_id"].ToString())
                        {
                            DT_Result.Rows[i]["zone"] = rows["name"].ToString();
                            break;
                        }
                    }
                }
            }
            return DT_Result;

        }

        /// <summary>
        /// 专门比较L3TopoType对于Unnumber的添加和删除数据
        /// </summary>
        /// <param name="dt_add"></param>
        /// <param name="dt_del"></param>
        /// <returns></returns>
        private static List<DataTable> Compare_Add_Del(DataTable dt_add, DataTable dt_del) 
        {
            // Pairs added and deleted IPv4 rows that differ only in the first word of
            // localIntfName, removes the pairs from both inputs, and returns [remaining adds,
            // remaining deletes, pairs].
            List<DataTable> result = new List<DataTable>();

            // The pair table takes dt_del's columns, and rows are later copied into it by column
            // index, so dt_add must have the same column order.
            DataTable dt_add_del = dt_del.Clone();
            dt_add_del.Clear();


            List<string> list_delete_equal = new List<string>();
            List<string> list_delete_equal2 = new List<string>();
            
            // Every deleted row is compared with every added row, so one deleted row can pair with
            // several added rows.
            for (int j = 0; j < dt_del.Rows.Count; j++)
            {
                DataRow drd = dt_del.Rows[j];
                string rowTemp = string.Empty;

                // The key is the plain joined text of type, uniName, vrf, zone and linkType, with
                // no separator between the values.
                rowTemp = drd["type"].ToString() + drd["uniName"].ToString() + drd["vrf"].ToString() +
                          drd["zone"].ToString() + drd["linkType"].ToString();

                
                for (int i = 0; i < dt_add.Rows.Count; i++)
                {
                    DataRow dra = dt_add.Rows[i];
                    string rowTemp2 = string.Empty;


                    rowTemp2 = dra["type"].ToString() + dra["uniName"].ToString() + dra["vrf"].ToString() +
                              dra["zone"].ToString() + dra["linkType"].ToString();


                    // Both interface names need at least two space-separated words, and the second
                    // words must be equal; for example "Eth1 Loopback0" and "Eth2 Loopback0" pair,
                    // while "Loopback0" alone never pairs.
                    if (rowTemp == rowTemp2 && dra["localIntfName"].ToString().Split(' ').Length > 1
                        && drd["localIntfName"].ToString().Split(' ').Length > 1
                        && dra["localIntfName"].ToString().Split(' ')[1] ==
                        drd["localIntfName"].ToString().Split(' ')[1])
                    {
                        // Each recorded key also includes the full interface name, so later
                        // removal targets exactly the rows that were paired.
                        list_delete_equal.Add(rowTemp2 + dra["localIntfName"].ToString());
                        list_delete_equal2.Add(rowTemp + drd["localIntfName"].ToString());

                        // Each pair adds two rows: the added row first, then the deleted row.
                        DataRow dr1 = dt_add_del.NewRow();
                        DataRow dr2 = dt_add_del.NewRow();

                        for (int k = 0; k < dt_add_del.Columns.Count; k++)
                        {
                            dr1[k] = dra[k];
                            dr2[k] = drd[k];
                        }
                        // For one deleted row that matches two added rows, three different rows
                        // are written: the deleted row appears twice, once per pair.
                        dt_add_del.Rows.Add(dr1);
                        dt_add_del.Rows.Add(dr2);

                    }
                }
            }

            // Removes from dt_add each row whose joined key and interface name equals a recorded
            // key; dt_add is changed in place.
            foreach (string temp in list_delete_equal)
            {
                for (int i = 0; i < dt_add.Rows.Count; i++)
                {
                    DataRow dra = dt_add.Rows[i];
                    string rowTemp1 = string.Empty;

                    rowTemp1 = dra["type"].ToString() + dra["uniName"].ToString() + dra["vrf"].ToString() +
                           dra["zone"].ToString() + dra["linkType"].ToString() + dra["localIntfName"].ToString();
                    // The comparison adds localIntfName to the same five fields, which is the same
                    // text built in the pairing loop.
                    if (temp == rowTemp1)
                    {
                        dt_add.Rows.RemoveAt(i);
                    }
                }


            }
            // Removes paired rows from dt_del in place, using the deleted-side keys.
            foreach (string temp2 in list_delete_equal2)
            {
                for (int j = 0; j < dt_del.Rows.Count; j++)
                {
                    DataRow dra = dt_del.Rows[j];
                    string rowTemp1 = string.Empty;

                    rowTemp1 = dra["type"].ToString() + dra["uniName"].ToString() + dra["vrf"].ToString() +
                           dra["zone"].ToString() + dra["linkType"].ToString() + dra["localIntfName"].ToString();
                    if (temp2 == rowTemp1)
                    {
                        dt_del.Rows.RemoveAt(j);
                    }
                }

            }

            // The order of the three tables is what ExecuteL3Test depends on when it writes the
            // add, delete and pair files.
            result.Add(dt_add);
            result.Add(dt_del);
            result.Add(dt_add_del);
            return result;

        }

        /// <summary>
        /// IPV6添加P2P数据
        /// </summary>
        /// <param name="DT_Result"></param>
        /// <param name="L3_Topo"></param>
        /// <param name="Devices"></param>
        /// <returns></returns>
        private static DataTable AddP2P_IPV6(DataTable DT_Result, DataTable L3_Topo, DataTable Devices)
        {
            // Selects topology rows whose linkType is exactly P2P.
            DataRow[] drsP2P = L3_Topo.Select("linkType='P2P'");
            if (drsP2P.Length != 0)
            {
                foreach (DataRow row in drsP2P)
                {
                    // New rows get only uniName, linkType, localIntfName and name; every other
                    // column stays empty.
                    DataRow P2P = DT_Result.NewRow();
                    string DevNbr = row["nbrDevId"].ToString();

                    // The neighbour device name goes into uniName; Select(...)[0] throws
                    // IndexOutOfRangeException if no device has that ID.
                    P2P["uniName"] = Devices.Select("_id='" + DevNbr + "'")[0]["name"];
                    P2P["linkType"] = row["linkType"];
                    P2P["localIntfName"] = row["localIntfName"];
                    string DevLocal = row["localDevId"].ToString();
                    // The local device name goes into name, the same column used as the append key
                    // and a comparison key.
                    P2P["name"] = Devices.Select("_id='" + DevLocal + "'")[0]["name"];
                    DT_Result.Rows.Add(P2P);
                }
            }
            // Rows are added to the table passed in, which is also returned.
            return DT_Result;
        }
        #endregion
    }
}
