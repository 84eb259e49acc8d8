// Stand-in for SAP Business One's DI API (SAPbobsCOM): the company, kept on a PostgreSQL database
// through one Npgsql connection. Written from the call sites in this repository only.
using System;
using System.Collections.Generic;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// The DI company. Every statement of every object made from it runs on one connection, opened
    /// on first use and kept until <see cref="Disconnect"/>. Between <see cref="StartTransaction"/>
    /// and <see cref="EndTransaction"/> all of them run inside that transaction; a failing
    /// statement is undone alone (savepoint), the transaction stays usable, as on SQL Server.
    /// Failures of metadata Add/Update, of queries and of services are kept for
    /// <see cref="GetLastError"/> (the last failure is kept until the next one).
    /// </summary>
    public class Company
    {
        // Error codes this stand-in reports through GetLastError.
        internal const int ErrDatabase = -1, ErrNotFound = -2, ErrExists = -3, ErrInvalid = -4;

        private readonly string callaza_i_sConnectionString;
        private NpgsqlConnection callaza_i_conn;
        private NpgsqlTransaction callaza_i_txUser;   // StartTransaction .. EndTransaction
        private NpgsqlTransaction callaza_i_txActive; // the user's or an internal one
        private int callaza_i_iSavepoint;
        private int callaza_i_iLastErrCode;
        private string callaza_i_sLastErrMsg = "";

        /// <param name="connectionString">Npgsql connection string of the company database.</param>
        public Company(string connectionString)
        {
            callaza_i_sConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>The signed-in user's key ("OUSR"."USERID"); the series defaults of the current user use it.</summary>
        public int UserSignature { get; set; } = 1;

        /// <summary>"OADM"."CompanyName" ("" when the row is missing).</summary>
        public string CompanyName
        {
            get { object v = Scalar("SELECT \"CompanyName\" FROM \"OADM\" LIMIT 1"); return v == null || v is DBNull ? "" : v.ToString(); }
        }

        public bool InTransaction { get { return callaza_i_txUser != null; } }

        public UserTables UserTables { get { return new UserTables(this); } }

        /// <summary>Recordset (BoRecordset), UserTablesMD (oUserTables), UserFieldsMD (oUserFields), UserObjectsMD (oUserObjectsMD).</summary>
        public object GetBusinessObject(BoObjectTypes objectType)
        {
            switch (objectType)
            {
                case BoObjectTypes.BoRecordset: return new Recordset(this);
                case BoObjectTypes.oUserTables: return new UserTablesMD(this);
                case BoObjectTypes.oUserFields: return new UserFieldsMD(this);
                case BoObjectTypes.oUserObjectsMD: return new UserObjectsMD(this);
            }
            SetError(ErrInvalid, "Business object " + objectType + " is not available in this stand-in");
            throw new NotSupportedException(callaza_i_sLastErrMsg);
        }

        public CompanyService GetCompanyService() { return new CompanyService(this); }

        public void StartTransaction()
        {
            if (callaza_i_txUser != null)
                throw Fail(ErrInvalid, "A transaction is already open");
            callaza_i_txUser = callaza_i_txActive = Connection.BeginTransaction();
        }

        public void EndTransaction(BoWfTransOpt endType)
        {
            if (callaza_i_txUser == null)
                throw Fail(ErrInvalid, "No transaction is open");
            NpgsqlTransaction tx = callaza_i_txUser;
            callaza_i_txUser = callaza_i_txActive = null;
            try
            {
                if (endType == BoWfTransOpt.wf_Commit) tx.Commit(); else tx.Rollback();
            }
            catch (NpgsqlException ex) { throw Fail(ErrDatabase, ex.Message); }
            finally { tx.Dispose(); }
        }

        public void GetLastError(out int errCode, out string errMsg)
        {
            errCode = callaza_i_iLastErrCode;
            errMsg = callaza_i_sLastErrMsg;
        }

        /// <summary>Rolls back an open transaction and closes the connection.</summary>
        public void Disconnect()
        {
            if (callaza_i_txUser != null)
            {
                try { callaza_i_txUser.Rollback(); } catch (Exception) { }
                callaza_i_txUser = callaza_i_txActive = null;
            }
            if (callaza_i_conn != null)
            {
                callaza_i_conn.Dispose();
                callaza_i_conn = null;
            }
        }

        #region Internals shared by the stand-in objects

        internal NpgsqlConnection Connection
        {
            get
            {
                if (callaza_i_conn == null)
                {
                    var conn = new NpgsqlConnection(callaza_i_sConnectionString);
                    conn.Open();
                    // Schema dbo holds the SQL Server catalogue stand-ins (sysobjects, OBJECT_ID, ...);
                    // user objects live in public (company.sql sets the same path for the database).
                    using (var cmd = new NpgsqlCommand("SET search_path = public, dbo", conn))
                        cmd.ExecuteNonQuery();
                    callaza_i_conn = conn;
                }
                return callaza_i_conn;
            }
        }

        internal void SetError(int code, string message)
        {
            callaza_i_iLastErrCode = code;
            callaza_i_sLastErrMsg = message ?? "";
        }

        internal Exception Fail(int code, string message, Exception inner = null)
        {
            SetError(code, message);
            return new Exception(message, inner);
        }

        /// <summary>A command on the company connection; arguments become @p0, @p1, ...</summary>
        internal NpgsqlCommand Command(string sql, params object[] args)
        {
            var cmd = new NpgsqlCommand(sql, Connection, callaza_i_txActive);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        internal int Exec(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args)) return cmd.ExecuteNonQuery();
        }

        internal object Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args)) return cmd.ExecuteScalar();
        }

        /// <summary>All rows of a query, each row a column-name → value map (DBNull becomes null).</summary>
        internal List<Dictionary<string, object>> Rows(string sql, params object[] args)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var cmd = Command(sql, args))
            using (var rd = cmd.ExecuteReader())
                while (rd.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < rd.FieldCount; i++)
                        row[rd.GetName(i)] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        /// <summary>
        /// Runs <paramref name="body"/> all-or-nothing: inside the user's transaction under a
        /// savepoint, otherwise in a transaction of its own (when <paramref name="ownTransaction"/>)
        /// or as it comes (autocommit).
        /// </summary>
        internal void Atomic(Action body, bool ownTransaction = true)
        {
            NpgsqlConnection conn = Connection;
            if (callaza_i_txActive != null)
            {
                string sp = "callaza_sp" + (++callaza_i_iSavepoint);
                callaza_i_txActive.Save(sp);
                try { body(); callaza_i_txActive.Release(sp); }
                catch (Exception) { callaza_i_txActive.Rollback(sp); throw; }
                finally { callaza_i_iSavepoint--; }
            }
            else if (ownTransaction)
            {
                callaza_i_txActive = conn.BeginTransaction();
                try { body(); callaza_i_txActive.Commit(); }
                catch (Exception) { callaza_i_txActive.Rollback(); throw; }
                finally { callaza_i_txActive.Dispose(); callaza_i_txActive = null; }
            }
            else
                body();
        }

        /// <summary>
        /// Runs a metadata change: 0 on success; otherwise the error is recorded and its code returned.
        /// The body reports rule violations by throwing <see cref="MetadataException"/>.
        /// </summary>
        internal int Metadata(Action body)
        {
            try
            {
                Atomic(body);
                return 0;
            }
            catch (MetadataException ex) { SetError(ex.Code, ex.Message); return ex.Code; }
            catch (NpgsqlException ex) { SetError(ErrDatabase, ex.Message); return ErrDatabase; }
            catch (Exception ex) { SetError(ErrInvalid, ex.Message); return ErrInvalid; }
        }

        /// <summary>
        /// The name an object of the given kind ("PROCEDURE", "FUNCTION", "VIEW", "INDEX") really has
        /// in schema public: exact match first, else a case-insensitive one (SQL Server's names are
        /// case-insensitive). <paramref name="kind"/> comes back as what the object is (a set-returning
        /// function asked for as PROCEDURE comes back as FUNCTION). Null when there is none.
        /// </summary>
        internal string ResolveObject(ref string kind, string name)
        {
            string sql;
            if (kind == "PROCEDURE" || kind == "FUNCTION")
                sql = "SELECT p.proname AS n, CASE p.prokind WHEN 'p' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS k FROM pg_proc p " +
                      "JOIN pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = 'public' AND p.prokind IN ('f','p') " +
                      "AND lower(p.proname) = lower(@p0) ORDER BY (p.proname = @p0) DESC, p.proname LIMIT 1";
            else
                sql = "SELECT c.relname AS n, CASE c.relkind WHEN 'm' THEN 'MATERIALIZED VIEW' WHEN 'v' THEN 'VIEW' ELSE 'INDEX' END AS k " +
                      "FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind IN " +
                      (kind == "INDEX" ? "('i','I')" : "('v','m')") +
                      " AND lower(c.relname) = lower(@p0) ORDER BY (c.relname = @p0) DESC, c.relname LIMIT 1";
            List<Dictionary<string, object>> rows = Rows(sql, name);
            if (rows.Count == 0) return null;
            kind = (string)rows[0]["k"];
            return (string)rows[0]["n"];
        }

        /// <summary>True when table "name" exists in schema public.</summary>
        internal bool TableExists(string name)
        {
            return Scalar("SELECT 1 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace " +
                          "WHERE n.nspname = 'public' AND c.relkind IN ('r','p') AND c.relname = @p0", name) != null;
        }

        internal static string QuoteIdent(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        internal static string QuoteLiteral(string text) { return "'" + text.Replace("'", "''") + "'"; }

        #endregion
    }

    /// <summary>A rule of a metadata Add/Update was broken; the code goes to GetLastError.</summary>
    internal class MetadataException : Exception
    {
        internal readonly int Code;
        internal MetadataException(int code, string message) : base(message) { Code = code; }
    }
}
