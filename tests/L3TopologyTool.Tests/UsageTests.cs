/*
 * Checks argument handling without a server. One argument or an unknown type prints usage, and
 * IPV4 in capitals still reaches the baseline job, which stops when the share path cannot be
 * mapped.
 */
namespace L3TopologyTool.Tests;

public class UsageTests
{
    [Fact]
    public void WrongArgumentsPrintUsageAndTheTypeIsCaseFree()
    {
        using var workspace = new Workspace(startServer: false);
        workspace.Set("RemoteFilePath", "no/such/share");

        // Too few arguments and an unknown type both print usage ending with the exit prompt.
        foreach (string[] args in new[] { new[] { "1" }, new[] { "1", "foo" } })
        {
            string usage = workspace.Run(args);
            Assert.Contains("L3TopologyTool.exe Key Type", usage);
            Assert.EndsWith("Press any key to Exist!", usage.TrimEnd());
        }

        // The baseline job is reached and stops at the failed share mapping.
        string baseline = workspace.Run("1", "IPV4");
        Assert.Contains("Start Generate IPV4 BaseLine......", baseline);
        Assert.Contains("Net useno/such/share Failed", baseline);
        Assert.DoesNotContain("Key Type", baseline);
        Assert.DoesNotContain("End Generate", baseline);
    }
}
