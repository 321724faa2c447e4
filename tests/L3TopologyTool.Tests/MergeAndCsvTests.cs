/*
 * Tests the table helpers directly on small in-memory DataTables. It covers an inner join on a
 * key, appending rows whose key the baseline lacks, a three-way compare into added, deleted and
 * changed rows, and a CSV write and read round trip.
 */
using System.Data;
using DraroMex.Common.Utility;

namespace L3TopologyTool.Tests;

public class MergeAndCsvTests
{
    /// <summary>
    /// Builds an all-string table from comma lists, so no cell in these tests can hold a comma.
    /// </summary>
    private static DataTable Table(string columns, params string[] rows)
    {
        var table = new DataTable();
        foreach (string column in columns.Split(','))
        {
            table.Columns.Add(column);
        }
        foreach (string row in rows)
        {
            table.Rows.Add(row.Split(','));
        }
        return table;
    }

    private static string[] Rows(DataTable table) =>
        table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)).ToArray();

    [Fact]
    public void MergeTwoTableJoinsEveryPairWithEqualKeys()
    {
        // m1 matches two right rows and gives two output rows, while m2 matches none and is
        // dropped. The output keeps the left columns, then the right ones, with both key columns
        // included.
        DataTable merged = MergeDataTable.MergeTwoTable(Table("_id,type", "m1,LAN", "m2,WAN", "m3,LAN"), "_id",
            Table("linkType,nbrDevId", "Broadcast,m1", "P2P,m3", "Broadcast,m1"), "nbrDevId");

        Assert.Equal(new[] { "_id", "type", "linkType", "nbrDevId" }, merged.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { "m1,LAN,Broadcast,m1", "m1,LAN,Broadcast,m1", "m3,LAN,P2P,m3" }, Rows(merged));
    }

    [Fact]
    public void AppendAddsTheDatabaseRowsOfNewDevicesOrDevicePairs()
    {
        DataTable db = Table("name,intf", "R1,Gi 0/1", "R2,Gi 0/1", "R2,Gi 0/2");
        // R1 is already in the baseline, so the database's R1 row is not added, but both R2 rows
        // are. A baseline with no columns yields just the database rows.
        Assert.Equal(new[] { "R1,Fa 0/1", "R2,Gi 0/1", "R2,Gi 0/2" }, Rows(MergeDataTable.AppendTwoTableByKeyNotEqual(Table("name,intf", "R1,Fa 0/1"), "name", db, "name")));
        Assert.Equal(Rows(db), Rows(MergeDataTable.AppendTwoTableByKeyNotEqual(new DataTable(), "name", db, "name")));

        DataTable vpn = Table("LocalDeviceName,NbrDeviceName", "R1,R2", "R1,R3");
        // The VPN variant keys on the device pair: R1,R2 already exists, so only R1,R3 is added.
        Assert.Equal(new[] { "R1,R2", "R1,R3" }, Rows(MergeDataTable.AppendTwoTableByKeyNotEqual_OblyForVPN(Table("LocalDeviceName,NbrDeviceName", "R1,R2"), "LocalDeviceName", vpn, "LocalDeviceName", "NbrDeviceName")));
    }

    [Fact]
    public void CompareDataTableGivesAddDeleteAndUpdatePairs()
    {
        // Rows match on name and intf although the tables order their columns differently. R1 is
        // equal and dropped, R3 is only on the left, R4 is only on the right, and R2 gives a left
        // row then a right row because vrf differs.
        List<DataTable> result = MergeDataTable.CompareDataTable(Table("name,intf,vrf", "R1,Gi 0/1,red", "R2,Gi 0/1,blue", "R3,Gi 0/1,red"),
            Table("vrf,intf,name", "red,Gi 0/1,R1", "red,Gi 0/1,R2", "red,Gi 0/1,R4"), new[] { "name", "intf" });

        Assert.Equal(new[] { "R3,Gi 0/1,red" }, Rows(result[0]));
        Assert.Equal(new[] { "red,Gi 0/1,R4" }, Rows(result[1]));
        Assert.Equal(new[] { "R2,Gi 0/1,blue", "R2,Gi 0/1,red" }, Rows(result[2]));
    }

    [Fact]
    public void CsvWrittenToABackslashPathReadsBackTheSame()
    {
        string dir = Directory.CreateTempSubdirectory("l3csv").FullName;
        DataTable table = Table("type,hsrp,name", "LAN,,R1", "P2P,10.0.0.1,R2");

        // The path uses backslashes; the File.Exists check below shows they map to folders here
        // and that BaseLine is created.
        ParseCSV.SaveDataToCSV(table, dir + @"\BaseLine\t.csv");
        DataTable read = ParseCSV.ParserCSV(dir + @"\BaseLine\t.csv");

        Assert.True(File.Exists(Path.Combine(dir, "BaseLine", "t.csv")));
        Assert.Equal(new[] { "type", "hsrp", "name" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(Rows(table), Rows(read));
        Directory.Delete(dir, true);
    }
}
