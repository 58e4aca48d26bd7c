/*
 * Tests the DataTable and dictionary-list extension methods against one small five-row table. They
 * cover filtering, sorting, paging with an out-of-range page, DBNull handling, lowercased
 * dictionary keys, and property mapping that ignores column-name case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace ZensaLix.SanCeng.Tests
{
    public class Person
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    public class ExpandTests
    {
        /// <summary>
        /// Eve's Age is DBNull, which drives the null cases: she drops out of the filter and maps
        /// to defaults.
        /// </summary>
        private static DataTable People()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("Ann", 30);
            table.Rows.Add("Bob", 20);
            table.Rows.Add("Cid", 40);
            table.Rows.Add("Dan", 25);
            table.Rows.Add("Eve", DBNull.Value);
            return table;
        }

        [Fact]
        public void WhereOrderByAndPages()
        {
            // Age >= 25 keeps Ann 30, Cid 40 and Dan 25, and Eve's DBNull fails the comparison;
            // descending order gives Cid, Ann, Dan.
            DataTable sorted = People().Where("Age >= 25").OrderBy("Age DESC");
            Assert.Equal(new[] { "Cid", "Ann", "Dan" }, sorted.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));

            int total;
            // Page 2 of size 2 over three rows holds only the third row, Dan, while total still
            // reports all 3 rows.
            List<Person> page = sorted.ToPageList<Person>(2, 2, out total);
            Assert.Equal(3, total);
            Assert.Equal("Dan", Assert.Single(page).Name);
            Assert.Equal(25, page[0].Age);

            // 超出范围的页返回第一页
            Assert.Equal(new[] { "Cid", "Ann" }, sorted.ToPageList<Person>(9, 2, out total).Select(p => p.Name));
        }

        [Fact]
        public void DictionariesAndList()
        {
            // Keys come out as lowercased column names and values as strings, so 20 becomes "20"
            // and DBNull becomes "".
            List<Dictionary<string, string>> list = People().ToListDictionary();
            Assert.Equal(5, list.Count);
            Assert.Equal("20", list[1]["age"]);
            Assert.Equal("", list[4]["age"]);

            // Converting back keeps the lowercase keys as column names, in column order.
            DataTable table = list.DictionaryToTable();
            Assert.Equal(new[] { "name", "age" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("Cid", table.Rows[2]["name"]);

            // Eve's DBNull Age leaves the int property at its default 0.
            List<Person> people = People().ToList<Person>();
            Assert.Equal(40, people[2].Age);
            Assert.Equal("Eve", people[4].Name);
            Assert.Equal(0, people[4].Age);

            // 列名大小写不同，或没有对应的属性
            DataTable other = new DataTable();
            other.Columns.Add("name");
            other.Columns.Add("Note");
            other.Rows.Add("Fay", "x");
            // "name" still fills Name despite its case, and "Note", having no matching property,
            // is ignored.
            Assert.Equal("Fay", Assert.Single(other.ToList<Person>()).Name);
        }
    }
}
