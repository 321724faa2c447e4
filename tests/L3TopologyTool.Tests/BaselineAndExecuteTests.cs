/*
 * Runs the built tool end to end against the sample network. Key 0 prepares the server data once,
 * and then key 1 generates baseline CSVs or key 2 compares the database with the sample baseline,
 * for each of ipv4, ipv6 and ipsec. Each test checks the exact lines of the CSV files the tool
 * writes under results/. PrepareThenRun leaves those files in its Workspace for the caller to read
 * and dispose.
 */
namespace L3TopologyTool.Tests;

public class BaselineAndExecuteTests
{
    /// <summary>
    /// This column row is expected at the top of each interface CSV; the VPN files use VpnHeader
    /// instead.
    /// </summary>
    private const string Header = "type,hsrp,uniName,vrf,zone,linkType,localIntfName,name";
    private const string VpnHeader = "LocalDeviceName,LocalInterFace,NbrDeviceName,NbrInterFace,LinkType";

    /// <summary>Prepares the sample network, then runs the key for each type.</summary>
    private static Workspace PrepareThenRun(string key, string finished)
    {
        var workspace = new Workspace();
        // Preparation runs only once, with ipv4, and is not repeated before the ipv6 and ipsec
        // runs of the key.
        workspace.Run("0", "ipv4");
        foreach (string type in new[] { "ipv4", "ipv6", "ipsec" })
        {
            Assert.Contains(finished, workspace.Run(key, type));
        }
        return workspace;
    }

    [Fact]
    public void BaselineAddsTheRowsOfNewDevicesForEachType()
    {
        using Workspace workspace = PrepareThenRun("1", "End Generate");

        // The new baseline is the sample baseline followed by one row for R3's Vlan 20, and the
        // old one is an unchanged copy of the sample.
        Assert.Equal(workspace.Lines("sample/baseline/L3_Topo_Type_BaseLine.csv").Append("LAN,10.0.2.1,10.0.2.0/24,blue&red,Default Zone,Broadcast,Vlan 20,R3"),
            workspace.Lines("results/BaseLine/L3_Topo_Type_BaseLine_New.csv"));
        Assert.Equal(workspace.Lines("sample/baseline/L3_Topo_Type_BaseLine.csv"), workspace.Lines("results/BaseLine/L3_Topo_Type_BaseLine_Old.csv"));
        Assert.Equal(new[]
        {
            Header,
            "LAN,,2001:db8:1::/64,,Default Zone,Broadcast,GigabitEthernet 0/2,R1",
            "LAN,,2001:db8:1::/64,,Default Zone,Broadcast,GigabitEthernet 0/2,R2",
            ",,R3,,,P2P,Serial 0/0,R1",
        }, workspace.Lines("results/BaseLine/Ipv6_L3_Topo_Type_BaseLine_DB.csv"));
        Assert.Equal(new[] { VpnHeader, "R1,Tunnel 1,R2,Tunnel 1,GRE", "R2,Tunnel 5,R3,Tunnel 5,IPSec", "R1,Tunnel 2,R3,Tunnel 1,IPSec" },
            workspace.Lines("results/BaseLine/L3_VPN_Topo_Type_BaseLine_New.csv"));
    }

    [Fact]
    public void ExecuteComparesTheDatabaseWithTheBaselineForEachType()
    {
        using Workspace workspace = PrepareThenRun("2", "End Execute");

        Assert.Equal(new[] { Header, "LAN,10.0.2.1,10.0.2.0/24,blue&red,Default Zone,Broadcast,Vlan 20,R3" }, workspace.Lines("results/Execute/L3_Topo_Type_Add.csv"));
        Assert.Equal(new[] { Header, "LAN,,10.0.9.0/24,,Core Zone,Broadcast,Vlan 90,R2" }, workspace.Lines("results/Execute/L3_Topo_Type_Delete.csv"));
        // Each update is a pair of rows for the same device and interface, here R2 Vlan 20, whose
        // vrf differs: blue&red, then red.
        Assert.Equal(new[]
        {
            Header,
            "LAN,10.0.2.1,10.0.2.0/24,blue&red,Default Zone,Broadcast,Vlan 20,R2",
            "LAN,10.0.2.1,10.0.2.0/24,red,Default Zone,Broadcast,Vlan 20,R2",
        }, workspace.Lines("results/Execute/L3_Topo_Type_Update.csv"));
        Assert.Equal(new[]
        {
            Header,
            "LAN,,10.0.1.0/24,,Core Zone,Broadcast,GigabitEthernet 0/1,R2",
            "LAN,,10.0.1.0/24,,Core Zone,Broadcast,FastEthernet 0/1,R2",
        }, workspace.Lines("results/Execute/L3_Topo_TypeCompare_Add_Del.csv"));
        Assert.Equal(new[] { Header, "LAN,,2001:db8:1::/64,,Default Zone,Broadcast,GigabitEthernet 0/2,R2", ",,R3,,,P2P,Serial 0/0,R1" },
            workspace.Lines("results/Execute/Ipv6_L3_Topo_Type_Add.csv"));
        Assert.Equal(new[] { VpnHeader, "R2,Tunnel 5,R3,Tunnel 5,IPSec" }, workspace.Lines("results/Execute/L3_VPN_Topo_Type_Delete.csv"));
        Assert.Equal(new[] { VpnHeader, "R1,Tunnel 1,R2,Tunnel 1,IPSec", "R1,Tunnel 1,R2,Tunnel 1,GRE" }, workspace.Lines("results/Execute/L3_VPN_Topo_Type_Update.csv"));
    }
}
