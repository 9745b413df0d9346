/*
 * Builds SQL text for the Image table through SqlBuilder and runs it either over a direct
 * SqlConnectionEx or through a RemoteClient, whichever the constructor supplied. One ImageData
 * object serves as both filter and payload: a numeric member of -1 or a string member of null
 * counts as unset and is left out of the statement. Select(ImageData) turns the set members into
 * AND conditions and hands the finished text to Select(string), which runs it and maps every
 * returned row into a new ImageData. Delete filters only on the three row ids. Update keys on
 * ImageRowId and relies on DataCopy to turn the set members into column assignments.
 */
using System;
using System.Text;
using Mivotix.Data.Table;
using SqlClientEx;

namespace Mivotix.Remoting
{
    //===================================================================
    /// <summary>
    /// This class will handle the raw SQL input/output for the 
    /// Image table
    /// </summary>
    public class SqlImage
    {
        /// <summary>
        /// Remote path, used for every statement whenever it is non-null, even if conn is also set,
        /// because each method tests client == null first.
        /// </summary>
        RemoteClient client;
        /// <summary>
        /// Direct connection, used only when client is null and this field is non-null.
        /// </summary>
        SqlConnectionEx conn;

        //===================================================================
        public SqlImage(RemoteClient client)
        {
            // Stores the remote client and nulls the connection, so each query method takes the
            // client branch.
            this.client = client;
            this.conn = null;
        }

        //===================================================================
        public SqlImage(SqlConnectionEx conn)
        {
            // Stores the connection and nulls the client, so every method runs its statements
            // through SqlCommandEx on this connection, provided conn itself is not null.
            this.client = null;
            this.conn = conn;
        }

