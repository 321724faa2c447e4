using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace DraroMex.Common.Utility
{
    public static class CommonFileUtility
    {
        /// <summary>
        /// read the whole text file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadLog(string path)
        {
            return File.ReadAllText(LocalPath(path));
        }

        /// <summary>
        /// The tool builds paths with '\'; here it stands for the directory separator.
        /// </summary>
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    public static class RandomMethods
    {
        private static readonly Random Random = new Random();
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// random letters and digits
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Range(0, length).Select(i => Chars[Random.Next(Chars.Length)]).ToArray());
        }
    }

    public static class ParseCSV
    {
        /// <summary>
        /// write a header line of column names, then one line a row, values joined by ','
        /// </summary>
        /// <param name="table"></param>
        /// <param name="path"></param>
        public static void SaveDataToCSV(DataTable table, string path)
        {
            path = CommonFileUtility.LocalPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            List<string> lines = new List<string> { string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) };
            foreach (DataRow row in table.Rows)
            {
                lines.Add(string.Join(",", row.ItemArray.Select(v => v.ToString())));
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// read a CSV file written by SaveDataToCSV: the first line holds the columns
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static DataTable ParserCSV(string path)
        {
            DataTable table = new DataTable();
            string[] lines = File.ReadAllLines(CommonFileUtility.LocalPath(path));
            if (lines.Length == 0 || lines[0] == "")
            {
                return table;
            }
            foreach (string column in lines[0].Split(','))
            {
                table.Columns.Add(column);
            }
            foreach (string line in lines.Skip(1))
            {
                table.Rows.Add(line.Split(','));
            }
            return table;
        }
    }

    public static class MergeDataTable
    {
        #region Join and Append
        /// <summary>
        /// inner join: all left columns then all right columns, a row for each pair with equal keys
        /// </summary>
        public static DataTable MergeTwoTable(DataTable left, string leftKey, DataTable right, string rightKey)
        {
            DataTable result = left.Clone();
            foreach (DataColumn column in right.Columns)
            {
                result.Columns.Add(column.ColumnName, column.DataType);
            }
            foreach (DataRow leftRow in left.Rows)
            {
                foreach (DataRow rightRow in right.Rows)
                {
                    if (leftRow[leftKey].ToString() == rightRow[rightKey].ToString())
                    {
                        result.Rows.Add(leftRow.ItemArray.Concat(rightRow.ItemArray).ToArray());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// the old rows, then each db row whose dbKey value is in no old row's oldKey
        /// </summary>
        public static DataTable AppendTwoTableByKeyNotEqual(DataTable oldTable, string oldKey, DataTable dbTable, string dbKey)
        {
            return AppendNewRows(oldTable, dbTable, (o, d) => o[oldKey].ToString() == d[dbKey].ToString());
        }

        /// <summary>
        /// the old rows, then each db row whose pair of end devices is in no old row
        /// </summary>
        public static DataTable AppendTwoTableByKeyNotEqual_OblyForVPN(DataTable oldTable, string oldKey, DataTable dbTable, string dbKey, string dbKey2)
        {
            return AppendNewRows(oldTable, dbTable, (o, d) => o[oldKey].ToString() == d[dbKey].ToString() && o[dbKey2].ToString() == d[dbKey2].ToString());
        }

        private static DataTable AppendNewRows(DataTable oldTable, DataTable dbTable, Func<DataRow, DataRow, bool> same)
        {
            DataTable result = oldTable.Columns.Count == 0 ? dbTable.Clone() : oldTable.Copy();
            foreach (DataRow dbRow in dbTable.Rows)
            {
                if (!oldTable.Rows.Cast<DataRow>().Any(o => same(o, dbRow)))
                {
                    result.ImportRow(dbRow);
                }
            }
            return result;
        }
        #endregion

        #region Compare
        /// <summary>
        /// [add, delete, update]: db rows matching no baseline row by keys, baseline rows matching no
        /// db row, and each db row followed by the matching baseline row that differs from it
        /// </summary>
        public static List<DataTable> CompareDataTable(DataTable dbTable, DataTable baseline, string[] keys)
        {
            DataTable add = dbTable.Clone();
            DataTable delete = baseline.Clone();
            DataTable update = dbTable.Clone();
            List<string> columns = ColumnNames(dbTable);
            foreach (DataRow dbRow in dbTable.Rows)
            {
                List<DataRow> matches = baseline.Rows.Cast<DataRow>().Where(b => SameValues(dbRow, b, keys)).ToList();
                DataRow changed = matches.FirstOrDefault(b => !SameValues(dbRow, b, columns));
                if (matches.Count == 0)
                {
                    add.ImportRow(dbRow);
                }
                else if (changed != null)
                {
                    update.ImportRow(dbRow);
                    update.ImportRow(changed);
                }
            }
            foreach (DataRow baseRow in baseline.Rows)
            {
                if (!dbTable.Rows.Cast<DataRow>().Any(d => SameValues(d, baseRow, keys)))
                {
                    delete.ImportRow(baseRow);
                }
            }
            return new List<DataTable> { add, delete, update };
        }

        /// <summary>
        /// rows of a equal to no row of b
        /// </summary>
        public static DataTable GetExcept(DataTable a, DataTable b)
        {
            return Filter(a, b, false);
        }

        /// <summary>
        /// rows of a equal to a row of b
        /// </summary>
        public static DataTable GetIntersection(DataTable a, DataTable b)
        {
            return Filter(a, b, true);
        }

        /// <summary>
        /// the distinct rows of both
        /// </summary>
        public static DataTable GetUnion(DataTable a, DataTable b)
        {
            DataTable result = a.Clone();
            List<string> columns = ColumnNames(a);
            foreach (DataRow row in a.Rows.Cast<DataRow>().Concat(b.Rows.Cast<DataRow>()))
            {
                if (!result.Rows.Cast<DataRow>().Any(r => SameValues(r, row, columns)))
                {
                    result.ImportRow(row);
                }
            }
            return result;
        }

        private static DataTable Filter(DataTable a, DataTable b, bool inB)
        {
            DataTable result = a.Clone();
            List<string> columns = ColumnNames(a);
            foreach (DataRow row in a.Rows)
            {
                if (b.Rows.Cast<DataRow>().Any(r => SameValues(row, r, columns)) == inB)
                {
                    result.ImportRow(row);
                }
            }
            return result;
        }

        private static List<string> ColumnNames(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }

        /// <summary>
        /// values compare as text, columns by name
        /// </summary>
        private static bool SameValues(DataRow a, DataRow b, IEnumerable<string> columns)
        {
            return columns.All(c => a[c].ToString() == b[c].ToString());
        }
        #endregion
    }

    public static class HttpRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// post the body and return the response text, whatever its status
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static string SendHttpResponseWithForm(string url, string body, string contentType)
        {
            return Post(url, Content(body, contentType), null, null, null);
        }

        /// <summary>
        /// parse a JSON object
        /// </summary>
        public static JObject Jobject(string text)
        {
            return JObject.Parse(text);
        }

        internal static StringContent Content(string body, string contentType)
        {
            StringContent content = new StringContent(body, Encoding.UTF8);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            return content;
        }

        /// <summary>
        /// post with the bearer token and the tenant and domain GUIDs, where given
        /// </summary>
        internal static string Post(string url, HttpContent content, string token, string tenantGuid, string domainGuid)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            if (tenantGuid != null)
            {
                request.Headers.Add("TenantGuid", tenantGuid);
            }
            if (domainGuid != null)
            {
                request.Headers.Add("DomainGuid", domainGuid);
            }
            using (HttpResponseMessage response = Client.Send(request))
            using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
