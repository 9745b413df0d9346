/*
 * Queries a remote DICOM node with C-FIND over a Study Root association, at study or series level.
 * Open creates the association and keeps it in _association. FindStudy and FindSeries each build
 * an identifier dataset, with match keys filled and return keys left empty, and hand it to Find.
 * Find sends one request and collects the identifiers from pending responses until a final status
 * arrives. Calls go Open, then any number of finds, then Close; without an open association Find
 * returns null, and an exception inside Find aborts and drops the association, so Open is needed
 * again.
 */
using System;
using System.Collections;
using Mivotix.Dicom.Data;

namespace Mivotix.Dicom.Scu
{
    /// <summary>
    /// C-FIND SCU（Study Root，STUDY/SERIES级别）
    /// </summary>
    public class FindSCU
    {
        /// <summary>
        /// Study Root Query/Retrieve FIND SOP class UID, proposed as the only abstract syntax at
        /// Open and sent as the affected SOP class in every request.
        /// </summary>
        private const string StudyRootFind = "1.2.840.10008.5.1.4.1.2.2.1";

        public string Host = "localhost";
        public int Port = 104;
        public string CalledAET = "";
        public string CallingAET = "";
        public int MaxPduLength = 16384;

        /// <summary>
        /// Null whenever no association is usable: before Open, after a failed Open, after an
        /// exception in Find, and after Close.
        /// </summary>
        private Association _association;

        /// <summary>
        /// SCPTYPE: 1=Mds/2=Cstore/3=Mfmv
        /// </summary>
        public FindSCU(int SCPTYPE)
        {
        }

        public bool Open()
        {
            _association = new Association();
            // On a failed open the field is reset to null so later finds return null instead of
            // using a half-open association.
            if (!_association.Open(Host, Port, CalledAET, CallingAET, MaxPduLength, StudyRootFind))
            {
                _association = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查级别的检索（StudyDate为 yyyyMMdd-yyyyMMdd 范围）。没有匹配或失败时返回null
        /// </summary>
        public Dataset[] FindStudy(string PatientID, string PatientName, string AccessionNumber, DateTime from, DateTime to)
        {
            Dataset keys = new Dataset();
            // 0x00080052 is Query/Retrieve Level; it selects STUDY matching here and SERIES in
            // FindSeries.
            keys.PutCS(0x00080052, "STUDY");
            keys.PutLO(Tag.PatientID, PatientID);
            keys.PutPN(Tag.PatientName, PatientName);
            keys.PutSH(Tag.AccessionNumber, AccessionNumber);
            // Builds a DICOM date range as two yyyyMMdd values joined by a hyphen; only the date
            // parts of from and to are used, the time of day is dropped.
            keys.PutDA(Tag.StudyDate, from.ToString("yyyyMMdd") + "-" + to.ToString("yyyyMMdd"));
            // Empty values are return keys: they ask the SCP to fill these attributes in each
            // match without restricting the match.
            keys.PutTM(Tag.StudyTime, "");
            keys.PutUI(Tag.StudyInstanceUID, "");
            keys.PutLO(Tag.StudyDescription, "");
            keys.PutSH(Tag.StudyID, "");
            keys.PutCS(Tag.Modality, "");
            keys.PutCS(Tag.ModalitiesInStudy, "");
            keys.PutIS(Tag.NumberOfStudyRelatedSeries, "");
            keys.PutIS(Tag.NumberOfStudyRelatedInstances, "");
            keys.PutDA(Tag.PatientBirthDate, "");
            keys.PutCS(Tag.PatientSex, "");
            return Find(keys);
        }

        /// <summary>
        /// 序列级别的检索
        /// </summary>
        public Dataset[] FindSeries(string StudyInstanceUID)
        {
            Dataset keys = new Dataset();
            keys.PutCS(0x00080052, "SERIES");
            keys.PutUI(Tag.StudyInstanceUID, StudyInstanceUID);
            keys.PutUI(Tag.SeriesInstanceUID, "");
            keys.PutIS(Tag.SeriesNumber, "");
            keys.PutLO(Tag.SeriesDescription, "");
            keys.PutCS(Tag.Modality, "");
            keys.PutIS(Tag.NumberOfSeriesRelatedInstances, "");
            return Find(keys);
        }

        /// <summary>
        /// 每个待定(FF00/FF01)应答的标识符为一个Dataset
        /// </summary>
        private Dataset[] Find(Dataset keys)
        {
            if (_association == null)
                return null;
            try
            {
                // Command set: 0x0002 affected SOP class, 0x0100 command field 0x0020 (C-FIND-RQ),
                // 0x0700 priority 0 (medium).
                Dataset rq = new Dataset();
                rq.PutUI(0x00000002, StudyRootFind);
                rq.PutUS(0x00000100, 0x0020);
                rq.PutUS(0x00000700, 0);
                _association.Send(StudyRootFind, rq, keys);
                ArrayList found = new ArrayList();
                while (true)
                {
                    Dataset data;
                    Dataset rsp = _association.Receive(out data);
                    // A response without a status reads as -1, which falls through to the failure
                    // branch below.
                    int status = rsp.GetInt(0x00000900, -1);
                    // FF00 and FF01 are the pending statuses; each one may carry one matching
                    // identifier, and a pending response without data adds nothing.
                    if (status == 0xFF00 || status == 0xFF01)
                    {
                        if (data != null)
                            found.Add(data);
                        continue;
                    }
                    // Any other non-zero final status discards the matches already collected and
                    // returns null.
                    if (status != 0)
                        return null;
                    break;
                }
                // Zero matches also yields null, so callers see the same result for no match and
                // for failure.
                return found.Count == 0 ? null : (Dataset[])found.ToArray(typeof(Dataset));
            }
            catch
            {
                // Any exception while sending or receiving aborts the association and clears it.
                _association.Abort();
                _association = null;
                return null;
            }
        }

        /// <summary>
        /// release为true时释放关联，否则中止
        /// </summary>
        public void Close(bool release)
        {
            if (_association == null)
                return;
            // true performs an orderly release; false aborts immediately. The field is cleared
            // either way.
            if (release)
                _association.Release();
            else
                _association.Abort();
            _association = null;
        }
    }
}