        //===================================================================
        /// <summary>
        /// A function to retrive result according to the input
        /// </summary>
        /// <param name="query">input information that used to make SQL statement</param>
        /// <returns>result that fit the query</returns>
        public ImageData [] Select(ImageData query)
        {
            // The builder collects the select list and where conditions for Image.TableName.
            // Nothing reaches the database until Select(string) runs the text from GetSelectSQL.
            SqlBuilder sql = new SqlBuilder(Image.TableName);

            // Selects every column, because Select(string) reads each mapped column back by name,
            // including columns this method never filters on.
            sql.AddSelectAll();

            // Row ids, Status and FileSize use -1 as the unset marker, and all string members use
            // null. For example, ImageRowId -1, SeriesRowId 12 and StudyRowId -1 with every string
            // null yields a single condition on SeriesRowId with 12.
            if( query.ImageRowId != -1 )
            {
                // Every condition is joined with AND, so each set member narrows the result
                // further. If no member is set, no AddWhere call is made at all.
                sql.AddWhere( "AND" , Image.ImageRowId, query.ImageRowId);
            }

            if( query.SeriesRowId != -1 )
            {
                sql.AddWhere( "AND" , Image.SeriesRowId, query.SeriesRowId);
            }

            if( query.StudyRowId != -1 )
            {
                sql.AddWhere( "AND" , Image.StudyRowId, query.StudyRowId);
            }

            if( query.Status != -1 )
            {
                sql.AddWhere( "AND" , Image.Status, query.Status);
            }

            // Any non-null string, whatever its content, is passed to AddWhere as a condition.
            if( query.Archive != null )
            {
                sql.AddWhere( "AND" , Image.Archive, query.Archive);
            }

            if( query.Storage != null )
            {
                sql.AddWhere( "AND" , Image.Storage, query.Storage);
            }

            if( query.ImagePath != null )
            {
                sql.AddWhere( "AND" , Image.ImagePath, query.ImagePath);
            }

            if( query.FileSize != -1 )
            {
                sql.AddWhere( "AND" , Image.FileSize, query.FileSize);
            }

            // AccessDate, InsertDate and UpdateDate are string members, so they are tested for
            // null like the other text columns rather than for -1.
            if( query.AccessDate != null )
            {
                sql.AddWhere( "AND" , Image.AccessDate, query.AccessDate);
            }

            if( query.InsertDate != null )
            {
                sql.AddWhere( "AND" , Image.InsertDate, query.InsertDate);
            }

            if( query.UpdateDate != null )
            {
                sql.AddWhere( "AND" , Image.UpdateDate, query.UpdateDate);
            }

            if( query.TransferSyntaxUID != null )
            {
                sql.AddWhere( "AND" , Image.TransferSyntaxUID, query.TransferSyntaxUID);
            }

            if( query.ImageType != null )
            {
                sql.AddWhere( "AND" , Image.ImageType, query.ImageType);
            }

            if( query.SOPClassUID != null )
            {
                sql.AddWhere( "AND" , Image.SOPClassUID, query.SOPClassUID);
            }

            if( query.SOPInstanceUID != null )
            {
                sql.AddWhere( "AND" , Image.SOPInstanceUID, query.SOPInstanceUID);
            }

            if( query.AcquisitionDate != null )
            {
                sql.AddWhere( "AND" , Image.AcquisitionDate, query.AcquisitionDate);
            }

            if( query.AcquisitionTime != null )
            {
                sql.AddWhere( "AND" , Image.AcquisitionTime, query.AcquisitionTime);
            }

            if( query.AccessionNumber != null )
            {
                sql.AddWhere( "AND" , Image.AccessionNumber, query.AccessionNumber);
            }

            if( query.StudyInstanceUID != null )
            {
                sql.AddWhere( "AND" , Image.StudyInstanceUID, query.StudyInstanceUID);
            }

            if( query.SeriesInstanceUID != null )
            {
                sql.AddWhere( "AND" , Image.SeriesInstanceUID, query.SeriesInstanceUID);
            }

            if( query.StudyID != null )
            {
                sql.AddWhere( "AND" , Image.StudyID, query.StudyID);
            }

            if( query.SeriesNumber != null )
            {
                sql.AddWhere( "AND" , Image.SeriesNumber, query.SeriesNumber);
            }

            if( query.InstanceNumber != null )
            {
                sql.AddWhere( "AND" , Image.InstanceNumber, query.InstanceNumber);
            }

            if( query.ImagePosition != null )
            {
                sql.AddWhere( "AND" , Image.ImagePosition, query.ImagePosition);
            }

            if( query.ImageOrientation != null )
            {
                sql.AddWhere( "AND" , Image.ImageOrientation, query.ImageOrientation);
            }

            if( query.FrameOfReferenceUID != null )
            {
                sql.AddWhere( "AND" , Image.FrameOfReferenceUID, query.FrameOfReferenceUID);
            }

            // SamplesPerPixel, Rows, Columns and the members that follow are string members too,
            // so their filters follow the null rule, and Select(string) reads them back with
            // GetString.
            if( query.SamplesPerPixel != null )
            {
                sql.AddWhere( "AND" , Image.SamplesPerPixel, query.SamplesPerPixel);
            }

            if( query.PhotometricInterpretation != null )
            {
                sql.AddWhere( "AND" , Image.PhotometricInterpretation, query.PhotometricInterpretation);
            }

            if( query.PlanarConfiguration != null )
            {
                sql.AddWhere( "AND" , Image.PlanarConfiguration, query.PlanarConfiguration);
            }

            if( query.NumberOfFrames != null )
            {
                sql.AddWhere( "AND" , Image.NumberOfFrames, query.NumberOfFrames);
            }

            if( query.Rows != null )
            {
                sql.AddWhere( "AND" , Image.Rows, query.Rows);
            }

            if( query.Columns != null )
            {
                sql.AddWhere( "AND" , Image.Columns, query.Columns);
            }

            if( query.PixelSpacing != null )
            {
                sql.AddWhere( "AND" , Image.PixelSpacing, query.PixelSpacing);
            }

            if( query.BitsAllocated != null )
            {
                sql.AddWhere( "AND" , Image.BitsAllocated, query.BitsAllocated);
            }

            if( query.BitsStored != null )
            {
                sql.AddWhere( "AND" , Image.BitsStored, query.BitsStored);
            }

            if( query.WindowCenter != null )
            {
                sql.AddWhere( "AND" , Image.WindowCenter, query.WindowCenter);
            }

            if( query.WindowWidth != null )
            {
                sql.AddWhere( "AND" , Image.WindowWidth, query.WindowWidth);
            }

            if( query.RescaleIntercept != null )
            {
                sql.AddWhere( "AND" , Image.RescaleIntercept, query.RescaleIntercept);
            }

            if( query.RescaleSlope != null )
            {
                sql.AddWhere( "AND" , Image.RescaleSlope, query.RescaleSlope);
            }

            if( query.RescaleType != null )
            {
                sql.AddWhere( "AND" , Image.RescaleType, query.RescaleType);
            }

            if( query.SpecificCharacterSet != null )
            {
                sql.AddWhere( "AND" , Image.SpecificCharacterSet, query.SpecificCharacterSet);
            }

            if( query.InstanceCreationDate != null )
            {
                sql.AddWhere( "AND" , Image.InstanceCreationDate, query.InstanceCreationDate);
            }

            if( query.InstanceCreationTime != null )
            {
                sql.AddWhere( "AND" , Image.InstanceCreationTime, query.InstanceCreationTime);
            }

            if( query.InstanceCreatorUID != null )
            {
                sql.AddWhere( "AND" , Image.InstanceCreatorUID, query.InstanceCreatorUID);
            }

            if( query.ContentDate != null )
            {
                sql.AddWhere( "AND" , Image.ContentDate, query.ContentDate);
            }

            if( query.ContentTime != null )
            {
                sql.AddWhere( "AND" , Image.ContentTime, query.ContentTime);
            }

            if( query.ScanningSeq != null )
            {
                sql.AddWhere( "AND" , Image.ScanningSeq, query.ScanningSeq);
            }

            if( query.SeqVariant != null )
            {
                sql.AddWhere( "AND" , Image.SeqVariant, query.SeqVariant);
            }

            if( query.ScanOptions != null )
            {
                sql.AddWhere( "AND" , Image.ScanOptions, query.ScanOptions);
            }

            if( query.MRAcquisitionType != null )
            {
                sql.AddWhere( "AND" , Image.MRAcquisitionType, query.MRAcquisitionType);
            }

            if( query.SliceThickness != null )
            {
                sql.AddWhere( "AND" , Image.SliceThickness, query.SliceThickness);
            }

            if( query.EchoTime != null )
            {
                sql.AddWhere( "AND" , Image.EchoTime, query.EchoTime);
            }

            if( query.EchoNumber != null )
            {
                sql.AddWhere( "AND" , Image.EchoNumber, query.EchoNumber);
            }

            if( query.AcquisitionNumber != null )
            {
                sql.AddWhere( "AND" , Image.AcquisitionNumber, query.AcquisitionNumber);
            }

            if( query.TemporalPositionIdentifier != null )
            {
                sql.AddWhere( "AND" , Image.TemporalPositionIdentifier, query.TemporalPositionIdentifier);
            }

            if( query.NumberOfTemporalPositions != null )
            {
                sql.AddWhere( "AND" , Image.NumberOfTemporalPositions, query.NumberOfTemporalPositions);
            }

            if( query.PositionReferenceIndicator != null )
            {
                sql.AddWhere( "AND" , Image.PositionReferenceIndicator, query.PositionReferenceIndicator);
            }

            if( query.SliceLocation != null )
            {
                sql.AddWhere( "AND" , Image.SliceLocation, query.SliceLocation);
            }

            // ProtocolName, SeriesTime and General1 to General3 are read back by Select(string)
            // and written by DataCopy but are not among the filters here, so a value set in them
            // on the query object has no effect on this select.
            if( query.PixelAspectRatio != null )
            {
                sql.AddWhere( "AND" , Image.PixelAspectRatio, query.PixelAspectRatio);
            }
			// Delegates to the string overload so that execution, row mapping and error wrapping
			// happen in one place. A query that matches nothing yields null, not an empty array.
			return Select(sql.GetSelectSQL());

        }
        //===================================================================
        /// <summary>
        /// A function to retrive result according to the input SQL statement
        /// </summary>
        /// <param name="sqlstr">string of the SQL statement</param>
        /// <returns>result that fit the SQL statement</returns>
        public ImageData [] Select(string sqlstr)
        {
            // Execution and row mapping both sit inside the try, so any failure, including a
            // column lookup on ds, is rethrown with the SQL text attached.
            try
            {
                SqlDataset ds = null;

                // The direct connection is used only when there is no client. In every other case
                // the client branch runs.
                if (client == null && conn != null)
                {
                        SqlCommandEx mySqlCommand = new SqlCommandEx(sqlstr, conn);
                    // ExecuteReaderEx returns the result as an SqlDataset, which the loop below
                    // indexes by row number.
                    ds = mySqlCommand.ExecuteReaderEx(0);
                }
                else
                {

                    // The remote client takes the SQL text and the same second argument as the
                    // direct path, and both branches yield an SqlDataset for the mapping loop.
                    ds = client.ExecuteReaderEx(sqlstr, 0);
                }

                // Callers must check for null: zero rows gives null rather than an empty array,
                // while one or more rows gives an array of exactly ds.Count entries.
                if (ds.Count == 0)
                {
                    return null;
                }


                // One ImageData per row, in dataset order. For three rows, indexes 0 to 2 are
                // filled.
                ImageData [] result = new ImageData[ds.Count];

                for (int i = 0; i < ds.Count; i++)
                {
                    result[i] = new ImageData();

					// Each column is read by name from row i. The three row ids come back as long,
					// Status and FileSize as int, and every other column as string.
					result[i].ImageRowId = ds.GetLong(Image.ImageRowId, i);

					result[i].SeriesRowId = ds.GetLong(Image.SeriesRowId, i);

					result[i].StudyRowId = ds.GetLong(Image.StudyRowId, i);

					result[i].Status = ds.GetInt(Image.Status, i);

					result[i].Archive = ds.GetString(Image.Archive, i);

					result[i].Storage = ds.GetString(Image.Storage, i);

					result[i].ImagePath = ds.GetString(Image.ImagePath, i);

					result[i].FileSize = ds.GetInt(Image.FileSize, i);

					result[i].AccessDate = ds.GetString(Image.AccessDate, i);

					result[i].InsertDate = ds.GetString(Image.InsertDate, i);

					result[i].UpdateDate = ds.GetString(Image.UpdateDate, i);

					result[i].TransferSyntaxUID = ds.GetString(Image.TransferSyntaxUID, i);

					result[i].ImageType = ds.GetString(Image.ImageType, i);

					// ProtocolName and SeriesTime are filled here even though Select(ImageData)
					// does not filter on them.
					result[i].ProtocolName = ds.GetString(Image.ProtocolName, i);

					result[i].SeriesTime = ds.GetString(Image.SeriesTime, i);

					result[i].SOPClassUID = ds.GetString(Image.SOPClassUID, i);

					result[i].SOPInstanceUID = ds.GetString(Image.SOPInstanceUID, i);

					result[i].AcquisitionDate = ds.GetString(Image.AcquisitionDate, i);

					result[i].AcquisitionTime = ds.GetString(Image.AcquisitionTime, i);

					result[i].AccessionNumber = ds.GetString(Image.AccessionNumber, i);

					result[i].StudyInstanceUID = ds.GetString(Image.StudyInstanceUID, i);

					result[i].SeriesInstanceUID = ds.GetString(Image.SeriesInstanceUID, i);

					result[i].StudyID = ds.GetString(Image.StudyID, i);

					result[i].SeriesNumber = ds.GetString(Image.SeriesNumber, i);

					result[i].InstanceNumber = ds.GetString(Image.InstanceNumber, i);

					result[i].ImagePosition = ds.GetString(Image.ImagePosition, i);

					result[i].ImageOrientation = ds.GetString(Image.ImageOrientation, i);

					result[i].FrameOfReferenceUID = ds.GetString(Image.FrameOfReferenceUID, i);

					result[i].SamplesPerPixel = ds.GetString(Image.SamplesPerPixel, i);

					result[i].PhotometricInterpretation = ds.GetString(Image.PhotometricInterpretation, i);

					result[i].PlanarConfiguration = ds.GetString(Image.PlanarConfiguration, i);

					result[i].NumberOfFrames = ds.GetString(Image.NumberOfFrames, i);

					result[i].Rows = ds.GetString(Image.Rows, i);

					result[i].Columns = ds.GetString(Image.Columns, i);

					result[i].PixelSpacing = ds.GetString(Image.PixelSpacing, i);

					result[i].BitsAllocated = ds.GetString(Image.BitsAllocated, i);

					result[i].BitsStored = ds.GetString(Image.BitsStored, i);

					result[i].WindowCenter = ds.GetString(Image.WindowCenter, i);

					result[i].WindowWidth = ds.GetString(Image.WindowWidth, i);

					result[i].RescaleIntercept = ds.GetString(Image.RescaleIntercept, i);

					result[i].RescaleSlope = ds.GetString(Image.RescaleSlope, i);

					result[i].RescaleType = ds.GetString(Image.RescaleType, i);

					result[i].SpecificCharacterSet = ds.GetString(Image.SpecificCharacterSet, i);

					result[i].InstanceCreationDate = ds.GetString(Image.InstanceCreationDate, i);

					result[i].InstanceCreationTime = ds.GetString(Image.InstanceCreationTime, i);

					result[i].InstanceCreatorUID = ds.GetString(Image.InstanceCreatorUID, i);

					result[i].ContentDate = ds.GetString(Image.ContentDate, i);

					result[i].ContentTime = ds.GetString(Image.ContentTime, i);

					result[i].ScanningSeq = ds.GetString(Image.ScanningSeq, i);

					result[i].SeqVariant = ds.GetString(Image.SeqVariant, i);

					result[i].ScanOptions = ds.GetString(Image.ScanOptions, i);

					result[i].MRAcquisitionType = ds.GetString(Image.MRAcquisitionType, i);

					result[i].SliceThickness = ds.GetString(Image.SliceThickness, i);

					result[i].EchoTime = ds.GetString(Image.EchoTime, i);

					result[i].EchoNumber = ds.GetString(Image.EchoNumber, i);

					result[i].AcquisitionNumber = ds.GetString(Image.AcquisitionNumber, i);

					result[i].TemporalPositionIdentifier = ds.GetString(Image.TemporalPositionIdentifier, i);

					result[i].NumberOfTemporalPositions = ds.GetString(Image.NumberOfTemporalPositions, i);

					result[i].PositionReferenceIndicator = ds.GetString(Image.PositionReferenceIndicator, i);

					result[i].SliceLocation = ds.GetString(Image.SliceLocation, i);

					result[i].PixelAspectRatio = ds.GetString(Image.PixelAspectRatio, i);

					// General1 to General3 are copied back like the other text columns, but they
					// are not used as filters.
					result[i].General1 = ds.GetString(Image.General1, i);

					result[i].General2 = ds.GetString(Image.General2, i);

					result[i].General3 = ds.GetString(Image.General3, i);

                }
                // Returns the filled array. Each element was created by this loop, not reused.
                return result;
            }
            catch (Exception ex)
            {
                // The new exception's message is the SQL text immediately followed by the full
                // text of the original exception, with no separator. The original is not passed as
                // InnerException, so callers see only System.Exception here.
                throw new Exception(sqlstr + ex.ToString());
            }
        }

