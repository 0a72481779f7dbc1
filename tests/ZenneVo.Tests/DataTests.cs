/*
 * Tests for the data layer, run against the provider that DataManager.Providers.Default hands out.
 * Each test first runs the Setup script, so it starts with an empty Items table and fresh
 * Items_List and Items_Save procedures. Save and List wrap the two procedures: Save passes typed
 * parameters and reads the new Id back from an output parameter. List feeds each returned row to a
 * factory that fills an ArrayList. The tests also check GO-separated scripts, how null parameter
 * values are stored and read back, missing-column handling and nested transactions.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Xunit;
using ZenneVo.Data;

namespace ZenneVo.Tests
{
	public class DataTests
	{
		const string Setup =
			"DROP TABLE IF EXISTS Items\r\nGO\r\n" +
			"CREATE TABLE Items (Id int, Name varchar(50), Price float, Made datetime, Code uniqueidentifier, Qty int, Active bit)\r\nGO\r\n" +
			"DROP PROCEDURE IF EXISTS Items_List\r\nGO\r\n" +
			"CREATE PROCEDURE Items_List @MinId int AS SELECT * FROM Items WHERE Id >= @MinId ORDER BY Id\r\nGO\r\n" +
			"DROP PROCEDURE IF EXISTS Items_Save\r\nGO\r\n" +
			"CREATE PROCEDURE Items_Save @Name varchar(50), @Price float, @Made datetime, @Code uniqueidentifier, @Qty int, @Id int OUTPUT AS " +
			"SELECT @Id = COALESCE(MAX(Id), 0) + 1 FROM Items; " +
			"INSERT INTO Items (Id, Name, Price, Made, Code, Qty, Active) VALUES (@Id, @Name, @Price, @Made, @Code, @Qty, 0)\r\nGO\r\n";

		static DataProvider Provider()
		{
			DataProvider provider = (DataProvider)DataManager.Providers.Default.GetNextInstance();
			provider.ExecuteNonQuery(Setup);
			return provider;
		}

		// The caller's factory: one row into one object array through the provider's record readers.
		class ItemFactory : IDataFactory
		{
			readonly DataProvider provider_;
			public ItemFactory(DataProvider provider) { provider_ = provider; }
			public void CreateItem(IList target, IDataRecord record)
			{
				// The array order is Id, Name, Price, Made, Code, Active, Qty, and the tests
				// compare against that order. Name, Active and Qty get explicit fallbacks ("none",
				// false, -7), which NullRulesOfParameterValues shows are returned when the stored
				// value is NULL.
				target.Add(new object[] {
					provider_.GetInt32(record, "Id"), provider_.GetString(record, "Name", "none"),
					provider_.GetDouble(record, "Price"), provider_.GetDateTime(record, "Made"),
					provider_.GetGuid(record, "Code"), provider_.GetBoolean(record, "Active", false),
					provider_.GetInt32(record, "Qty", -7) });
			}
		}

		static int Save(DataProvider provider, object name, object price, object made, object code, object qty, bool nameNullable = true)
		{
			Procedure save = new Procedure("Items_Save");
			save.Parameters.Add(new Parameter("Name", DbType.AnsiString, 50, nameNullable) { Value = name });
			save.Parameters.Add(new Parameter("Price", DbType.Double) { Value = price });
			save.Parameters.Add(new Parameter("Made", DbType.DateTime) { Value = made });
			save.Parameters.Add(new Parameter("Code", DbType.Guid) { Value = code });
			save.Parameters.Add(new Parameter("Qty", DbType.Int32, true) { Value = qty });
			save.Parameters.Add(new Parameter("Id", DbType.Int32, ParameterDirection.Output, 0, true));
			// Exactly one affected row is expected from the whole call, the INSERT, even though
			// the procedure also runs a SELECT that assigns @Id.
			Assert.Equal(1, provider.ExecuteNonQuery(save));
			return (int)save.Parameters.Find("Id").Value;
		}

		static ArrayList List(DataProvider provider, int minId, IDataFactory factory = null)
		{
			Procedure list = new Procedure("Items_List");
			list.Parameters.Add(new Parameter("MinId", DbType.Int32) { Value = minId });
			ArrayList items = new ArrayList();
			provider.Execute(list, factory ?? new ItemFactory(provider), items);
			return items;
		}

		[Fact]
		public void ProceduresStoreAndReturnRowsThroughTheFactory()
		{
			DataProvider provider = Provider();
			Guid code = Guid.NewGuid();
			DateTime made = new DateTime(2024, 5, 6, 7, 8, 9);
			Assert.Equal(1, Save(provider, "Widget", 2.5, made, code, 3));
			Assert.Equal(2, Save(provider, "Gadget", 4.0, made, Guid.NewGuid(), 1));

			ArrayList items = List(provider, 1);
			Assert.Equal(2, items.Count);
			Assert.Equal(new object[] { 1, "Widget", 2.5, made, code, false, 3 }, (object[])items[0]);
			Assert.Equal("Gadget", ((object[])List(provider, 2)[0])[1]);
		}

		[Fact]
		public void NullRulesOfParameterValues()
		{
			DataProvider provider = Provider();
			// An empty string, double.NaN, DateTime.MinValue, Guid.Empty and null are all passed
			// as values. The COUNT query at the end proves each of them is stored as NULL.
			Save(provider, "", double.NaN, DateTime.MinValue, Guid.Empty, null);
			// Passes a null Name with the parameter declared not nullable. The same COUNT query
			// shows this row's Name is NULL as well.
			Save(provider, null, double.NaN, DateTime.MinValue, Guid.Empty, null, false);
			object[] row = (object[])List(provider, 1)[0];
			// NULLs read back without a fallback come out as NaN, DateTime.MinValue and
			// Guid.Empty. Name falls back to "none" and Qty to -7. Active is false because the
			// procedure inserts 0.
			Assert.Equal(new object[] { 1, "none", double.NaN, DateTime.MinValue, Guid.Empty, false, -7 }, row);
			Assert.Equal("none", ((object[])List(provider, 2)[0])[1]);
			Assert.Equal(0, provider.ExecuteScalar("SELECT COUNT(*) FROM Items WHERE Name IS NOT NULL OR Price IS NOT NULL OR Made IS NOT NULL OR Code IS NOT NULL OR Qty IS NOT NULL"));
		}

		[Fact]
		public void RecordReadersTellMissingColumns()
		{
			DataProvider provider = Provider();
			Save(provider, "Widget", 1.0, DateTime.Now, Guid.NewGuid(), 1);
			// The ArgumentOutOfRangeException from a missing column must escape the factory and
			// come out of provider.Execute.
			Assert.Throws<ArgumentOutOfRangeException>(() => List(provider, 0, new MissingColumnFactory(provider)));
		}

		class MissingColumnFactory : IDataFactory
		{
			readonly DataProvider provider_;
			public MissingColumnFactory(DataProvider provider) { provider_ = provider; }
			public void CreateItem(IList target, IDataRecord record)
			{
				// With the last argument true, a missing column gives the fallback. Without it,
				// the next line throws.
				Assert.Equal("fallback", provider_.GetString(record, "Missing", "fallback", true));
				provider_.GetString(record, "Missing");
			}
		}

		[Fact]
		public void ScriptsRunEachGoBatch()
		{
			DataProvider provider = Provider();
			// Two GO batches, the second holding two statements, together report 3 inserted rows.
			Assert.Equal(3, provider.ExecuteNonQuery(
				"INSERT INTO Items (Id) VALUES (1)\r\nGO\r\nINSERT INTO Items (Id) VALUES (2); INSERT INTO Items (Id) VALUES (3)\r\nGO"));
			// ExecuteScalar over a script returns the value of the last batch: UPDATE sets Qty to
			// 1, 2 and 3, so SUM is 6.
			Assert.Equal(6, provider.ExecuteScalar("UPDATE Items SET Qty = Id\r\nGO\r\nSELECT SUM(Qty) FROM Items\r\nGO\r\n"));
			// AMIGO ends in GO but is not cut there. Only a GO on its own line separates batches,
			// so the query runs whole and returns the first Id, 1.
			Assert.Equal(1, provider.ExecuteScalar("SELECT Id AS AMIGO FROM Items ORDER BY AMIGO"));
		}

		[Fact]
		public void NestedTransactionsCommitOnceAndFailuresRollBack()
		{
			DataProvider provider = Provider();
			provider.BeginTransaction();
			provider.ExecuteNonQuery("INSERT INTO Items (Id) VALUES (1)");
			provider.BeginTransaction();
			provider.ExecuteNonQuery("INSERT INTO Items (Id) VALUES (2)");
			// The inner commit must not end the outer transaction. Only the outer
			// CommitTransaction makes both rows count, giving 2.
			provider.CommitTransaction();
			provider.CommitTransaction();
			Assert.Equal(2, provider.ExecuteScalar("SELECT COUNT(*) FROM Items"));

			provider.BeginTransaction();
			provider.ExecuteNonQuery("INSERT INTO Items (Id) VALUES (3)");
			// Inserting into a missing table throws inside the open transaction. The rollback that
			// follows must discard row 3, so the count stays at 2.
			Assert.Throws<SqlException>(() => provider.ExecuteNonQuery("INSERT INTO Missing (Id) VALUES (4)"));
			provider.RollbackTransaction();
			Assert.Equal(2, provider.ExecuteScalar("SELECT COUNT(*) FROM Items"));
		}
	}
}
