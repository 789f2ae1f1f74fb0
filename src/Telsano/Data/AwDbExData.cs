/*
 * Wraps one table of a Jet (Access .mdb) database in an in-memory DataSet table and keeps it in
 * step with the source through OleDb. Fill loads the rows of a caller-given SELECT, reads the
 * source table's own columns and primary key, and builds the adapter's positional INSERT, UPDATE
 * and DELETE commands from them; most other members rely on that call. Rows are addressed either
 * by primary-key values or by a position in the table's default view. The row-level methods
 * compare the loaded row with a fresh read of the source before writing and report conflicts as
 * result values. One connection serves all commands, and each method opens and closes it around
 * its own round trip.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace Telsano.Data
{
    /// <summary>
    /// 一個利用 OleDb 存取 MS Access mdb 檔案的類別。
    /// 它提供了資料源類別的必要檔案與方法。
    /// </summary>
    public class AwDbExData
    {
        /// <summary>
        /// The Jet 4.0 OLE DB provider prefix; the constructor appends the file name to it as
        /// given.
        /// </summary>
        private const string JET_CONN_STR = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
        /// <summary>
        /// Name of the single table inside _ds that Fill creates and every method reads; it is
        /// local only and is not _srcTableName, the table in the database.
        /// </summary>
        private const string TABLE_NAME = "DataTable";
        /// <summary>
        /// Column names that GetSrcRowState copies and compares; EditColsName sets it before Fill
        /// as a wish list, then setupColsSchema replaces it with the accepted names, key columns
        /// first, then non-key columns.
        /// </summary>
        private string[] _editColsName;
        /// <summary>
        /// Count, names and types of the accepted edit columns that belong to the source primary
        /// key; they feed the SET part of the UPDATE command.
        /// </summary>
        private int _editPkColsCount;
        private string[] _editPkColsName;
        private Type[] _editPkColsType;
        /// <summary>
        /// The same for accepted edit columns outside the primary key; they feed INSERT and UPDATE,
        /// and the compare and copy steps in GetSrcRowState and RefreshRow.
        /// </summary>
        private int _editUnPkColsCount;
        private string[] _editUnPkColsName;
        private Type[] _editUnPkColsType;
        /// <summary>
        /// Primary key of the source table as its own schema reports it, editable or not; every
        /// key-value length check compares against this, and callers must pass values in this
        /// order.
        /// </summary>
        private int _pkColsCount;
        private string[] _pkColsName;
        private Type[] _pkColsType;
        private string _srcFileName;
        private string _srcTableName;
        /// <summary>
        /// One connection shared by all five commands; each method opens and closes it around its
        /// own round trip, so it is closed between calls.
        /// </summary>
        private OleDbConnection _connection = new OleDbConnection();
        private OleDbDataAdapter _dataAdapter = new OleDbDataAdapter();
        private OleDbCommand _deleteCommand = new OleDbCommand();
        private DataSet _ds = new DataSet();
        /// <summary>
        /// An empty view until Fill puts the loaded table's DefaultView here; row indexes
        /// throughout are positions in this view, so sorting or filtering it changes which row an
        /// index means.
        /// </summary>
        private DataView _dv = new DataView();
        private OleDbCommand _insertCommand = new OleDbCommand();
        /// <summary>
        /// True until EditColsName is set; while true, setupColsSchema takes every writable loaded
        /// column instead of the caller's list.
        /// </summary>
        private bool _isEditColsAuto = true;
        private OleDbCommand _selectCommand = new OleDbCommand();
        /// <summary>
        /// Shared by setupColsSchema, GetSrcRowState and RefreshRow for their own queries; each
        /// clears the parameters and sets the text first, so a call overwrites what the previous
        /// one left.
        /// </summary>
        private OleDbCommand _tempCommand = new OleDbCommand();
        /// <summary>
        /// Used only by setupColsSchema to read the source table's schema without touching _ds.
        /// </summary>
        private OleDbDataAdapter _tempDataAdapter = new OleDbDataAdapter();
        private OleDbCommand _updateCommand = new OleDbCommand();

        /// <summary>
        /// 建構元。
        /// </summary>
        /// <param name="srcFileName">資料來源檔名。</param>
        /// <param name="srcTableName">資料來源資料表名。</param>
        public AwDbExData(string srcFileName, string srcTableName)
        {
            _srcFileName = srcFileName;
            _srcTableName = srcTableName;

            // For a file name data.mdb the connection string ends in Data Source=data.mdb.
            _connection.ConnectionString = JET_CONN_STR + _srcFileName;

            // All four adapter commands share _connection, because the public methods open that
            // connection themselves before calling the adapter.
            _selectCommand.Connection = _connection;
            _updateCommand.Connection = _connection;
            _insertCommand.Connection = _connection;
            _deleteCommand.Connection = _connection;

            // The command texts stay empty here; Fill sets the SELECT text and the setup methods
            // build the other three.
            _dataAdapter.SelectCommand = _selectCommand;
            _dataAdapter.UpdateCommand = _updateCommand;
            _dataAdapter.InsertCommand = _insertCommand;
            _dataAdapter.DeleteCommand = _deleteCommand;

            // _tempCommand uses the same connection, so its queries follow the same open-and-close
            // pattern.
            _tempCommand.Connection = _connection;
        }

        /// <summary>
        /// 在存放資料來源列的 DataTable 中的最後一列之後新增一列。
        /// 被處理的列的狀態為 Added。
        /// 須視引數 update 的值，決定是否將異動結果存於資料來源用於將來的存取。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="colsName">須設值的資料來源資料表欄位名陣列。</param>
        /// <param name="colsValue">須設值的資料來源資料表欄位值陣列。</param>
        /// <param name="update">是否要將異動結果存於資料來源用於將來的存取。</param>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool AddNewRow(string[] colsName, object[] colsValue, bool update)
        {
            string exMsg;

            // This check runs outside the try block, so a length mismatch reaches the caller as an
            // exception and not as a false result.
            if (colsName.Length != colsValue.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            try
            {
                DataRow pDataRow;

                // NewRow needs the table from Fill; it gives a detached row with the table's
                // columns and defaults, so columns left out of colsName keep those defaults.
                pDataRow = _dv.Table.NewRow();
                for (int i = 0; i < colsName.Length; i++)
                {
                    // A name that is not a column, or a value that cannot be stored in it, throws
                    // here and the method returns false with nothing added.
                    pDataRow[colsName[i]] = colsValue[i];
                }
                pDataRow.EndEdit();
                // Adding makes the row Added; a key already in the table breaks the primary key
                // constraint set by FillSchema, throws, and ends as false.
                _dv.Table.Rows.Add(pDataRow);

                if (update)
                {
                    // UpdateAdded sends every row now in the Added state, not only this one; if it
                    // fails, the row stays Added in the table while false is returned.
                    if (UpdateAdded() == false)
                        return false;
                }
                return true;
            }
            catch
            {
                // Any exception in the steps above ends here as false, and no detail is kept.
                return false;
            }
        }

        /// <summary>
        /// 清除存放資料來源列的 DataTable 中的所有列。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool Clear()
        {
            try
            {
                // Only the local rows go, pending changes included; the source is not touched.
                // Before Fill the table does not exist, the lookup yields null and the resulting
                // exception returns false.
                _ds.Tables[TABLE_NAME].Clear();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 標記為刪除存放資料來源列的 DataTable 中由引數 rowIndex 指定的列。
        /// 須視引數 update 的值，決定是否將異動結果存於資料來源用於將來的存取。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <param name="update">是否要將異動結果存於資料來源用於將來的存取。</param>
        /// <returns>為 AwDeleteRowResult.Succeeded、AwDeleteRowResult.ConflictSrcModified 或 AwDeleteRowResult.Failed。</returns>
        public AwDeleteRowResult DeleteRow(int rowIndex, bool update)
        {
            // Turns the view position into key values first, so the row deleted is the one shown
            // at that position under the current sort and filter.
            return DeleteRow(GetPrimaryKeyColsValue(rowIndex), update);
        }

        /// <summary>
        /// 標記為刪除存放資料來源列的 DataTable 中由主鍵欄位的值指定的列。
        /// 須視引數 update 的值，決定是否將異動結果存於資料來源用於將來的存取。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <param name="update">是否要將異動結果存於資料來源用於將來的存取。</param>
        /// <returns>為 AwDeleteRowResult.Succeeded、AwDeleteRowResult.ConflictSrcModified 或 AwDeleteRowResult.Failed。</returns>
        public AwDeleteRowResult DeleteRow(object[] primaryKeyColsValue, bool update)
        {
            string exMsg;

            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            // Find uses the primary key that FillSchema put on the table; without one, Find
            // throws.
            DataRow pDataRow = _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);

            if (pDataRow != null)
            {
                // GetSrcRowState reads the source row and compares it with the values loaded for
                // this row, and that outcome decides what deleting means here.
                switch (GetSrcRowState(primaryKeyColsValue))
                {
                    // The row exists only locally, so RejectChanges on an Added row removes it
                    // from the table and nothing is sent to the source.
                    case AwSrcRowState.NotAdded:
                        pDataRow.RejectChanges();
                        return AwDeleteRowResult.Succeeded;
                    case AwSrcRowState.Deleted: // 標記為要被刪除，但實際上已被刪除。
                        // The source row is already gone, so the row is deleted and accepted at
                        // once, which removes it locally without sending a DELETE.
                        pDataRow.Delete();
                        pDataRow.AcceptChanges();
                        return AwDeleteRowResult.Succeeded;
                    case AwSrcRowState.Modified: // 資料來源已被改變，且標記為刪除的列已與變更後的列有所不同，不可刪除。
                        // The source row changed after it was loaded; the local row is left as it
                        // was.
                        return AwDeleteRowResult.ConflictSrcModified;
                    case AwSrcRowState.Unchanged: // 與資料來源相同。
                        // The source still matches the loaded values, so the row is marked
                        // Deleted; it is sent only when update is true or by a later Update or
                        // UpdateDeleted.
                        pDataRow.Delete();
                        if (update)
                        {
                            // UpdateDeleted sends every row marked Deleted, so earlier pending
                            // deletions go out in the same call.
                            if (UpdateDeleted() == false)
                                return AwDeleteRowResult.Failed;
                        }
                        return AwDeleteRowResult.Succeeded;
                    case AwSrcRowState.Failed: // 失敗。
                        return AwDeleteRowResult.Failed;
                }
            }
            // A key that is not in the table, and any state the switch does not list, end as
            // Failed.
            return AwDeleteRowResult.Failed;
        }

        /// <summary>
        /// 透過引數 sql 指定的 SQL 語法所取得的資料集填滿存放資料來源列的 DataTable。
        /// 先呼叫此函數，才能呼叫其它函數存取此類別。
        /// 呼叫 EditColsName 則無此限制。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="sql">SQL 語法字串。</param>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool Fill(string sql)
        {
            // The caller's SQL becomes the adapter's SELECT and runs again on each Refill.
            _selectCommand.CommandText = sql;
            try
            {
                _connection.Open();
                // FillSchema runs before Fill so the table gets column types, read-only flags and
                // the primary key, which Rows.Find and setupColsSchema depend on.
                _dataAdapter.FillSchema(_ds, SchemaType.Mapped, TABLE_NAME);
                _dataAdapter.Fill(_ds, TABLE_NAME);
                _connection.Close();
            }
            catch
            {
                // Closing on failure leaves the shared connection ready for the next call.
                _connection.Close();
                return false;
            }
            // The source table's schema is read separately, because the SELECT may load only some
            // of its columns or columns from elsewhere.
            if (!setupColsSchema())
                return false;
            // The three builders use the arrays setupColsSchema has just filled, so this order
            // matters; if that step fails they are not rebuilt and false is returned.
            setupUpdateCommand();
            setupInsertCommand();
            setupDeleteCommand();

            // Only now do the index-based methods see the loaded rows; before this, _dv has no
            // table.
            _dv = _ds.Tables[TABLE_NAME].DefaultView;
            return true;
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由引數指定的列。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>取得的列。</returns>
        public DataRow GetDataRow(object[] primaryKeyColsValue)
        {
            // Returns null when no row has these key values.
            return _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由引數 rowIndex 指定的列。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>取得的列。</returns>
        public DataRow GetDataRow(int rowIndex)
        {
            // The index is a position in the default view; it is turned into key values and then
            // looked up by key.
            return GetDataRow(GetPrimaryKeyColsValue(rowIndex));
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由引數 rowIndex 指定的列的主鍵欄位的值陣列。
        /// 陣列的順序不可更動。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>欄位值陣列。</returns>
        public object[] GetPrimaryKeyColsValue(int rowIndex)
        {
            // Key order comes from _pkColsName, so the result can be passed straight to the
            // key-based methods.
            int pkColsCount = _pkColsName.Length;
            object[] primary = new object[pkColsCount];

            if (_dv[rowIndex] == null)
                return null;

            for (int i = 0; i < pkColsCount; i++)
            {
                // Reads the current values of the key columns, so a key the caller edited but has
                // not saved comes back in its edited form.
                primary[i] = _dv[rowIndex][_pkColsName[i]];
            }
            return primary;
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由主鍵欄位的值指定的列的列索引。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>取得的列索引。</returns>
        public int GetRowIndex(object[] primaryKeyColsValue)
        {
            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                string exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            // Walks the default view in order and returns the first position where every key
            // column equals the given value, or -1 when none does; the cost grows with the number
            // of rows.
            for (int i = 0; i < _dv.Count; i++)
            {
                int count = 0;
                for (int j = 0; j < _pkColsName.Length; j++)
                {
                    // object.Equals on boxed values needs matching types: a key stored as Int32 5
                    // matches an int 5 but not a long 5L or the string "5".
                    if (_dv[i][_pkColsName[j]].Equals(primaryKeyColsValue[j]))
                    {
                        count += 1;
                    }
                }
                if (count == _pkColsName.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由引數 rowIndex 指定的列的狀態。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>為 AwRowState.Detached、AwRowState.Unchanged、AwRowState.Added，、AwRowState.Deleted、AwRowState.Modified 或 AwRowState.Failed。</returns>
        public AwRowState GetRowState(int rowIndex)
        {
            // Same index-to-key translation as the other int overloads.
            return GetRowState(GetPrimaryKeyColsValue(rowIndex));
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由主鍵欄位的值指定的列的狀態。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>為 AwRowState.Detached、AwRowState.Unchanged、AwRowState.Added，、AwRowState.Deleted、AwRowState.Modified 或 AwRowState.Failed。</returns>
        public AwRowState GetRowState(object[] primaryKeyColsValue)
        {
            string exMsg;
            AwRowState RowState;
            DataRow pDataRow;

            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            // Looked up by current key values, so a row whose key was edited is found under its
            // new key.
            pDataRow = _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);

            if (pDataRow != null)
            {
                // Maps each ADO.NET row state onto the AwRowState value of the same name.
                switch (pDataRow.RowState)
                {
                    case DataRowState.Detached:
                        RowState = AwRowState.Detached;
                        break;
                    case DataRowState.Unchanged:
                        RowState = AwRowState.Unchanged;
                        break;
                    case DataRowState.Added:
                        RowState = AwRowState.Added;
                        break;
                    case DataRowState.Deleted:
                        RowState = AwRowState.Deleted;
                        break;
                    case DataRowState.Modified:
                        RowState = AwRowState.Modified;
                        break;
                    default:
                        RowState = AwRowState.Failed;
                        break;
                }
            }
            else
            {
                // No row with these key values gives Failed, the same value as an unknown state.
                RowState = AwRowState.Failed;
            }
            return RowState;
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由引數 rowIndex 指定的列的狀態。此列狀態與資料來源進行比照。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>為 AwSrcRowState.NotAdded、AwSrcRowState.Deleted、AwSrcRowState.Modified、AwSrcRowState.Unchanged 或 AwSrcRowState.Failed。</returns>
        public AwSrcRowState GetSrcRowState(int rowIndex)
        {
            return GetSrcRowState(GetPrimaryKeyColsValue(rowIndex));
        }

        /// <summary>
        /// 取得存放資料來源列的 DataTable 中由主鍵欄位的值指定的列的狀態。此列狀態與資料來源進行比照。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>為 AwSrcRowState.NotAdded、AwSrcRowState.Deleted、AwSrcRowState.Modified、AwSrcRowState.Unchanged 或 AwSrcRowState.Failed。</returns>
        public AwSrcRowState GetSrcRowState(object[] primaryKeyColsValue)
        {
            OleDbDataReader rd;
            string exMsg;
            int chg;

            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            DataRow pDataRow = _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);

            if (pDataRow == null)
            {
                return AwSrcRowState.Failed;
            }

            // An Added row has no source counterpart yet, so there is nothing to compare and no
            // query is sent.
            if (pDataRow.RowState == DataRowState.Added)
            {
                return AwSrcRowState.NotAdded;
            }

            // Two scratch rows from the same table that are never added to it: newDataRow holds
            // the pending values and oldDataRow the values as loaded.
            DataRow oldDataRow = _dv.Table.NewRow();
            DataRow newDataRow = _dv.Table.NewRow();
            int i;

            // Keeps the caller's pending edits, key columns included, before RejectChanges wipes
            // them, so they can be put back afterwards.
            for (i = 0; i < _editColsName.Length; i++)
            {
                newDataRow[_editColsName[i]] = pDataRow[_editColsName[i]];
            }
            // RejectChanges returns the row to its Original values, the ones loaded from the
            // source, and cancels any open edit.
            pDataRow.RejectChanges();

            // Records each original value, then writes the pending value back where it differs;
            // read-only columns are skipped because assigning them would throw.
            for (i = 0; i < _editColsName.Length; i++)
            {
                oldDataRow[_editColsName[i]] = pDataRow[_editColsName[i]];
                if (!_dv.Table.Columns[_editColsName[i]].ReadOnly && !pDataRow[_editColsName[i]].Equals(newDataRow[_editColsName[i]]))
                {
                    pDataRow[_editColsName[i]] = newDataRow[_editColsName[i]];
                }
            }
            // After this the row carries the caller's edits again, so the check leaves those edits
            // in place.
            pDataRow.EndEdit();

            // chg records the outcome: 0 means the source equals the loaded values, 1 means some
            // non-key column differs, 2 means no source row has the key, 3 means reading the
            // source row threw.
            chg = 0;
            DataRow srcDataRow = _dv.Table.NewRow();
            string cmd = "";
            string condition = "";

            // Builds a positional WHERE over all source key columns; for key columns A and B the
            // text is A = ? AND B = ?, and parameters are added in the same order because OleDb
            // binds ? markers by position.
            _tempCommand.Parameters.Clear();
            for (i = 0; i < _pkColsName.Length; i++)
            {
                if (condition == "")
                {
                    condition = _pkColsName[i] + " = ?";
                }
                else
                {
                    condition = condition + " AND " + _pkColsName[i] + " = ?";
                }
                // The key is the Original one, the loaded key, even if the caller edited a key
                // column.
                _tempCommand.Parameters.AddWithValue("@" + _pkColsName[i], pDataRow[_pkColsName[i], DataRowVersion.Original]);
            }

            // For a table T this gives SELECT * FROM T WHERE A = ? AND B = ?, with the table name
            // used as given.
            cmd = cmd + "SELECT * FROM " + _srcTableName + " WHERE " + condition;
            _tempCommand.CommandText = cmd;

            try
            {
                _connection.Open();
                // On success the connection stays open for the reader and is closed below, after
                // the reader.
                rd = _tempCommand.ExecuteReader();
            }
            catch
            {
                _connection.Close();
                return AwSrcRowState.Failed;
            }

            if (rd.Read())
            {
                try
                {
                    // Only non-key edit columns are compared, because the WHERE clause already
                    // matched the key.
                    for (i = 0; i < _editUnPkColsName.Length; i++)
                    {
                        srcDataRow[_editUnPkColsName[i]] = rd[_editUnPkColsName[i]];

                        // Compares against the loaded value, not the edited one, so a change made
                        // only locally never counts as a source change; for a loaded Name of Ann
                        // and a source Name of Anna, chg becomes 1.
                        if (!oldDataRow[_editUnPkColsName[i]].Equals(rd[_editUnPkColsName[i]]))
                        {
                            chg = 1;
                        }
                    }
                }
                catch
                {
                    // A column missing from the reader or a failed assignment ends here and gives
                    // Failed.
                    chg = 3;
                }
            }
            else
            {
                // No source row with the loaded key means the row was deleted there.
                chg = 2;
            }

            rd.Close();
            _connection.Close();

            // Codes 3 and anything else map to Failed.
            switch (chg)
            {
                case 0:
                    return AwSrcRowState.Unchanged;
                case 1:
                    return AwSrcRowState.Modified;
                case 2:
                    return AwSrcRowState.Deleted;
                default:
                    return AwSrcRowState.Failed;
            }
        }

        /// <summary>
        /// 重新由資料來源相對於 SQL 語法的資料集填滿存放資料來源列的 DataTable。
        /// 可用來更新使用者介面。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool Refill()
        {
            // Runs the SELECT from the last Fill again into the same table; with a primary key,
            // incoming rows overwrite local rows with the same key and new rows are added, while
            // rows gone from the source stay. Columns and commands are not rebuilt.
            try
            {
                _connection.Open();
                _dataAdapter.Fill(_ds, TABLE_NAME);
                _connection.Close();
                return true;
            }
            catch
            {
                _connection.Close();
                return false;
            }
        }

        /// <summary>
        /// 重新由資料來源相對於 SQL 語法的資料集裡由主鍵欄位的值指定的列。
        /// 可用來更新存取資料緩衝區。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>為 AwRefreshRowResult.Succeeded、AwRefreshRowResult.SrcDeleted 或 AwRefreshRowResult.Failed。</returns>
        public AwRefreshRowResult RefreshRow(object[] primaryKeyColsValue)
        {
            OleDbDataReader rd;
            string exMsg;

            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            // A key not in the table gives Failed before any query is sent.
            DataRow pDataRow = _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);
            if (pDataRow == null)
            {
                return AwRefreshRowResult.Failed;
            }

            string cmd = "";
            string condition = "";
            int i;

            // Unlike GetSrcRowState, this uses the current key values, so a row whose key was
            // edited locally is looked up at the source by its new key.
            _tempCommand.Parameters.Clear();
            for (i = 0; i < _pkColsName.Length; i++)
            {
                if (condition == "")
                {
                    condition = _pkColsName[i] + " = ?";
                }
                else
                {
                    condition = condition + " AND " + _pkColsName[i] + " = ?";
                }
                _tempCommand.Parameters.AddWithValue("@" + _pkColsName[i], pDataRow[_pkColsName[i]]);
            }

            cmd = cmd + "SELECT * FROM " + _srcTableName + " WHERE " + condition;
            _tempCommand.CommandText = cmd;

            try
            {
                _connection.Open();
                rd = _tempCommand.ExecuteReader();
            }
            catch
            {
                _connection.Close();
                return AwRefreshRowResult.Failed;
            }

            if (rd.Read())
            {
                try
                {
                    for (i = 0; i < _editUnPkColsName.Length; i++)
                    {
                        // Only writable non-key edit columns are copied; key columns and read-only
                        // columns keep their local values.
                        if (!_dv.Table.Columns[_editUnPkColsName[i]].ReadOnly)
                        {
                            pDataRow[_editUnPkColsName[i]] = rd[_editUnPkColsName[i]];
                        }
                    }

                    // EndEdit then AcceptChanges make the source values both Current and Original
                    // and leave the row Unchanged; edits in columns that were not copied are
                    // accepted as they stand, without being sent.
                    pDataRow.EndEdit();
                    pDataRow.AcceptChanges();

                    rd.Close();
                    _connection.Close();
                    return AwRefreshRowResult.Succeeded;
                }
                catch
                {
                    rd.Close();
                    _connection.Close();
                    return AwRefreshRowResult.Failed;
                }
            }
            else
            {
                rd.Close();
                _connection.Close();
                // The local row is left as it is.
                return AwRefreshRowResult.SrcDeleted;
            }
        }

        /// <summary>
        /// 重新由資料來源相對於 SQL 語法的資料集裡由引數 rowIndex 指定的列。
        /// 可用來更新存取資料緩衝區。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>為 AwRefreshRowResult.Succeeded、AwRefreshRowResult.SrcDeleted 或 AwRefreshRowResult.Failed。</returns>
        public AwRefreshRowResult RefreshRow(int rowIndex)
        {
            return RefreshRow(GetPrimaryKeyColsValue(rowIndex));
        }

        /// <summary>
        /// Works out which loaded columns may be written back. It reads the source table's own
        /// schema, takes its column names and primary key, keeps each loaded column that is wanted
        /// (writable in auto mode, or named in _editColsName) and also exists in the source, and
        /// splits those into key and non-key lists. With source key ID and loaded writable columns
        /// ID, Name and Total, where Total is not a source column, the result is key list [ID],
        /// non-key list [Name] and _editColsName [ID, Name].
        /// </summary>
        private bool setupColsSchema()
        {
            DataTable tbl = _ds.Tables[TABLE_NAME];

            string cmd = "SELECT * FROM " + _srcTableName;
            _tempCommand.Parameters.Clear();
            _tempCommand.CommandText = cmd;
            _tempDataAdapter.SelectCommand = _tempCommand;

            DataTable schemaTable = new DataTable();
            try
            {
                _connection.Open();
                // FillSchema reads only the schema, so none of the table's rows are loaded.
                _tempDataAdapter.FillSchema(schemaTable, SchemaType.Mapped);
                _connection.Close();
            }
            catch
            {
                _connection.Close();
                return false;
            }

            string[] cols = new string[schemaTable.Columns.Count];
            int i;

            for (i = 0; i < schemaTable.Columns.Count; i++)
            {
                cols[i] = schemaTable.Columns[i].ColumnName;
            }

            DataColumn[] primary;

            // The key is the source table's, not the loaded one's, so a key column the SELECT left
            // out still goes into _pkColsName and into the INSERT, UPDATE and DELETE commands.
            primary = schemaTable.PrimaryKey;

            string[] primaryName = new string[primary.Length];
            Type[] primaryType = new Type[primary.Length];
            for (i = 0; i < primary.Length; i++)
            {
                primaryName[i] = primary[i].ColumnName;
                primaryType[i] = primary[i].DataType;
            }

            _pkColsName = primaryName;
            _pkColsType = primaryType;
            _pkColsCount = _pkColsName.Length;

            // Each loaded column is added at most once, so arrays sized to the column count are
            // large enough; they are trimmed below.
            string[] _tmpAllEditDataPkColsName = new string[tbl.Columns.Count];
            Type[] _tmpAllEditDataPkColsType = new Type[tbl.Columns.Count];
            string[] _tmpAllEditDataUnPkColsName = new string[tbl.Columns.Count];
            Type[] _tmpAllEditDataUnPkColsType = new Type[tbl.Columns.Count];
            DataColumn tmpColumn = new DataColumn();
            int pkCount = 0;
            int unPkCount = 0;
            int j;
            bool ok;
            bool isPk;

            for (i = 0; i < tbl.Columns.Count; i++)
            {
                ok = false;
                isPk = false;

                tmpColumn = tbl.Columns[i];

                // Auto mode keeps the columns that FillSchema did not mark read-only.
                if (_isEditColsAuto)
                {
                    if (tmpColumn.ReadOnly == false)
                    {
                        ok = true;
                    }
                }
                else
                {
                    // Otherwise only names in the caller's list count, compared case-sensitively;
                    // a listed name that was not loaded is never added.
                    for (j = 0; j < _editColsName.Length; j++)
                    {
                        if (_editColsName[j] == tmpColumn.ColumnName)
                        {
                            ok = true;
                            break;
                        }
                    }
                }

                if (ok)
                {
                    ok = false;
                    // A wanted column must also exist in the source table, because it will appear
                    // by name in the generated SQL.
                    for (j = 0; j < cols.Length; j++)
                    {
                        if (cols[j] == tmpColumn.ColumnName)
                        {
                            ok = true;
                            break;
                        }
                    }
                }

                if (ok)
                {
                    // Key membership is tested against the source key, so an editable key column
                    // goes to the key list and never into the non-key list.
                    for (j = 0; j < _pkColsName.Length; j++)
                    {
                        if (_pkColsName[j] == tmpColumn.ColumnName)
                        {
                            isPk = true;
                            break;
                        }
                    }

                    if (isPk)
                    {
                        _tmpAllEditDataPkColsName[pkCount] = tmpColumn.ColumnName;
                        _tmpAllEditDataPkColsType[pkCount] = tmpColumn.DataType;
                        pkCount += 1;
                    }
                    else
                    {
                        _tmpAllEditDataUnPkColsName[unPkCount] = tmpColumn.ColumnName;
                        _tmpAllEditDataUnPkColsType[unPkCount] = tmpColumn.DataType;
                        unPkCount += 1;
                    }
                }
            }

            _editPkColsCount = pkCount;
            _editUnPkColsCount = unPkCount;

            _editPkColsName = new string[_editPkColsCount];
            _editPkColsType = new Type[_editPkColsCount];
            for (i = 0; i < _editPkColsCount; i++)
            {
                _editPkColsName[i] = _tmpAllEditDataPkColsName[i];
                _editPkColsType[i] = _tmpAllEditDataPkColsType[i];
            }

            _editUnPkColsName = new string[_editUnPkColsCount];
            _editUnPkColsType = new Type[_editUnPkColsCount];
            for (i = 0; i < _editUnPkColsCount; i++)
            {
                _editUnPkColsName[i] = _tmpAllEditDataUnPkColsName[i];
                _editUnPkColsType[i] = _tmpAllEditDataUnPkColsType[i];
            }

            // _editColsName is rebuilt with key columns first, so the caller's order is not kept;
            // _isEditColsAuto stays false, so the next Fill filters against this narrowed list.
            _editColsName = new string[_editPkColsCount + _editUnPkColsCount];
            for (i = 0; i < _editPkColsCount; i++)
            {
                _editColsName[i] = _tmpAllEditDataPkColsName[i];
            }
            for (i = 0; i < _editUnPkColsCount; i++)
            {
                _editColsName[_editPkColsCount + i] = _tmpAllEditDataUnPkColsName[i];
            }
            return true;
        }

        /// <summary>
        /// Builds DELETE FROM T WHERE ([A] = ?) AND ([B] = ?) over every source key column.
        /// </summary>
        private void setupDeleteCommand()
        {
            string tmpAllPKCondition = "";
            string tmpDeleteCommandText = "";
            int i;

            for (i = 0; i < _pkColsCount; i++)
            {
                if (tmpAllPKCondition != "")
                    tmpAllPKCondition += "AND ";
                tmpAllPKCondition = tmpAllPKCondition + "([" + _pkColsName[i] + "] = ?) ";
            }

            tmpDeleteCommandText = "DELETE FROM " + _srcTableName + " WHERE " + tmpAllPKCondition;
            _deleteCommand.CommandText = tmpDeleteCommandText;

            OleDbParameter tmpOleDbPrm;

            // A later Fill builds the command again, so the parameters of the last one go first.
            _dataAdapter.DeleteCommand.Parameters.Clear();
            for (i = 0; i < _pkColsCount; i++)
            {
                // Names do not bind; OleDb fills ? markers by position, so parameters follow the
                // WHERE order, and each takes its value from SourceColumn when the adapter
                // processes a row.
                tmpOleDbPrm = _dataAdapter.DeleteCommand.Parameters.Add("@_" + _pkColsName[i],
                    _pkColsType[i]);
                tmpOleDbPrm.SourceColumn = _pkColsName[i];
                // The Original version lets a row whose key was edited locally still remove the
                // source row it came from.
                tmpOleDbPrm.SourceVersion = DataRowVersion.Original;
            }
        }

        /// <summary>
        /// Builds INSERT INTO T ([ID] , [Name] ) VALUES (? , ? ) from every source key column
        /// followed by the non-key edit columns; other columns are not written.
        /// </summary>
        private void setupInsertCommand()
        {
            string tmpAllEditDataColsName = "";
            string tmpAllEditDataValues = "";
            string tmpInsertCommandText = "";
            int i;

            for (i = 0; i < _pkColsCount; i++)
            {
                if (tmpAllEditDataColsName != "")
                    tmpAllEditDataColsName += ", ";
                tmpAllEditDataColsName = tmpAllEditDataColsName + "[" + _pkColsName[i] + "] ";

                if (tmpAllEditDataValues != "")
                    tmpAllEditDataValues += ", ";
                tmpAllEditDataValues += "? ";
            }

            for (i = 0; i < _editUnPkColsCount; i++)
            {
                if (tmpAllEditDataColsName != "")
                    tmpAllEditDataColsName += ", ";
                tmpAllEditDataColsName = tmpAllEditDataColsName + "[" + _editUnPkColsName[i] + "] ";

                if (tmpAllEditDataValues != "")
                    tmpAllEditDataValues += ", ";
                tmpAllEditDataValues += "? ";
            }

            tmpInsertCommandText = "INSERT INTO " + _srcTableName + " (" +
                tmpAllEditDataColsName + ") VALUES (" + tmpAllEditDataValues + ")";
            _insertCommand.CommandText = tmpInsertCommandText;

            _dataAdapter.InsertCommand.Parameters.Clear();
            // Parameter order must follow the column list: key columns first, then non-key edit
            // columns, each taking the row's current value.
            for (i = 0; i < _pkColsCount; i++)
            {
                _dataAdapter.InsertCommand.Parameters.Add("@_" + _pkColsName[i],
                    _pkColsType[i]).SourceColumn = _pkColsName[i];
            }

            for (i = 0; i < _editUnPkColsCount; i++)
            {
                _dataAdapter.InsertCommand.Parameters.Add("@_" + _editUnPkColsName[i],
                    _editUnPkColsType[i]).SourceColumn = _editUnPkColsName[i];
            }
        }

        /// <summary>
        /// Builds UPDATE T SET [ID] = ? , [Name] = ? WHERE ([ID] = ?) , where SET lists the
        /// editable key columns and then the non-key edit columns, and WHERE lists every source key
        /// column.
        /// </summary>
        private void setupUpdateCommand()
        {
            string tmpAllEditDataSetString = "";
            string tmpAllPKCondition = "";
            string tmpUpdateCommandText = "";
            int i;

            for (i = 0; i < _editPkColsCount; i++)
            {
                if (tmpAllEditDataSetString != "")
                    tmpAllEditDataSetString += ", ";
                tmpAllEditDataSetString = tmpAllEditDataSetString + "[" + _editPkColsName[i] + "] = ? ";
            }

            for (i = 0; i < _editUnPkColsCount; i++)
            {
                if (tmpAllEditDataSetString != "")
                    tmpAllEditDataSetString += ", ";
                tmpAllEditDataSetString = tmpAllEditDataSetString + "[" + _editUnPkColsName[i] + "] = ? ";
            }

            for (i = 0; i < _pkColsCount; i++)
            {
                if (tmpAllPKCondition != "")
                    tmpAllPKCondition += "AND ";
                tmpAllPKCondition = tmpAllPKCondition + "([" + _pkColsName[i] + "] = ?) ";
            }
            tmpUpdateCommandText = "UPDATE " + _srcTableName + " SET " + tmpAllEditDataSetString +
                "WHERE " + tmpAllPKCondition;
            _updateCommand.CommandText = tmpUpdateCommandText;

            // Parameters follow the ? order of the text: current values of the SET columns first,
            // then the WHERE key values.
            _dataAdapter.UpdateCommand.Parameters.Clear();
            for (i = 0; i < _editPkColsCount; i++)
            {
                _dataAdapter.UpdateCommand.Parameters.Add("@" + _editPkColsName[i],
                    _editPkColsType[i]).SourceColumn = _editPkColsName[i];
            }

            for (i = 0; i < _editUnPkColsCount; i++)
            {
                _dataAdapter.UpdateCommand.Parameters.Add("@" + _editUnPkColsName[i],
                    _editUnPkColsType[i]).SourceColumn = _editUnPkColsName[i];
            }

            OleDbParameter tmpOleDbPrm;

            for (i = 0; i < _pkColsCount; i++)
            {
                tmpOleDbPrm = _dataAdapter.UpdateCommand.Parameters.Add("@" + _pkColsName[i],
                    _pkColsType[i]);
                tmpOleDbPrm.SourceColumn = _pkColsName[i];
                // The WHERE key uses Original values, so the row is found under the key it was
                // loaded with even if that key was changed.
                tmpOleDbPrm.SourceVersion = DataRowVersion.Original;
            }
        }

        /// <summary>
        /// 更新資料來源相對於 SQL 語法的資料集。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool Update()
        {
            try
            {
                // Sends every pending insert, update and delete through the generated commands,
                // and the adapter accepts each row it sends successfully; on an exception, rows
                // not yet sent stay pending and false is returned.
                _connection.Open();
                _dataAdapter.Update(_ds.Tables[TABLE_NAME]);
                _connection.Close();
                return true;
            }
            catch
            {
                _connection.Close();
                return false;
            }
        }

        /// <summary>
        /// 更新資料來源相對於 SQL 語法的資料集裡之狀態為 Added 的列。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool UpdateAdded()
        {
            try
            {
                _connection.Open();
                // Selecting by DataViewRowState.Added passes only new rows, so pending updates and
                // deletes wait; the adapter runs the INSERT command for each.
                _dataAdapter.Update(_ds.Tables[TABLE_NAME].Select(null, null, DataViewRowState.Added));
                _connection.Close();
                return true;
            }
            catch
            {
                _connection.Close();
                return false;
            }
        }

        /// <summary>
        /// 更新資料來源相對於 SQL 語法的資料集裡之狀態為 Deleted 的列。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool UpdateDeleted()
        {
            try
            {
                _connection.Open();
                // Only rows marked Deleted are passed, so the DELETE command runs for each, and
                // they leave the table once accepted.
                _dataAdapter.Update(_ds.Tables[TABLE_NAME].Select(null, null, DataViewRowState.Deleted));
                _connection.Close();
                return true;
            }
            catch
            {
                _connection.Close();
                return false;
            }
        }

        /// <summary>
        /// 更新除了狀態為 Added 或 Deleted 的列以外的在資料來源相對於 SQL 語法的資料集裡之狀態為 Modified 的列。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <returns>成功為 true；失敗為 false。</returns>
        public bool UpdateModifiedCurrent()
        {
            try
            {
                _connection.Open();
                // ModifiedCurrent selects rows with edited values; Added and Deleted rows are
                // excluded, and the UPDATE command runs once per selected row.
                _dataAdapter.Update(_ds.Tables[TABLE_NAME].Select(null, null, DataViewRowState.ModifiedCurrent));
                _connection.Close();
                return true;
            }
            catch
            {
                _connection.Close();
                return false;
            }
        }

        /// <summary>
        /// 更新資料來源相對於 SQL 語法的資料集裡由引數 rowIndex 指定的列。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="rowIndex">由列索引來指定列。</param>
        /// <returns>為 AwUpdateRowResult.Unchanged、AwUpdateRowResult.Succeeded、AwUpdateRowResult.ConflictSrcDeleted，、AwUpdateRowResult.ConflictSrcModified 或 AwUpdateRowResult.Failed。</returns>
        public AwUpdateRowResult UpdateRow(int rowIndex)
        {
            return UpdateRow(GetPrimaryKeyColsValue(rowIndex));
        }


        /// <summary>
        /// 更新資料來源相對於 SQL 語法的資料集裡由主鍵欄位的值指定的列。
        /// 在進行存取資料來源時，會自動關閉資料庫連線。
        /// </summary>
        /// <param name="primaryKeyColsValue">由主鍵欄位的值陣列來指定列。陣列的順序不可更動。</param>
        /// <returns>為 AwUpdateRowResult.Unchanged、AwUpdateRowResult.Succeeded、AwUpdateRowResult.ConflictSrcDeleted，、AwUpdateRowResult.ConflictSrcModified 或 AwUpdateRowResult.Failed。</returns>
        public AwUpdateRowResult UpdateRow(object[] primaryKeyColsValue)
        {
            string exMsg;

            if (primaryKeyColsValue.Length != _pkColsName.Length)
            {
                exMsg = "Error : Array length is not right.    ";
                throw new Exception(exMsg);
            }

            DataRow pDataRow = _ds.Tables[TABLE_NAME].Rows.Find(primaryKeyColsValue);

            if (pDataRow != null)
            {
                // A row with no pending change returns Unchanged without reading the source.
                if (pDataRow.RowState == DataRowState.Unchanged)
                {
                    return AwUpdateRowResult.Unchanged;
                }
                else
                {
                    // The source is checked first so that a row changed or deleted there is not
                    // overwritten; NotAdded for an Added row and Failed match no case and fall
                    // through to Failed.
                    switch (GetSrcRowState(primaryKeyColsValue))
                    {
                        case AwSrcRowState.Deleted:
                            return AwUpdateRowResult.ConflictSrcDeleted;
                        case AwSrcRowState.Modified:
                            return AwUpdateRowResult.ConflictSrcModified;
                        case AwSrcRowState.Unchanged:
                            // UpdateModifiedCurrent sends every modified row in the table, not
                            // only the one named here.
                            if (UpdateModifiedCurrent() == false)
                                return AwUpdateRowResult.Failed;
                            return AwUpdateRowResult.Succeeded;
                    }
                }
            }
            // A key not in the table also returns Failed.
            return AwUpdateRowResult.Failed;
        }

        /// <summary>
        /// 須要被設定值的資料來源資料表欄位名稱。
        /// </summary>
        /// <value>資料表欄位名稱陣列。順序不影響原資料表欄位順序。</value>
        public string[] EditColsName
        {
            get
            {
                return _editColsName;
            }

            set
            {
                // Takes the array as given; setupColsSchema filters and replaces it at the next
                // Fill, and until then GetSrcRowState uses it as set.
                _editColsName = value;
                _isEditColsAuto = false;
            }
        }

        /// <summary>
        /// 資料來源資料表主鍵欄位名稱陣列。這些是為了連絡使用者介面與存取資料緩衝區而特別提供的資訊。
        /// </summary>
        /// <value>資料來源資料表主鍵欄位名稱陣列。陣列的順序與資料來源資料表主鍵欄位的順序一致。</value>
        public string[] PrimaryKeyColsName
        {
            get
            {
                // Null before Fill; after it, the order to use for every key-value array.
                return _pkColsName;
            }
        }

        /// <summary>
        /// 資料來源檔名檔案位置路徑與名稱。這是為了方便使用者知道此資訊而特別提供的資訊。
        /// </summary>
        /// <value>資料來源檔檔案位置路徑與名稱。</value>
        public string SrcFileName
        {
            get
            {
                return _srcFileName;
            }
        }

        /// <summary>
        /// 資料來源資料表表名。這是為了方便使用者知道此資訊而特別提供的資訊。
        /// </summary>
        /// <value>資料來源資料表表名。</value>
        public string SrcTableName
        {
            get
            {
                return _srcTableName;
            }
        }

        /// <summary>
        /// 存放資料來源列的 DataTable。這是為了方便使用者知道此資訊而特別提供的資訊。
        /// </summary>
        /// <value>DataTable 物件。</value>
        public DataTable Table
        {
            get
            {
                // Null before Fill, because FillSchema creates the table.
                return _ds.Tables[TABLE_NAME];
            }
        }

        /// <summary>
        /// 存放資料來源列的 DataTable 的 DefaultView。這是為了方便使用者知道此資訊而特別提供的資訊。
        /// </summary>
        /// <value>DataView 物件。</value>
        public DataView View
        {
            get
            {
                // Read from the table on each call; it is the same view Fill stored in _dv.
                return _ds.Tables[TABLE_NAME].DefaultView;
            }
        }
    }
}