        //===================================================================
        /// <summary>
        /// A function to delete the records fit the input data
        /// </summary>
        /// <param name="query">input information that used to make SQL statement</param>
        /// <returns>number of records affected</returns>
        public int Delete(ImageData query)
        {
            // The builder is created before the guard, but nothing is added to it when the guard
            // returns.
            SqlBuilder sql = new SqlBuilder(Image.TableName);
            // Guard: when none of the three row ids is set, nothing is deleted and 0 is returned
            // without touching the database, so an all -1 query never becomes a delete without
            // conditions. All other members of the query are ignored by this method.
            if (query.ImageRowId == -1 && query.SeriesRowId == -1 && query.StudyRowId == -1) return 0;

            if( query.ImageRowId != -1 )
            {
                // Set ids are joined with AND, so ImageRowId 7 with SeriesRowId 3 removes the row
                // only if both match. SeriesRowId 3 alone removes every row that has that
                // SeriesRowId.
                sql.AddWhere( "AND" , Image.ImageRowId, query.ImageRowId);
            }

            if( query.SeriesRowId != -1 )
            {
                sql.AddWhere( "AND" , Image.SeriesRowId, query.SeriesRowId);
            }

            if( query.StudyRowId != -1 )
            {
                sql.AddWhere( "AND" , Image.StudyRowId, query.StudyRowId);
            }


            string sqlstr;
            // GetDeleteSQL turns the builder's conditions into the delete text. No AddValues calls
            // are made in this method.
            sqlstr = sql.GetDeleteSQL();
            // Same choice as Select(string): the direct connection is used only when there is no
            // client.
            if (client == null && conn != null)
            {
                SqlCommandEx mySqlCommand = new SqlCommandEx(sqlstr, conn);
                // No try block surrounds execution here, so database errors reach the caller
                // unchanged and without the SQL text.
                return mySqlCommand.ExecuteNonQuery();
            }
            else
            {

                // Returns the affected-row count reported by the client.
                return client.ExecuteNonQuery(sqlstr);
            }
        }

