/*
 * Tests the SQL text that SqlBuilder generates, and SqlConnectionEx with SqlCommandEx, on a fresh
 * SQLite file per test. The SqlColumn fields give each column a type, and the builder quotes and
 * checks values by that type. The last test checks that a failed open is written to the trace log.
 */
using System;
using System.Data;
using System.IO;
using Mivotix.Trace;
using SqlClientEx;
using Xunit;

public class SqlClientExTests
{
	static SqlColumn Id = new SqlColumn("Id", SqlDbType.BigInt, "");
	static SqlColumn Name = new SqlColumn("Name", SqlDbType.VarChar, "");
	static SqlColumn Num = new SqlColumn("Num", SqlDbType.Int, "");

	static SqlConnectionEx OpenDb()
	{
		// A GUID file name gives each test its own empty database.
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		SqlConnectionEx conn = new SqlConnectionEx(new string[] { "2", "Data Source=" + path });
		Assert.True(conn.Open());
		new SqlCommandEx("CREATE TABLE T (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name varchar(64) NOT NULL DEFAULT '', Num int NOT NULL DEFAULT 0)", conn).ExecuteNonQuery();
		return conn;
	}

	[Fact]
	public void BuilderMakesSelectInsertUpdateDelete()
	{
		SqlBuilder b = new SqlBuilder("T");
		b.AddSelectAll();
		// The first connector is dropped. Strings are quoted with apostrophes doubled, a % turns =
		// into LIKE, and numbers stay bare. Two values make BETWEEN, AddWhereIN makes IN, and each
		// clause is put in parentheses.
		b.AddWhere("AND", Name, "O'Hara");
		b.AddWhere("OR", Name, "%ar%");
		b.AddWhere("AND", Num, 5);
		b.AddWhere("AND", Name, "a", "b");
		b.AddWhere("AND", Num, "1", "9");
		b.AddWhereIN("AND", Id, "1,2");
		b.AddOrder(Name);
		b.AddOrder(Num);
		Assert.Equal("select * FROM T WHERE (Name='O''Hara') OR (Name LIKE '%ar%') AND (Num=5) AND (Name BETWEEN 'a' AND 'b') AND (Num BETWEEN 1 AND 9) AND (Id IN (1,2)) ORDER BY Name,Num", b.GetSelectSQL());

		SqlBuilder i = new SqlBuilder("T");
		// The length 4 truncates "it's long" to "it's" before the apostrophe is doubled.
		i.AddValues(Name, "it's long", 4);
		i.AddValues(Num, 7);
		Assert.Equal("INSERT INTO T ( Name,Num ) VALUES ( 'it''s',7 ) ", i.GetInsertSQL());

		SqlBuilder u = new SqlBuilder("T");
		u.AddValues(Name, "x");
		u.AddValues(Num, 3L);
		u.AddWhere("AND", Id, 2L);
		Assert.Equal("UPDATE T SET Name='x',Num=3 WHERE (Id=2)", u.GetUpdateSQL());

		SqlBuilder d = new SqlBuilder("T");
		d.AddWhere("AND", Id, 2);
		Assert.Equal("DELETE FROM T WHERE (Id=2)", d.GetDeleteSQL());

		// a number column takes only numbers, in every clause
		Assert.Throws<FormatException>(() => d.AddWhere("AND", Num, "five"));
		Assert.Throws<FormatException>(() => d.AddWhere("AND", Num, "1", "nine"));
		Assert.Throws<FormatException>(() => d.AddWhereIN("AND", Id, "1,two"));
		Assert.Throws<FormatException>(() => i.AddValues(Num, "seven"));
	}

	[Fact]
	public void SqliteRoundTripWithLimitAndTransactions()
	{
		SqlConnectionEx conn = OpenDb();
		for (int n = 1; n <= 3; n++)
		{
			SqlBuilder i = new SqlBuilder("T");
			i.AddValues(Name, "row" + n);
			i.AddValues(Num, n * 10);
			// ExecuteScalarEx returns the new row id: 1, 2 and then 3.
			Assert.Equal((long)n, new SqlCommandEx(i.GetInsertSQL(), conn).ExecuteScalarEx());
		}
		SqlBuilder s = new SqlBuilder("T");
		s.AddSelectAll();
		s.AddWhere("AND", Name, "row%");
		s.AddOrder(Num);
		SqlDataset all = new SqlCommandEx(s.GetSelectSQL(), conn).ExecuteReaderEx(0);
		Assert.Equal(3, all.Count);
		Assert.Equal("row2", all.GetString(Name, 1));
		Assert.Equal(30, all.GetInt(Num, 2));
		Assert.Equal(3L, all.GetLong(Id, 2));
		// A column absent from the result reads as null.
		Assert.Null(all.GetString(new SqlColumn("None", SqlDbType.Int, ""), 0));
		// A limit of 2 caps the row count, while 0 returns all rows.
		Assert.Equal(2, new SqlCommandEx(s.GetSelectSQL(), conn).ExecuteReaderEx(2).Count);

		conn.BeginTransaction();
		Assert.Equal(3, new SqlCommandEx("UPDATE T SET Num=0", conn).ExecuteNonQuery());
		conn.Rollback();
		// Values are read as strings; the rollback restored 30 for row 3.
		Assert.Equal("30", new SqlCommandEx("select Num FROM T WHERE (Id=3)", conn).ExecuteReaderEx(0).Values[0][0]);
		conn.BeginTransaction();
		new SqlCommandEx("DELETE FROM T WHERE (Id=3)", conn).ExecuteNonQuery();
		conn.Commit();
		Assert.Equal(2, new SqlCommandEx("select * FROM T", conn).ExecuteReaderEx(0).Count);
		// a failed begin or commit reaches the caller
		conn.BeginTransaction();
		Assert.ThrowsAny<Exception>(() => conn.BeginTransaction());
		conn.Commit();
		Assert.ThrowsAny<Exception>(() => conn.Commit());

		// NULL and REAL values read as null and as text
		new SqlCommandEx("CREATE TABLE R (A int, B real)", conn).ExecuteNonQuery();
		new SqlCommandEx("INSERT INTO R VALUES (NULL, 1.5)", conn).ExecuteNonQuery();
		// REAL is converted through ToString, so its text follows the current culture.
		Assert.Equal(new string[] { null, 1.5.ToString() }, new SqlCommandEx("select * FROM R", conn).ExecuteReaderEx(0).Values[0]);
		conn.Close();
	}

	[Fact]
	public void BadConnectionFailsAndIsLogged()
	{
		// FailIfMissing stops SQLite from creating the file, so Open returns false and logs the
		// error.
		SqlConnectionEx conn = new SqlConnectionEx(new string[] { "2", "Data Source=/nonexistent-dir/x/y.db;FailIfMissing=True" });
		Assert.False(conn.Open());
		string log = MivotixTrace.GetFilePath("ERROR");
		Assert.Contains("DATABASE OPEN ERROR", File.ReadAllText(log));
		MivotixTrace.LogError("trace-check-line");
		// The newest line of the ERROR log file ends with the text just logged.
		Assert.EndsWith("trace-check-line", File.ReadAllLines(log)[File.ReadAllLines(log).Length - 1]);
	}
}
