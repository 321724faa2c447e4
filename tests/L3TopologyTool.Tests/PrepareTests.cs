/*
 * Drives key 0, the preparation job, against the stub server and its MongoDB. The tests check
 * printed messages and the records left in the NGSystem and AutoDomain databases. The first test
 * covers a new tenant and then a rerun. The second walks one Workspace through a failed login, a
 * failed share mapping, a map import and a discovery with an empty IP list.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace L3TopologyTool.Tests;

public class PrepareTests
{
    [Fact]
    public void PrepareCreatesTenantAndDomainRegistersFsAndBenchmarksTheNetwork()
    {
        // This password holds &, +, = and %. Workspace writes it into both the tool's config and
        // the server's account copy.
        using var workspace = new Workspace(password: "auto&t+e=st%1");
        workspace.Set("FSC_Port", "9096");
        string setting = "community='pub\"lic'\\x";
        File.WriteAllText(Path.Combine(workspace.Dir, "sample/share/NetworkSetting.txt"), setting);

        string first = workspace.Run("0", "ipv4");
        Assert.Contains("AutoTenant Doesn't exist，Create Tenant：AutoTenant", first);
        Assert.Contains("FSC added successfully！", first);
        Assert.Contains("FS Restarted successfully", first);
        Assert.Contains("Execute Discover Success!", first);
        Assert.Contains("Run Benchmark Success!", first);
        Assert.Contains("FSC=127.0.0.1:9096", workspace.Lines("sample/fs/FSConfig.ini"));
        Assert.Contains("FSName=AutoFS", workspace.Lines("sample/fs/FSConfig.ini"));
        var client = new MongoClient("mongodb://127.0.0.1:" + workspace.MongoPort);
        Assert.Equal(9096, client.GetDatabase("NGSystem").GetCollection<BsonDocument>("FSC").Find(new BsonDocument()).Single()["port"]);
        var domain = client.GetDatabase("AutoDomain");
        // The NetworkSetting text, with its quote and backslash, must be stored unchanged in the
        // info field.
        Assert.Equal(setting, domain.GetCollection<BsonDocument>("NetworkSetting").Find(new BsonDocument()).Single()["info"]);
        Assert.Equal(3, domain.GetCollection<BsonDocument>("Device").Find(new BsonDocument()).ToList().Count);

        // Run again: the tenant exists, so its domain is deleted and created again.
        string again = workspace.Run("0", "ipsec");
        Assert.Contains("AutoDomain Exist，Delete and Re-CreateAutoDomain", again);
        Assert.DoesNotContain("FSC added", again);
        Assert.Contains("Run Benchmark Success!", again);
    }

    [Fact]
    public void PrepareStopsAtLoginOrShareAndHandlesMapImportAndFailedDiscovery()
    {
        using var workspace = new Workspace();

        // Set changes only the tool's config, while the server keeps the account copied at start.
        // So login fails, and the run stops before tenant creation and without the exit prompt.
        workspace.Set("AutoPassword", "wrong");
        string login = workspace.Run("0", "ipv6");
        Assert.DoesNotContain("Create Tenant", login);
        Assert.DoesNotContain("Press any key", login);

        workspace.Set("AutoPassword", "autotest123");
        workspace.Set("RemoteFilePath", "no/such/share");
        Assert.Contains("Net use no/such/share Failed", workspace.Run("0", "ipv4"));

        workspace.Set("RemoteFilePath", "sample/share");
        workspace.Set("DataPrepareMode", "ImportMap");
        string import = workspace.Run("0", "ipv4");
        Assert.Contains("成功导入的map！:L3TopoMap", import);
        Assert.Contains("Run Benchmark Success!", import);

        workspace.Set("DataPrepareMode", "Discover");
        // An empty IP list makes discovery fail, yet the benchmark still runs.
        File.WriteAllText(Path.Combine(workspace.Dir, "sample/share/IPList.txt"), "");
        string discover = workspace.Run("0", "ipv4");
        Assert.Contains("AutoTenant Exist", discover);
        Assert.Contains("Execute Discover Failed!", discover);
        Assert.Contains("Run Benchmark Success!", discover);
    }
}
