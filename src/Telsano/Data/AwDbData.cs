/*
 * Wraps one Jet database file reached through OLE DB, and every call shares a single connection,
 * command and data adapter. Each call overwrites the command text, so calls must not overlap, and
 * the Fill methods point the adapter's select command at that same shared command. The
 * connectionControl flag picks the mode: true opens the connection if it is closed, runs the
 * statement and always closes it afterwards. False assumes the caller opened the connection with
 * Open and will close it with Close, which lets several statements share one open connection.
 * Every method catches all exceptions and reports failure as false or null.
 */
using System.Data.OleDb;
using System.Data;

namespace Telsano.Data {
    /// <summary>
    /// Class for Jet database operation
    /// </summary>
    public class AwDbData {
        /// <summary>
        /// Jet connection string
        /// </summary>
        private const string JET_CONN_STR = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";

        /// <summary>
        /// Database file name
        /// </summary>
        private string _srcFileName = "";

        /// <summary>
        /// OleDbCommand object
        /// </summary>
        private OleDbCommand _command = new OleDbCommand();

        /// <summary>
        /// OleDbConnection object
        /// </summary>
        private OleDbConnection _connection = new OleDbConnection();

        /// <summary>
        /// OleDbDataAdapter object
        /// </summary>
        private OleDbDataAdapter _dataAdapter = new OleDbDataAdapter();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="srcFileName">Jet database file name</param>
        public AwDbData(string srcFileName) {
            _srcFileName = srcFileName;
            // The file name is appended to the provider prefix as it is, with no quoting. The
            // connection is only configured here and is first opened by Open or by a call with
            // connectionControl true.
            _connection.ConnectionString = JET_CONN_STR + _srcFileName;
            // Binding the command to the connection is what lets every later method reach the
            // database through _command.Connection.
            _command.Connection = _connection;
        }