        //===================================================================
        /// <summary>
        /// A function to update the records fit the input data
        /// </summary>
        /// <param name="data">input information that used to make SQL statement</param>
        /// <returns>number of records affected</returns>
		public int Update(ImageData data)
		{
            // Declared outside the try and started as an empty string so the catch block can
            // include whatever SQL was built. If the failure happens before GetUpdateSQL, the
            // message holds only the exception text.
            string sqlstr = "";
            try
            {
			SqlBuilder sql = new SqlBuilder(Image.TableName);
			
                // The update is keyed only on ImageRowId, and this condition is added whatever its
                // value, -1 included, so callers must pass the id of the row to change.
                sql.AddWhere("AND", Image.ImageRowId, data.ImageRowId);
			// DataCopy adds a column assignment for each set member. The three row ids are never
			// among them, so this method does not change ImageRowId, SeriesRowId or StudyRowId.
			DataCopy(data, sql);
			// The text is built only after both the condition and the values are in the builder,
			// and it is kept in sqlstr for the error path.
			sqlstr = sql.GetUpdateSQL();
            int result = 0;

            // Same client-first choice as the other methods.
            if (client == null && conn != null)
            {

                SqlCommandEx mySqlCommand = new SqlCommandEx(sqlstr, conn);
				 // result is the affected-row count, which is 0 when no row has the given
				 // ImageRowId.
				 result = mySqlCommand.ExecuteNonQuery();
            }
            else
            {

				 result = client.ExecuteNonQuery(sqlstr);
            }
			return result;
             }
            catch (Exception ex)
            {
                // The full exception is written to the console before it is wrapped, so it appears
                // there even if the caller discards the rethrown one.
                Console.WriteLine(ex.ToString());
                // Wrapped the same way as in Select(string): the SQL text directly followed by the
                // original exception text.
                throw new Exception(sqlstr + ex.ToString());
            }
		}


