// Stand-in for SAP Business One's DI API (SAPbobsCOM): the company service, its administration data
// ("OADM") and the series service ("NNM1", "ONNM", "NNM2"). Written from the call sites in this
// repository only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    public class CompanyService
    {
        private readonly Company callaza_i_company;

        internal CompanyService(Company company) { callaza_i_company = company; }

        /// <summary>Reads the one row of "OADM" (columns named as the AdminInfo properties).</summary>
        public AdminInfo GetAdminInfo()
        {
            List<Dictionary<string, object>> rows = callaza_i_company.Rows("SELECT * FROM \"OADM\" LIMIT 1");
            if (rows.Count == 0)
                throw callaza_i_company.Fail(Company.ErrNotFound, "The company has no administration data (OADM is empty)");
            Dictionary<string, object> r = rows[0];
            Func<string, string> s = c => { object v; return r.TryGetValue(c, out v) && v != null ? v.ToString() : ""; };
            return new AdminInfo
            {
                CompanyName = s("CompanyName"),
                Address = s("Address"),
                Country = s("Country"),
                AdditionalIdNumber = s("AdditionalIdNumber"),
                PhoneNumber1 = s("PhoneNumber1"),
                PrintingHeader = s("PrintingHeader"),
                AccountSegmentsSeparator = s("AccountSegmentsSeparator"),
                DisplayCurrencyontheRight = s("DisplayCurrencyontheRight") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO,
            };
        }

        public object GetBusinessService(ServiceTypes serviceCode)
        {
            if (serviceCode == ServiceTypes.SeriesService)
                return new SeriesService(callaza_i_company);
            // Any service other than SeriesService throws here and is recorded as the last error.
            // The DI API's GetBusinessService, by contrast, returns many other services for other
            // ServiceTypes.
            throw callaza_i_company.Fail(Company.ErrInvalid, "Service " + serviceCode + " is not available in this stand-in");
        }
    }

    /// <summary>The company's administration data (a copy of the "OADM" row).</summary>
    public class AdminInfo
    {
        /// <summary>
        /// This stub's AdminInfo carries only these few OADM fields and has no way back to the
        /// database. The DI API's AdminInfo has many more properties and is saved through
        /// CompanyService.UpdateAdminInfo.
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>Address lines separated by "\r".</summary>
        public string Address { get; set; }
        /// <summary>Country code ("OCRY"."Code").</summary>
        public string Country { get; set; }
        public string AdditionalIdNumber { get; set; }
        public string PhoneNumber1 { get; set; }
        public string PrintingHeader { get; set; }
        public string AccountSegmentsSeparator { get; set; }
        public BoYesNoEnum DisplayCurrencyontheRight { get; set; }
    }

    /// <summary>
    /// Document series. A series is a row of "NNM1" ("ObjectCode" = document type such as '46',
    /// "DocSubType" ('--' = none), "Series", "SeriesName"). The default of a document type is
    /// "ONNM"."DfltSeries"; a user's own default ("NNM2", by "UserSign") takes precedence. The current
    /// user is <see cref="Company.UserSignature"/>. Failures throw an Exception and are recorded as
    /// the company's last error.
    /// </summary>
    public class SeriesService
    {
        private const string SeriesColumns = "SELECT \"Series\", \"SeriesName\" FROM \"NNM1\" ";
        private readonly Company callaza_i_company;

        internal SeriesService(Company company) { callaza_i_company = company; }

        public object GetDataInterface(SeriesServiceDataInterfaces Interface)
        {
            switch (Interface)
            {
                case SeriesServiceDataInterfaces.ssdiSeriesParams: return new SeriesParams();
                case SeriesServiceDataInterfaces.ssdiDocumentTypeParams: return new DocumentTypeParams();
                case SeriesServiceDataInterfaces.ssdiSeriesCollection: return new SeriesCollection(new List<Series>());
                case SeriesServiceDataInterfaces.ssdiDocumentSeriesParams: return new DocumentSeriesParams();
                case SeriesServiceDataInterfaces.ssdiDocumentSeriesUserParams: return new DocumentSeriesUserParams();
            }
            throw callaza_i_company.Fail(Company.ErrInvalid, "Unknown data interface " + Interface);
        }

        public Series GetSeries(SeriesParams seriesParams)
        {
            List<Series> found = Read("WHERE \"Series\" = @p0", seriesParams.Series);
            if (found.Count == 0)
                throw callaza_i_company.Fail(Company.ErrNotFound, "Series " + seriesParams.Series + " not found");
            return found[0];
        }

        /// <summary>The current user's default series of the document type (NNM2, else ONNM).</summary>
        public Series GetDefaultSeries(DocumentTypeParams documentTypeParams)
        {
            string doc = documentTypeParams.Document ?? "", sub = Sub(documentTypeParams.DocumentSubType);
            object series = callaza_i_company.Scalar("SELECT \"Series\" FROM \"NNM2\" WHERE \"ObjectCode\" = @p0 AND \"DocSubType\" = @p1 AND \"UserSign\" = @p2",
                                doc, sub, callaza_i_company.UserSignature)
                            ?? callaza_i_company.Scalar("SELECT \"DfltSeries\" FROM \"ONNM\" WHERE \"ObjectCode\" = @p0 AND \"DocSubType\" = @p1", doc, sub);
            List<Series> found = series == null || series is DBNull ? new List<Series>() : Read("WHERE \"Series\" = @p0", Convert.ToInt32(series));
            if (found.Count == 0)
                throw callaza_i_company.Fail(Company.ErrNotFound, "No default series for document type '" + doc + "' (" + sub + ")");
            return found[0];
        }

        /// <summary>All series of the document type, by series number.</summary>
        public SeriesCollection GetDocumentSeries(DocumentTypeParams documentTypeParams)
        {
            return new SeriesCollection(Read("WHERE \"ObjectCode\" = @p0 AND \"DocSubType\" = @p1 ORDER BY \"Series\"",
                documentTypeParams.Document ?? "", Sub(documentTypeParams.DocumentSubType)));
        }

        public void SetDefaultSeriesForCurrentUser(DocumentSeriesParams documentSeriesParams)
        {
            SetForUser(documentSeriesParams.Document, documentSeriesParams.DocumentSubType, documentSeriesParams.Series, callaza_i_company.UserSignature);
        }

        public void SetDefaultSeriesForUser(DocumentSeriesUserParams documentSeriesUserParams)
        {
            SetForUser(documentSeriesUserParams.Document, documentSeriesUserParams.DocumentSubType, documentSeriesUserParams.Series, documentSeriesUserParams.User);
        }

        /// <summary>Makes the series the document type's default ("ONNM") and every user's ("NNM2" for each "OUSR" user).</summary>
        public void SetDefaultSeriesForAllUsers(DocumentSeriesParams documentSeriesParams)
        {
            string doc = documentSeriesParams.Document ?? "", sub = Sub(documentSeriesParams.DocumentSubType);
            CheckSeries(doc, sub, documentSeriesParams.Series);
            Run(() =>
            {
                callaza_i_company.Exec("INSERT INTO \"ONNM\" (\"ObjectCode\", \"DocSubType\", \"DfltSeries\") VALUES (@p0, @p1, @p2) " +
                    "ON CONFLICT (\"ObjectCode\", \"DocSubType\") DO UPDATE SET \"DfltSeries\" = EXCLUDED.\"DfltSeries\"", doc, sub, documentSeriesParams.Series);
                callaza_i_company.Exec("INSERT INTO \"NNM2\" (\"ObjectCode\", \"DocSubType\", \"UserSign\", \"Series\") SELECT @p0, @p1, \"USERID\", @p2 FROM \"OUSR\" " +
                    "ON CONFLICT (\"ObjectCode\", \"DocSubType\", \"UserSign\") DO UPDATE SET \"Series\" = EXCLUDED.\"Series\"", doc, sub, documentSeriesParams.Series);
            });
        }

        private void SetForUser(string doc, string sub, int series, int user)
        {
            doc = doc ?? "";
            sub = Sub(sub);
            CheckSeries(doc, sub, series);
            if (callaza_i_company.Scalar("SELECT 1 FROM \"OUSR\" WHERE \"USERID\" = @p0", user) == null)
                throw callaza_i_company.Fail(Company.ErrNotFound, "User " + user + " not found");
            Run(() => callaza_i_company.Exec("INSERT INTO \"NNM2\" (\"ObjectCode\", \"DocSubType\", \"UserSign\", \"Series\") VALUES (@p0, @p1, @p2, @p3) " +
                "ON CONFLICT (\"ObjectCode\", \"DocSubType\", \"UserSign\") DO UPDATE SET \"Series\" = EXCLUDED.\"Series\"", doc, sub, user, series));
        }

        private void CheckSeries(string doc, string sub, int series)
        {
            if (callaza_i_company.Scalar("SELECT 1 FROM \"NNM1\" WHERE \"Series\" = @p0 AND \"ObjectCode\" = @p1 AND \"DocSubType\" = @p2", series, doc, sub) == null)
                throw callaza_i_company.Fail(Company.ErrNotFound, "Series " + series + " is not a series of document type '" + doc + "' (" + sub + ")");
        }

        private void Run(Action body)
        {
            try { callaza_i_company.Atomic(body); }
            catch (Npgsql.NpgsqlException ex) { throw callaza_i_company.Fail(Company.ErrDatabase, ex.Message, ex); }
        }

        private static string Sub(string sub) { return string.IsNullOrEmpty(sub) ? "--" : sub; }

        private List<Series> Read(string where, params object[] args)
        {
            var list = new List<Series>();
            foreach (Dictionary<string, object> r in callaza_i_company.Rows(SeriesColumns + where, args))
                list.Add(new Series
                {
                    Series = Convert.ToInt32(r["Series"]),
                    Name = (string)r["SeriesName"] ?? "",
                });
            return list;
        }
    }

    /// <summary>
    /// Holds <see cref="Series"/>.Series (the series number): C# lets no class declare a member
    /// named as the class itself, so the property comes from here.
    /// </summary>
    public abstract class SeriesNumber
    {
        public int Series { get; set; }
    }

    /// <summary>A document series (a copy of its "NNM1" row); Series is the series number.</summary>
    public class Series : SeriesNumber
    {
        /// <summary>
        /// Only the series number and name are read here. The DI API's Series also carries
        /// numbering properties such as its prefix, initial number and next number.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// This collection offers only Count and enumeration. The DI API's SeriesCollection also has
    /// Item and Add.
    /// </summary>
    public class SeriesCollection : IEnumerable
    {
        private readonly List<Series> callaza_i_list;

        internal SeriesCollection(List<Series> list) { callaza_i_list = list; }

        public int Count { get { return callaza_i_list.Count; } }

        public IEnumerator GetEnumerator() { return callaza_i_list.GetEnumerator(); }
    }

    public class SeriesParams
    {
        public int Series { get; set; }
    }

    public class DocumentTypeParams
    {
        public string Document { get; set; } = "";
        public string DocumentSubType { get; set; } = "--";
    }

    public class DocumentSeriesParams
    {
        public string Document { get; set; } = "";
        public string DocumentSubType { get; set; } = "--";
        public int Series { get; set; }
    }

    public class DocumentSeriesUserParams
    {
        public string Document { get; set; } = "";
        public string DocumentSubType { get; set; } = "--";
        public int Series { get; set; }
        /// <summary>The user's key ("OUSR"."USERID").</summary>
        public int User { get; set; }
    }
}