        /// <summary>
        /// Close database connection
        /// </summary>
        /// <returns>If database file is close then true</returns>
        public bool Close() {
            // Any exception from closing is caught and reported as false. Closing an already
            // closed OleDbConnection does not throw, so repeated calls return true.
            try {
                _command.Connection.Close();
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Executing SQL
        /// </summary>
        /// <param name="sql">Executing SQL</param>
        /// <param name="connectionControl">If control connection then true</param>
        /// <returns>If succeeded then true</returns>
        public bool Execute(string sql, bool connectionControl) {
            // The text is set before the try block, so it stays on the shared command even when
            // execution fails, until the next call replaces it.
            _command.CommandText = sql;

            try {
                // With connectionControl true the connection is closed after the statement even if
                // the caller had opened it earlier with Open, so a following call with false needs
                // another Open.
                if (connectionControl) {
                    // Open for database file
                    if (_command.Connection.State == ConnectionState.Closed) {
                        _command.Connection.Open();
                    }

                    // Execute not query
                    _command.ExecuteNonQuery();

                    // Close for database file
                    _connection.Close();
                } else {
                    // Execute not query
                    _command.ExecuteNonQuery();
                }

                // Success means only that ExecuteNonQuery did not throw. The affected-row count is
                // discarded, so a statement that matches no rows also returns true.
                return true;
            } catch {
                // Any failure, including a closed connection in the false mode, becomes false and
                // no detail is kept.
                return false;
            } finally {
                // This finally block also runs when the statement throws, so the true mode never
                // leaves the connection open after an error.
                if (connectionControl) {
                    // Close for database file
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Executing scalar SQL
        /// </summary>
        /// <param name="sql">Executing scalar SQL</param>
        /// <param name="connectionControl">If control connection then true</param>
        /// <returns>Returned value</returns>
        public object ExecuteScalar(string sql, bool connectionControl) {
            // Follows the same open, run and close pattern as Execute, but returns the first
            // column of the first row.
            _command.CommandText = sql;

            try {
                if (connectionControl) {
                    // Open for database file
                    if (_command.Connection.State == ConnectionState.Closed) {
                        _command.Connection.Open();
                    }

                    // Execute scalar
                    object o = _command.ExecuteScalar();

                    // Close for database file
                    _connection.Close();

                    return o;
                } else {
                    return _command.ExecuteScalar();
                }
            } catch {
                // Null is returned for any exception. OleDbCommand.ExecuteScalar also yields null
                // when the query returns no rows, so a null return alone does not tell the two
                // cases apart.
                return null;
            } finally {
                if (connectionControl) {
                    // Close for database file
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Fill DataTable with schema and data.
        /// </summary>
        /// <param name="dataTable">Filling DataTable</param>
        /// <param name="sql">Fiiling SQL</param>
        /// <param name="connectionControl">If control connection then true</param>
        /// <returns>If succeeded then true</returns>
        public bool Fill(DataTable dataTable, string sql, bool connectionControl) {
            _command.CommandText = sql;
            // The adapter reuses the shared command, so its query is whatever text was set just
            // above.
            _dataAdapter.SelectCommand = _command;

            try {
                // FillSchema runs before Fill so the table gets its columns and any primary key
                // before rows arrive. With a key present, Fill updates rows that share a key
                // instead of adding duplicates.
                if (connectionControl) {
                    // Open for database file
                    if (_command.Connection.State == ConnectionState.Closed) {
                        _command.Connection.Open();
                    }

                    // DataAdapter fill schema to DataTable
                    _dataAdapter.FillSchema(dataTable, SchemaType.Mapped);

                    // DataAdapter fill to DataTable
                    _dataAdapter.Fill(dataTable);

                    // Close for database file
                    _connection.Close();
                } else {
                    // DataAdapter fill schema to DataTable
                    _dataAdapter.FillSchema(dataTable, SchemaType.Mapped);

                    // DataAdapter fill to DataTable
                    _dataAdapter.Fill(dataTable);
                }

                // Returns true even when the query yields no rows; the table then holds only the
                // schema.
                return true;
            } catch {
                return false;
            } finally {
                // Closing here covers a throw from either FillSchema or Fill.
                if (connectionControl) {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Fill DataSet with schema and data.
        /// </summary>
        /// <param name="dataSet">Filling DataSet</param>
        /// <param name="tableName">Created table name</param>
        /// <param name="sql">Fiiling SQL</param>
        /// <param name="connectionControl">If control connection then true</param>
        /// <returns>If succeeded then true</returns>
        public bool Fill(DataSet dataSet, string tableName, string sql, bool connectionControl) {
            _command.CommandText = sql;
            // Schema and rows go into the DataSet table named tableName, which is created when it
            // is absent.
            _dataAdapter.SelectCommand = _command;

            try {
                // Uses the same schema-then-data order as the DataTable overload, applied to the
                // named table of the DataSet.
                if (connectionControl) {
                    // Open for database file
                    if (_command.Connection.State == ConnectionState.Closed) {
                        _command.Connection.Open();
                    }

                    // DataAdapter fill schema to DataSet
                    _dataAdapter.FillSchema(dataSet, SchemaType.Mapped, tableName);

                    // DataAdapter fill to DataSet
                    _dataAdapter.Fill(dataSet, tableName);

                    // Close for database file
                    _connection.Close();
                } else {
                    // DataAdapter fill schema to DataSet
                    _dataAdapter.FillSchema(dataSet, SchemaType.Mapped, tableName);

                    // DataAdapter fill to DataSet
                    _dataAdapter.Fill(dataSet, tableName);
                }

                return true;
            } catch {
                return false;
            } finally {
                if (connectionControl) {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Fill DataTable with schema only.
        /// </summary>
        /// <param name="dataTable">Filling DataTable</param>
        /// <param name="sql">Fiiling SQL</param>
        /// <param name="connectionControl">If control connection then true</param>
        /// <returns>If succeeded then true</returns>
        public bool FillSchema(DataTable dataTable, string sql, bool connectionControl) {
            // Loads only column definitions and keys; no rows are read.
            _command.CommandText = sql;
            _dataAdapter.SelectCommand = _command;

            try {
                if (connectionControl) {
                    // Open for database file
                    if (_command.Connection.State == ConnectionState.Closed) {
                        _command.Connection.Open();
                    }

                    // DataAdapter fill schema to DataTable
                    _dataAdapter.FillSchema(dataTable, SchemaType.Mapped);

                    // Close for database file
                    _connection.Close();
                } else {
                    // DataAdapter fill schema to DataTable
                    _dataAdapter.FillSchema(dataTable, SchemaType.Mapped);
                }

                return true;
            } catch {
                return false;
            } finally {
                if (connectionControl) {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Open database
        /// </summary>
        /// <returns>If database file is open then true</returns>
        public bool Open() {
            // Opens only when the state is Closed, so calling Open on an already open connection
            // succeeds without reopening. Any error from opening returns false.
            try {
                // Open for database file
                if (_command.Connection.State == ConnectionState.Closed) {
                    _command.Connection.Open();
                }

                return true;
            } catch {
                return false;
            }
        }
    }
}