        //===================================================================
        public int DataCopy(ImageData data , SqlBuilder sql)
        {
            // Fills the builder's value list using the same unset markers as Select: -1 for Status
            // and FileSize, null for strings. Only set members are assigned, so an update leaves
            // every other column as it was. For example, a data object with only ImagePath set
            // changes just that column.
            if( data.Status != -1 )
            {
                sql.AddValues( Image.Status, data.Status );
            }

            if( data.Archive != null )
            {
                sql.AddValues( Image.Archive, data.Archive );
            }

            if( data.Storage != null )
            {
                sql.AddValues( Image.Storage, data.Storage );
            }

            if( data.ImagePath != null )
            {
                sql.AddValues( Image.ImagePath, data.ImagePath );
            }

            // Any FileSize other than -1, including 0, is assigned.
            if( data.FileSize != -1 )
            {
                sql.AddValues( Image.FileSize, data.FileSize );
            }

            if( data.AccessDate != null )
            {
                sql.AddValues( Image.AccessDate, data.AccessDate );
            }

            if( data.InsertDate != null )
            {
                sql.AddValues( Image.InsertDate, data.InsertDate );
            }

            if( data.UpdateDate != null )
            {
                sql.AddValues( Image.UpdateDate, data.UpdateDate );
            }

            if( data.TransferSyntaxUID != null )
            {
                sql.AddValues( Image.TransferSyntaxUID, data.TransferSyntaxUID );
            }

            if( data.ImageType != null )
            {
                sql.AddValues( Image.ImageType, data.ImageType );
            }

            // ProtocolName and SeriesTime are written here even though Select(ImageData) does not
            // filter on them.
            if( data.ProtocolName != null )
            {
                sql.AddValues( Image.ProtocolName, data.ProtocolName );
            }

            if( data.SeriesTime != null )
            {
                sql.AddValues( Image.SeriesTime, data.SeriesTime );
            }

            if( data.SOPClassUID != null )
            {
                sql.AddValues( Image.SOPClassUID, data.SOPClassUID );
            }

            if( data.SOPInstanceUID != null )
            {
                sql.AddValues( Image.SOPInstanceUID, data.SOPInstanceUID );
            }

            if( data.AcquisitionDate != null )
            {
                sql.AddValues( Image.AcquisitionDate, data.AcquisitionDate );
            }

            if( data.AcquisitionTime != null )
            {
                sql.AddValues( Image.AcquisitionTime, data.AcquisitionTime );
            }

            if( data.AccessionNumber != null )
            {
                sql.AddValues( Image.AccessionNumber, data.AccessionNumber );
            }

            if( data.StudyInstanceUID != null )
            {
                sql.AddValues( Image.StudyInstanceUID, data.StudyInstanceUID );
            }

            if( data.SeriesInstanceUID != null )
            {
                sql.AddValues( Image.SeriesInstanceUID, data.SeriesInstanceUID );
            }

            if( data.StudyID != null )
            {
                sql.AddValues( Image.StudyID, data.StudyID );
            }

            if( data.SeriesNumber != null )
            {
                sql.AddValues( Image.SeriesNumber, data.SeriesNumber );
            }

            if( data.InstanceNumber != null )
            {
                sql.AddValues( Image.InstanceNumber, data.InstanceNumber );
            }

            if( data.ImagePosition != null )
            {
                sql.AddValues( Image.ImagePosition, data.ImagePosition );
            }

            if( data.ImageOrientation != null )
            {
                sql.AddValues( Image.ImageOrientation, data.ImageOrientation );
            }

            if( data.FrameOfReferenceUID != null )
            {
                sql.AddValues( Image.FrameOfReferenceUID, data.FrameOfReferenceUID );
            }

            if( data.SamplesPerPixel != null )
            {
                sql.AddValues( Image.SamplesPerPixel, data.SamplesPerPixel );
            }

            if( data.PhotometricInterpretation != null )
            {
                sql.AddValues( Image.PhotometricInterpretation, data.PhotometricInterpretation );
            }

            if( data.PlanarConfiguration != null )
            {
                sql.AddValues( Image.PlanarConfiguration, data.PlanarConfiguration );
            }

            if( data.NumberOfFrames != null )
            {
                sql.AddValues( Image.NumberOfFrames, data.NumberOfFrames );
            }

            if( data.Rows != null )
            {
                sql.AddValues( Image.Rows, data.Rows );
            }

            if( data.Columns != null )
            {
                sql.AddValues( Image.Columns, data.Columns );
            }

            if( data.PixelSpacing != null )
            {
                sql.AddValues( Image.PixelSpacing, data.PixelSpacing );
            }

            if( data.BitsAllocated != null )
            {
                sql.AddValues( Image.BitsAllocated, data.BitsAllocated );
            }

            if( data.BitsStored != null )
            {
                sql.AddValues( Image.BitsStored, data.BitsStored );
            }

            if( data.WindowCenter != null )
            {
                sql.AddValues( Image.WindowCenter, data.WindowCenter );
            }

            if( data.WindowWidth != null )
            {
                sql.AddValues( Image.WindowWidth, data.WindowWidth );
            }

            if( data.RescaleIntercept != null )
            {
                sql.AddValues( Image.RescaleIntercept, data.RescaleIntercept );
            }

            if( data.RescaleSlope != null )
            {
                sql.AddValues( Image.RescaleSlope, data.RescaleSlope );
            }

            if( data.RescaleType != null )
            {
                sql.AddValues( Image.RescaleType, data.RescaleType );
            }

            if( data.SpecificCharacterSet != null )
            {
                sql.AddValues( Image.SpecificCharacterSet, data.SpecificCharacterSet );
            }

            if( data.InstanceCreationDate != null )
            {
                sql.AddValues( Image.InstanceCreationDate, data.InstanceCreationDate );
            }

            if( data.InstanceCreationTime != null )
            {
                sql.AddValues( Image.InstanceCreationTime, data.InstanceCreationTime );
            }

            if( data.InstanceCreatorUID != null )
            {
                sql.AddValues( Image.InstanceCreatorUID, data.InstanceCreatorUID );
            }

            if( data.ContentDate != null )
            {
                sql.AddValues( Image.ContentDate, data.ContentDate );
            }

            if( data.ContentTime != null )
            {
                sql.AddValues( Image.ContentTime, data.ContentTime );
            }

            if( data.ScanningSeq != null )
            {
                sql.AddValues( Image.ScanningSeq, data.ScanningSeq );
            }

            if( data.SeqVariant != null )
            {
                sql.AddValues( Image.SeqVariant, data.SeqVariant );
            }

            if( data.ScanOptions != null )
            {
                sql.AddValues( Image.ScanOptions, data.ScanOptions );
            }

            if( data.MRAcquisitionType != null )
            {
                sql.AddValues( Image.MRAcquisitionType, data.MRAcquisitionType );
            }

            if( data.SliceThickness != null )
            {
                sql.AddValues( Image.SliceThickness, data.SliceThickness );
            }

            if( data.EchoTime != null )
            {
                sql.AddValues( Image.EchoTime, data.EchoTime );
            }

            if( data.EchoNumber != null )
            {
                sql.AddValues( Image.EchoNumber, data.EchoNumber );
            }

            if( data.AcquisitionNumber != null )
            {
                sql.AddValues( Image.AcquisitionNumber, data.AcquisitionNumber );
            }

            if( data.TemporalPositionIdentifier != null )
            {
                sql.AddValues( Image.TemporalPositionIdentifier, data.TemporalPositionIdentifier );
            }

            if( data.NumberOfTemporalPositions != null )
            {
                sql.AddValues( Image.NumberOfTemporalPositions, data.NumberOfTemporalPositions );
            }

            if( data.PositionReferenceIndicator != null )
            {
                sql.AddValues( Image.PositionReferenceIndicator, data.PositionReferenceIndicator );
            }

            if( data.SliceLocation != null )
            {
                sql.AddValues( Image.SliceLocation, data.SliceLocation );
            }

            if( data.PixelAspectRatio != null )
            {
                sql.AddValues( Image.PixelAspectRatio, data.PixelAspectRatio );
            }

            // General1 to General3 take part in writes and reads but not in filtering.
            if( data.General1 != null )
            {
                sql.AddValues( Image.General1, data.General1 );
            }
            if( data.General2 != null )
            {
                sql.AddValues( Image.General2, data.General2 );
            }

            if( data.General3 != null )
            {
                sql.AddValues( Image.General3, data.General3 );
            }

            // The return value is always 0 and carries no information. The method's whole effect
            // is the AddValues calls made on sql.
            return 0;
        }

    }
}
