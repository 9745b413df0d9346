/*
 * Declares an internal class holding nothing but an empty constructor.
 */
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.Common;

using Mivotix.Data.Table;
using Mivotix.Trace;
using SqlClientEx;
using Mivotix.Dicom;

namespace Mivotix.Remoting{
	class SqlHisRecv {
		public SqlHisRecv() {}
	}
}
