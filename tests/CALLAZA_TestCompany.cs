using System;
using System.IO;
using Npgsql;

namespace CALLAZA.Tests
{
	/// <summary>
	/// A fresh stand-in company database (from stubs/SAPbobsCOM/company.sql) and the add-on started on it as Main starts it.
	/// The server comes from the CALLAZA_TEST_PG setting.
	/// </summary>
	public class CALLAZA_TestCompany : IDisposable
	{
		private static readonly string callaza_i_sServer = Environment.GetEnvironmentVariable("CALLAZA_TEST_PG")
			?? throw new InvalidOperationException("Set CALLAZA_TEST_PG to the PostgreSQL server's connection string (see README).");
		private readonly string callaza_i_sDatabase = "callaza_t_" + Guid.NewGuid().ToString("N");
		private CALLAZA.BANKA.CALLAZA_AddOn callaza_i_clsAddOn;

		public CALLAZA_TestCompany()
		{
			using (NpgsqlConnection callaza_l_conn = new NpgsqlConnection(callaza_i_sServer + ";Database=postgres"))
			{
				callaza_l_conn.Open();
				new NpgsqlCommand("CREATE DATABASE \"" + callaza_i_sDatabase + "\"", callaza_l_conn).ExecuteNonQuery();
			}
			CALLAZA_p_ConnectionString = callaza_i_sServer + ";Database=" + callaza_i_sDatabase;
			CALLAZA_m_Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.sql")));
		}

		public string CALLAZA_p_ConnectionString { get; }

		/// <summary>The add-on, started on first use as Main starts it</summary>
		public CALLAZA.BANKA.CALLAZA_AddOn CALLAZA_p_AddOn
		{
			get { return callaza_i_clsAddOn ?? (callaza_i_clsAddOn = new CALLAZA.BANKA.CALLAZA_AddOn(CALLAZA_p_ConnectionString)); }
		}

		public CALLAZA.BANKA.CALLAZA_Bussiness CALLAZA_p_Bussiness
		{
			get { return (CALLAZA.BANKA.CALLAZA_Bussiness)CALLAZA_p_AddOn.CALLAZA_p_Bussiness; }
		}

		/// <summary>Runs setup SQL directly on the company database, with @p0, @p1... as parameters</summary>
		public void CALLAZA_m_Exec(string callaza_a_sSQL, params object[] callaza_a_oParams)
		{
			CALLAZA_m_Scalar(callaza_a_sSQL, callaza_a_oParams);
		}

		/// <summary>First value of a query run directly on the company database</summary>
		public object CALLAZA_m_Scalar(string callaza_a_sSQL, params object[] callaza_a_oParams)
		{
			using (NpgsqlConnection callaza_l_conn = new NpgsqlConnection(CALLAZA_p_ConnectionString))
			{
				callaza_l_conn.Open();
				NpgsqlCommand callaza_l_cmd = new NpgsqlCommand(callaza_a_sSQL, callaza_l_conn);
				for (int i = 0; i < callaza_a_oParams.Length; i++)
					callaza_l_cmd.Parameters.AddWithValue("p" + i, callaza_a_oParams[i]);
				return callaza_l_cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			if (callaza_i_clsAddOn != null)
				callaza_i_clsAddOn.CALLAZA_p_SboCompany.Disconnect();
			NpgsqlConnection.ClearAllPools();
			using (NpgsqlConnection callaza_l_conn = new NpgsqlConnection(callaza_i_sServer + ";Database=postgres"))
			{
				callaza_l_conn.Open();
				// Ends this role's sessions still on the database (add-ons a test did not close); DROP DATABASE waits for them
				// and stops autovacuum there itself, which WITH (FORCE) may not do without higher rights.
				new NpgsqlCommand("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @p0 AND usename = current_user AND pid <> pg_backend_pid()", callaza_l_conn)
					{ Parameters = { new NpgsqlParameter("p0", callaza_i_sDatabase) } }.ExecuteNonQuery();
				new NpgsqlCommand("DROP DATABASE IF EXISTS \"" + callaza_i_sDatabase + "\"", callaza_l_conn).ExecuteNonQuery();
			}
		}
	}
}
