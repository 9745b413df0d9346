/*
 * Reads and writes patient records and reaches a server-side RemoteObject for file, DICOM, print
 * and database work. SqlPatient turns PatientData objects into SQL through SqlBuilder. It runs
 * that SQL either directly on a SqlConnectionEx or through a RemoteClient. RemoteClient holds one
 * RemoteObject: a .NET Remoting proxy over an HTTP client channel when a URL is given, otherwise a
 * local instance. Calls that touch the database also pass the stored SqlConnect strings. Nearly
 * every RemoteClient call catches any exception, shows a modal error box and returns a sentinel
 * such as null, 0, -1 or false, so callers must check return values rather than catch exceptions.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using SqlClientEx;
using Mivotix.Data.Table;
using Mivotix.Dicom;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Scu;


namespace Mivotix.Remoting
{
    /// <summary>
    /// Maps the patient table to PatientData, using -1 for numeric fields and null for strings to
    /// mean "not set". Exactly one of the two backends is expected to be supplied, chosen by which
    /// constructor is used.
    /// </summary>
    public class SqlPatient
    {
        RemoteClient client;
        SqlConnectionEx conn;

        public SqlPatient(RemoteClient client)
        {
            this.client = client;
            this.conn = null;
        }
        public SqlPatient(SqlConnectionEx conn)
        {
            this.client = null;
            this.conn = conn;
        }
        /// <summary>
        /// Builds a SELECT of all columns, ANDing one equality condition per set filter field. A
        /// PatientRowId of -1 or a null PatientID/PatientName leaves that filter out, so a query
        /// with all three unset selects every row. For example, PatientID "123" with the other two
        /// unset gives a single WHERE condition on PatientID.
        /// </summary>
        public PatientData[] Select(PatientData query, string orderBy, int limit)
        {

            SqlBuilder sql = new SqlBuilder(Patient.TableName);

            sql.AddSelectAll();
            if (query.PatientRowId != -1)
            {
                sql.AddWhere("AND", Patient.PatientRowId, query.PatientRowId);
            }
            if (query.PatientID != null)
            {
                sql.AddWhere("AND", Patient.PatientID, query.PatientID);
            }
            if (query.PatientName != null)
            {
                sql.AddWhere("AND", Patient.PatientName, query.PatientName);
            }

            string sqlstr = sql.GetSelectSQL();
            // orderBy is appended after a single space and nothing else, so the caller must supply
            // the full clause text, including the ORDER BY keyword.
            if (orderBy != null && orderBy != "")
                sqlstr = sqlstr + " " + orderBy;

            return Select(sqlstr, limit);
        }
        /// <summary>
        /// Same as the three-argument Select but passes 0 as the limit; how 0 is treated is decided
        /// by ExecuteReaderEx.
        /// </summary>
        public PatientData[] Select(PatientData query, string orderBy)
        {
            return Select(query, orderBy, 0);
        }

        /// <summary>
        /// Runs a finished SQL string and converts every returned row into a PatientData. The
        /// direct connection is used only when there is no client and a connection exists; every
        /// other case goes through the client.
        /// </summary>
        public PatientData[] Select(string sqlstr, int limit)
        {
            try
            {
                SqlDataset data = null;
                if (this.client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    data = cmd.ExecuteReaderEx(limit);
                }
                else
                {
                    // If both backends are null, this call throws and is wrapped by the catch
                    // below. RemoteClient returns null after showing its own error box, and
                    // data.Count then throws, so a remote failure also ends here.
                    data = client.ExecuteReaderEx(sqlstr, limit);
                }
                // Zero rows gives null, not an empty array, so callers must null-check.
                if (data.Count == 0) return null;

                // Column values are read by index i, so row order matches the order returned by
                // the query, including any ORDER BY.
                PatientData[] array = new PatientData[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    array[i] = new PatientData();
                    array[i].PatientRowId = data.GetLong(Patient.PatientRowId, i);
                    array[i].Status = data.GetInt(Patient.Status, i);
                    array[i].Server = data.GetString(Patient.Server, i);
                    array[i].Storage = data.GetString(Patient.Storage, i);
                    array[i].PatientPath = data.GetString(Patient.PatientPath, i);
                    array[i].AccessDate = data.GetString(Patient.AccessDate, i);
                    array[i].InsertDate = data.GetString(Patient.InsertDate, i);
                    array[i].UpdateDate = data.GetString(Patient.UpdateDate, i);
                    array[i].PatientName = data.GetString(Patient.PatientName, i);
                    array[i].PatientID = data.GetString(Patient.PatientID, i);
                    array[i].PatientBirthDate = data.GetString(Patient.PatientBirthDate, i);
                    array[i].PatientSex = data.GetString(Patient.PatientSex, i);
                    array[i].PatientAge = data.GetString(Patient.PatientAge, i);
                    array[i].PatientWeight = data.GetString(Patient.PatientWeight, i);
                    array[i].PatientKanji = data.GetString(Patient.PatientKanji, i);
                    array[i].PatientKana = data.GetString(Patient.PatientKana, i);
                    array[i].PatientRoma = data.GetString(Patient.PatientRoma, i);
                    array[i].PatientComments = data.GetString(Patient.PatientComments, i);
                    array[i].InBed = data.GetInt(Patient.InBed, i);
                    array[i].InBedWard = data.GetString(Patient.InBedWard, i);
                    array[i].Reserved1 = data.GetString(Patient.Reserved1, i);
                    array[i].Reserved2 = data.GetString(Patient.Reserved2, i);
                    array[i].Reserved3 = data.GetString(Patient.Reserved3, i);
                    array[i].Reserved4 = data.GetString(Patient.Reserved4, i);
                    array[i].Reserved5 = data.GetString(Patient.Reserved5, i);
                }
                return array;
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception whose message is the SQL text immediately followed
                // by the original exception's full text. The original exception type is not kept,
                // so callers can only catch Exception.
                throw new Exception(sqlstr + e.ToString());
            }
        }
        /// <summary>
        /// Deletes exactly one patient row, chosen by PatientRowId; no other field of the query is
        /// used.
        /// </summary>
        public int Delete(PatientData query)
        {
            SqlBuilder sql = new SqlBuilder(Patient.TableName);

            // Row id 0 and the -1 "unset" marker return 0 before any SQL is built, so this method
            // never issues a DELETE without a row-id condition.
            if (query.PatientRowId == 0 || query.PatientRowId == -1)
            {
                return 0;
            }
            sql.AddWhere("AND", Patient.PatientRowId, query.PatientRowId);

            string sqlstr = sql.GetDeleteSQL();
            if (this.client == null && conn != null)
            {
                SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                return cmd.ExecuteNonQuery();
            }
            // On the remote path a communication failure returns -1, not an exception.
            return this.client.ExecuteNonQuery(sqlstr);
        }

        /// <summary>
        /// Updates the row matching data.PatientRowId, setting only the columns that DataCopy
        /// treats as set. Fields left null or -1 keep their stored values.
        /// </summary>
        public int Update(PatientData data)
        {
            string sqlstr = "";
            try
            {
                SqlBuilder sql = new SqlBuilder(Patient.TableName);

                // The WHERE condition is added before DataCopy, and PatientRowId is never copied
                // as a value, so the row id itself is never changed by an update.
                sql.AddWhere("AND", Patient.PatientRowId, data.PatientRowId);
                DataCopy(data, sql);
                sqlstr = sql.GetUpdateSQL();

                // The generated SQL is written to the console on every update.
                System.Console.WriteLine("sqlstr=" + sqlstr);
                int ret = 0;
                if (this.client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    ret = cmd.ExecuteNonQuery();
                }
                else
                {
                    ret = this.client.ExecuteNonQuery(sqlstr);
                }
                return ret;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());

                throw new Exception(sqlstr + e.ToString());
            }
        }
        /// <summary>
        /// Inserts a row holding only the fields DataCopy treats as set. Omitted columns get
        /// whatever the table assigns, and PatientRowId is never written by this method.
        /// </summary>
        public int Insert(PatientData data)
        {
            string sqlstr = "";
            try
            {
                SqlBuilder sql = new SqlBuilder(Patient.TableName);

                DataCopy(data, sql);

                sqlstr = sql.GetInsertSQL();
                System.Console.WriteLine("sqlstr=" + sqlstr);
                int ret = 0;
                if (this.client == null && conn != null)
                {
                    SqlCommandEx cmd = new SqlCommandEx(sqlstr, conn);
                    ret = cmd.ExecuteNonQuery();
                }
                else
                {
                    ret = this.client.ExecuteNonQuery(sqlstr);
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new Exception(sqlstr + e.ToString());
            }
        }
        /// <summary>
        /// Adds one column/value pair to sql for each set field. Status and InBed count as set when
        /// not -1; each string field counts as set when not null, so an empty string is still
        /// written. For example, Status -1, PatientName "A" and all other strings null adds only
        /// PatientName. PatientRowId is never added. The return value is always 0.
        /// </summary>
        public int DataCopy(PatientData data, SqlBuilder sql)
        {
            if (data.Status != -1) sql.AddValues(Patient.Status, data.Status);
            if (data.Server != null) sql.AddValues(Patient.Server, data.Server);
            if (data.Storage != null) sql.AddValues(Patient.Storage, data.Storage);
            if (data.PatientPath != null) sql.AddValues(Patient.PatientPath, data.PatientPath);
            if (data.AccessDate != null) sql.AddValues(Patient.AccessDate, data.AccessDate);
            if (data.InsertDate != null) sql.AddValues(Patient.InsertDate, data.InsertDate);
            if (data.UpdateDate != null) sql.AddValues(Patient.UpdateDate, data.UpdateDate);
            if (data.PatientName != null) sql.AddValues(Patient.PatientName, data.PatientName);
            if (data.PatientID != null) sql.AddValues(Patient.PatientID, data.PatientID);
            if (data.PatientBirthDate != null) sql.AddValues(Patient.PatientBirthDate, data.PatientBirthDate);
            if (data.PatientSex != null) sql.AddValues(Patient.PatientSex, data.PatientSex);
            if (data.PatientAge != null) sql.AddValues(Patient.PatientAge, data.PatientAge);
            if (data.PatientWeight != null) sql.AddValues(Patient.PatientWeight, data.PatientWeight);
            if (data.PatientComments != null) sql.AddValues(Patient.PatientComments, data.PatientComments);
            if (data.PatientKanji != null) sql.AddValues(Patient.PatientKanji, data.PatientKanji);
            if (data.PatientKana != null) sql.AddValues(Patient.PatientKana, data.PatientKana);
            if (data.PatientRoma != null) sql.AddValues(Patient.PatientRoma, data.PatientRoma);
            if (data.InBed != -1) sql.AddValues(Patient.InBed, data.InBed);
            if (data.InBedWard != null) sql.AddValues(Patient.InBedWard, data.InBedWard);
            if (data.Reserved1 != null) sql.AddValues(Patient.Reserved1, data.Reserved1);
            if (data.Reserved2 != null) sql.AddValues(Patient.Reserved2, data.Reserved2);
            if (data.Reserved3 != null) sql.AddValues(Patient.Reserved3, data.Reserved3);
            if (data.Reserved4 != null) sql.AddValues(Patient.Reserved4, data.Reserved4);
            if (data.Reserved5 != null) sql.AddValues(Patient.Reserved5, data.Reserved5);

            return 0;
        }
    }
    class SqlHisSend
    {
        public SqlHisSend()
        {
        }
    }
    /// <summary>
    /// Client-side wrapper around one RemoteObject. It supplies the stored connection strings to
    /// database calls and turns every failure into a message box plus a sentinel return value.
    /// </summary>
    public class RemoteClient
    {
        /// <summary>
        /// Set once in the constructor and used by every public method. It is either a remoting
        /// proxy or a local RemoteObject, depending on UseRemoting.
        /// </summary>
        private RemoteObject _remoteObject = null;
        const string ErrorCaption1 = "エラー";
        const string ErrorMessage1 = "通信エラーが発生しました。\r\nサーバーの保守作業中など一時的な可能性があります。";
        const string ErrorMessage2 = "画像ファイルの読み込みに失敗しました。";
        /// <summary>
        /// Connection strings passed unchanged to each remote call that reaches the database; this
        /// class never reads them itself.
        /// </summary>
        string[] SqlConnect;
        string UseRemoting = "";
        /// <summary>
        /// A non-null UseRemoting is the object URL handed to Activator.GetObject; null means run
        /// in-process with a new local RemoteObject.
        /// </summary>
        public RemoteClient(string[] SqlConnect, string UseRemoting)
        {
            this.SqlConnect = SqlConnect;
            this.UseRemoting = UseRemoting;
            {
                if (UseRemoting != null)
                {
                    // The HTTP client channel must be registered before the proxy is created so
                    // that calls on it have a channel to travel over.
                    RegisterChannelHttp();
                    // Activator.GetObject only builds a proxy for a well-known object and does not
                    // contact the server, so an unreachable server shows up at the first method
                    // call, inside that method's catch.
                    _remoteObject = (RemoteObject)Activator.GetObject(typeof(RemoteObject), UseRemoting);
                }
                else
                {
                    _remoteObject = new RemoteObject();
                }
            }
        }
        /// <summary>
        /// Registers an HTTP client channel that uses the binary formatter and allows up to 100
        /// connections per server. The loop returns early when a channel with the same name is
        /// already registered, because registering a duplicate name throws; this lets more than one
        /// RemoteClient be constructed. It always returns 0.
        /// </summary>
        private int RegisterChannelHttp()
        {
            ListDictionary properties = new ListDictionary();
            properties.Add("clientConnectionLimit", 100);
            HttpClientChannel channel = new HttpClientChannel(
                properties,
                new BinaryClientFormatterSinkProvider());

            foreach (IChannel item in ChannelServices.RegisteredChannels)
            {
                if (item.ChannelName.Equals(channel.ChannelName))
                    return 0;
            }
            ChannelServices.RegisterChannel(channel, false);
            return 0;
        }
        /// <summary>
        /// Same registration as the HTTP version but for a TCP client channel, with the same
        /// duplicate-name check and binary formatter; it also always returns 0.
        /// </summary>
        private int RegisterChannelTcp()
        {
            ListDictionary properties = new ListDictionary();
            properties.Add("clientConnectionLimit", 100);
            TcpClientChannel channel = new TcpClientChannel(
                properties,
                new BinaryClientFormatterSinkProvider());

            foreach (IChannel item in ChannelServices.RegisteredChannels)
            {
                if (item.ChannelName.Equals(channel.ChannelName))
                    return 0;
            }
            ChannelServices.RegisterChannel(channel, false);
            return 0;
        }
        /// <summary>
        /// Forwards a data-export log entry to the remote object; on failure it shows the error box
        /// and returns 0.
        /// </summary>
        public int DataTakeOutLog(string loginID, string Name, string PatientID, string AccNo, string msg)
        {
            try
            {
                return _remoteObject.DataTakeOutLog(loginID, Name, PatientID, AccNo, msg);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(DataTakeOutLog)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }

        }
        /// <summary>
        /// Returns the remote object's accession number for path and Max; 0 is returned after the
        /// error box on failure.
        /// </summary>
        public int GetAccessionNumber(string path, int Max)
        {
            try
            {
                return _remoteObject.GetAccessionNumber(path, Max);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(GetAccessionNumber)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }

        }
        /// <summary>
        /// Unlike the other wrappers, a failure here shows no message box and silently returns
        /// null.
        /// </summary>
        public ArrayList LoadLogData(int level, int LineMax)
        {
            try
            {
                return _remoteObject.LoadLogData(level, LineMax);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Lists remote files matching searchPattern under path; null after the error box on
        /// failure.
        /// </summary>
        public string[] GetFiles(string path, string searchPattern)
        {
            try
            {
                return _remoteObject.GetFiles(path, searchPattern);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(GetFiles)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns -1 on failure; the connection strings and Storage go to the remote call along
        /// with the study row id.
        /// </summary>
        public int DeleteStudy(string server, string Storage, long StudyRowId, bool IsComplete)
        {
            try
            {
                return _remoteObject.DeleteStudy(SqlConnect, Storage, StudyRowId, IsComplete);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(DeleteStudy)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }

        /// <summary>
        /// Returns one Hashtable per entry from the remote object, or null after the error box.
        /// </summary>
        public Hashtable[] LoadMultiFrameInfo(string server, string path)
        {
            try
            {
                return _remoteObject.LoadMultiFrameInfo(path);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadMultiFrameInfo)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// The connection strings are sent with the row id and paths so the remote side can look up
        /// the study; returns null on failure.
        /// </summary>
        public byte[] LoadDicomdir(string server, long StudyRowId, string studyPath, string dicomdir, string Storage)
        {
            try
            {
                return _remoteObject.LoadDicomdir(SqlConnect, StudyRowId, studyPath, dicomdir, Storage);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadDicomdir)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Loads a whole stored file, with compress passed to the remote call unchanged.
        /// </summary>
        public byte[] LoadStorage(string server, string path, string compress)
        {
            try
            {
                return _remoteObject.LoadStorage(path, compress);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadStorage)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads len bytes starting at offset pos through LoadFile rather than LoadStorage;
        /// failures show the same "(LoadStorage)" label as the other overload.
        /// </summary>
        public byte[] LoadStorage(string server, string path, long pos, int len)
        {
            try
            {
                return _remoteObject.LoadFile(path, pos, len);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadStorage)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Sends the raw DICOM bytes together with the storage configuration items and connection
        /// strings. false is returned only after a caught exception; otherwise the remote result is
        /// returned as is.
        /// </summary>
        public bool StoreDicomFile(CfgStorage cfgStorage, byte[] data, int FixPatientIDLength)
        {
            try
            {
                return _remoteObject.StoreDicomFile(SqlConnect, cfgStorage.items, data, FixPatientIDLength);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(StoreDicomFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// The only wrapper that adds the exception text to the error box, appended to the caption
        /// rather than the message.
        /// </summary>
        public byte[] LoadSystemFile(string path)
        {
            try
            {
                return _remoteObject.LoadFile(path);
            }
            catch (Exception e)
            {

                MessageBox.Show(ErrorMessage1 + "(LoadSystemFile)", ErrorCaption1 + e.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Same remote LoadFile call as LoadSystemFile and LoadReportFile; only the error label
        /// differs.
        /// </summary>
        public byte[] LoadFilmFile(string path)
        {
            try
            {
                return _remoteObject.LoadFile(path);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadFilmFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// SaveFilmFile, SaveSystemFile and SaveReportFile all call the same SaveFile and return -1
        /// on failure; they differ only in the label shown.
        /// </summary>
        public int SaveFilmFile(string path, byte[] data)
        {
            try
            {
                return _remoteObject.SaveFile(path, data);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(SaveFilmFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        public int SaveSystemFile(string path, byte[] data)
        {
            try
            {
                return _remoteObject.SaveFile(path, data);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(SaveSystemFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        public int SaveReportFile(string path, byte[] data)
        {
            try
            {
                return _remoteObject.SaveFile(path, data);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(SaveReportFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        /// <summary>
        /// Copies src to dst on the remote side; -1 after the error box on failure.
        /// </summary>
        public int CopyReportFile(string src, string dst)
        {
            try
            {
                return _remoteObject.CopyFile(src, dst);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(CopyReportFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        public byte[] LoadReportFile(string path)
        {
            try
            {
                return _remoteObject.LoadFile(path);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(LoadReportFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Runs a study query on the remote side and converts each returned Hashtable into a
        /// StudyData.
        /// </summary>
        public StudyData[] FindStudy(
            int SCPTYPE,
            string CalledHost,
            int CalledPort,
            string CalledAET,
            string CallingAET,
            int MaxPduLength,
            string PatientID,
            string PatientName,
            string AccessionNumber,
            DateTime fmDateTime,
            DateTime toDateTime)
        {
            try
            {
                Hashtable[] queryArray = _remoteObject.FindStudy(
                    SqlConnect,
                    SCPTYPE,
                    CalledHost,
                    CalledPort,
                    CalledAET,
                    CallingAET,
                    MaxPduLength,
                    PatientID,
                    PatientName,
                    AccessionNumber,
                    fmDateTime,
                    toDateTime);
                // A null result from the remote side is passed straight through, with no message
                // box.
                if (queryArray == null)
                    return null;
                StudyData[] resultArray = new StudyData[queryArray.Length];
                for (int i = 0; i < queryArray.Length; i++)
                {
                    resultArray[i] = new StudyData();
                    // These are unboxing casts, so each value must be boxed as exactly long, int
                    // or bool. A missing key or a different numeric type throws, which the catch
                    // turns into an error box and a null return for the whole result. String casts
                    // accept a missing key and yield null.
                    resultArray[i].StudyRowId = (long)queryArray[i]["StudyRowId"];
                    resultArray[i].PatientID = (string)queryArray[i]["PatientID"];
                    resultArray[i].AccessionNumber = (string)queryArray[i]["AccessionNumber"];
                    resultArray[i].StudyInstanceUID = (string)queryArray[i]["StudyInstanceUID"];
                    resultArray[i].StudyDescription = (string)queryArray[i]["StudyDescription"];
                    resultArray[i].StudyID = (string)queryArray[i]["StudyID"];
                    resultArray[i].StudyDate = (string)queryArray[i]["StudyDate"];
                    resultArray[i].StudyTime = (string)queryArray[i]["StudyTime"];
                    resultArray[i].Modality = (string)queryArray[i]["Modality"];
                    resultArray[i].ModalitiesInStudy = (string)queryArray[i]["ModalitiesInStudy"];
                    resultArray[i].NumberOfSeries = (int)queryArray[i]["NumberOfSeries"];
                    resultArray[i].NumberOfImage = (int)queryArray[i]["NumberOfImage"];
                    resultArray[i].PatientName = (string)queryArray[i]["PatientName"];
                    resultArray[i].PatientBirthDate = (string)queryArray[i]["PatientBirthDate"];
                    resultArray[i].PatientSex = (string)queryArray[i]["PatientSex"];
                    resultArray[i].IsLocalData = (bool)queryArray[i]["IsLocalData"];
                }
                return resultArray;
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(FindStudy)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as FindStudy for the series of one study; no connection strings are passed.
        /// A missing SeriesNumber, SeriesDescription or other string key gives null, while a
        /// missing NumberOfImage fails the whole call.
        /// </summary>
        public SeriesData[] FindSeries(int SCPTYPE, string CalledHost, int CalledPort, string CalledAET, string CallingAET, int MaxPduLength,
            string StudyInstanceUID)
        {
            try
            {
                Hashtable[] queryArray = _remoteObject.FindSeries(SCPTYPE, CalledHost, CalledPort, CalledAET, CallingAET, MaxPduLength, StudyInstanceUID);

                if (queryArray == null)
                    return null;
                SeriesData[] resultArray = new SeriesData[queryArray.Length];
                for (int i = 0; i < queryArray.Length; i++)
                {
                    resultArray[i] = new SeriesData();
                    resultArray[i].SeriesNumber = (string)queryArray[i]["SeriesNumber"];
                    resultArray[i].SeriesDescription = (string)queryArray[i]["SeriesDescription"];
                    resultArray[i].SeriesInstanceUID = (string)queryArray[i]["SeriesInstanceUID"];
                    resultArray[i].NumberOfImage = (int)queryArray[i]["NumberOfImage"];
                    resultArray[i].Modality = (string)queryArray[i]["Modality"];
                }
                return resultArray;
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(FindSeries)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Rebuilds a SqlDataset from the remote Hashtable. The keys "Count", "Colmuns" and
        /// "Values" must match the remote side's spelling exactly, and Count must be a boxed int.
        /// Any failure returns null after the error box.
        /// </summary>
        public SqlDataset ExecuteReaderEx(string sql, int limit)
        {
            try
            {
                SqlDataset data = new SqlDataset();
                Hashtable result = _remoteObject.ExecuteReaderEx(SqlConnect, sql, limit);
                data.Count = (int)result["Count"];
                data.Colmuns = (string[])result["Colmuns"];
                data.Values = (string[][])result["Values"];
                return data;
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(ExecuteReaderEx)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        /// <summary>
        /// Returns the remote affected-row result, or -1 after the error box; SqlPatient returns
        /// this value unchanged.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            try
            {
                return _remoteObject.ExecuteNonQuery(SqlConnect, sql);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(ExecuteNonQuery)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return -1;
            }
        }
        /// <summary>
        /// Returns 0 on failure, so callers cannot tell a failed call from a real result of 0.
        /// </summary>
        public long ExecuteScalarEx(string sql)
        {
            try
            {
                return _remoteObject.ExecuteScalarEx(SqlConnect, sql);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(ExecuteScalarEx)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }

        /// <summary>
        /// Forwards the tag changes for one image file; 0 after the error box on failure.
        /// </summary>
        public int DcmModifyFile(string server, string imageFilePath, DcmModifyTags tags)
        {
            try
            {
                return _remoteObject.DcmModifyFile(server, imageFilePath, tags);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(DcmModifyFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }
        /// <summary>
        /// Forwards a file deletion to the remote object; 0 after the error box on failure.
        /// </summary>
        public int DcmDeleteFile(string server, string imageFilePath)
        {
            try
            {
                return _remoteObject.DcmDeleteFile(server, imageFilePath);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(DcmDeleteFile)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }

        /// <summary>
        /// Returns the list of color map names from the remote object, or null after the error box.
        /// </summary>
        public string[] GetColorMapList()
        {
            try
            {
                return _remoteObject.GetColorMapList();
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(GetColorMapList)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw bytes of the named color map, or null after the error box.
        /// </summary>
        public byte[] GetColorMap(string RGB_FileName)
        {
            try
            {
                return _remoteObject.GetColorMap(RGB_FileName);
            }
            catch
            {
                MessageBox.Show(ErrorMessage1 + "(GetColorMap)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Serializes each image box Dataset to bytes and sends the printer and the byte arrays in
        /// one call. Null entries stay null, so data[i] always belongs to imageBoxArray[i] and
        /// empty boxes keep their position.
        /// </summary>
        public int DicomPrint(PrinterInfo printer, Dataset[] imageBoxArray)
        {
            try
            {
                byte[][] data = new byte[imageBoxArray.Length][];
                for (int i = 0; i < imageBoxArray.Length; i++)
                {
                    if (imageBoxArray[i] == null)
                        data[i] = null;
                    else
                        data[i] = imageBoxArray[i].ToByteArray();
                }

                return _remoteObject.DicomPrint(printer, data);

            }
            catch
            {
                // The error label here is "(PrintSCU)", not the method name, and 0 is returned on
                // failure.
                MessageBox.Show(ErrorMessage1 + "(PrintSCU)", ErrorCaption1, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }
    }
}
