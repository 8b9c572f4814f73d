/*
 * Builds single-row INSERT and single-column UPDATE statements as SQL text and runs them on a
 * VistaDB or SQL Server connection. The string-connection overloads pick a shared connection:
 * VistaDB or SQL Server by IsVistaConnection, then local when the string equals sEnv, otherwise
 * network. They then forward to the ref-connection overloads, which check value types, concatenate
 * the statement and execute it. Ints become bare literals; strings and DateTimes are single-quoted
 * with apostrophes doubled. Execution failures are logged through LogError and reported as false
 * instead of thrown. When an ID column is named, the next ID is MaxIDFromTable plus one, or for
 * KeywordList the shared KeywordIDMax counter.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.NetworkInformation;
using VistaDB.Provider;

namespace Global
    {
    public static partial class Common
        {
        #region Data Routines
        /// <summary>
        /// Inserts one value into sField of sTable on a VistaDB connection, optionally with a
        /// generated ID in AutoIncField and a starting count in CounterField. Returns true once the
        /// command executes without an exception, and false for a rejected value type or any
        /// execution failure.
        /// </summary>
        static public bool RecordInsert(ref VistaDBConnection sqlConnection,string sTable, string sField, object value, string AutoIncField = "",string CounterField = "") // value - new values being inserted (in order of sField string)
            {
            logger.Debug("RecordInsert Begin");
            VistaDBCommand cmd = new VistaDBCommand();
            // The connection is opened before the type check, so even a call that is rejected
            // below leaves it open. Only the Closed state triggers Open; any other state is used
            // as it is.
            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
            int result;
            // Only int, string and DateTime pass. A null value fails every `is` test, so null is
            // rejected here with a user error and false.
            if (!(value is int) && !(value is string) && !(value is DateTime))
                {
                String msg = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(msg, "");
                return false;
                }
            else
                {
                // Int values are written unquoted. For example, value 42, sTable "T" and sField
                // "A" give "Insert Into T(A) Values (42)".
                if (value is int)
                    {
                    if (AutoIncField == "")
                        {
                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value).ToString() + ")";
                        }
                    else
                        {
                        // The ID is one more than the maximum MaxIDFromTable reports for
                        // AutoIncField, so a maximum of 17 gives 18. CounterField is not written
                        // on this int path, even when it is supplied.
                        int X = Global.Common.MaxIDFromTable(ref sqlConnection,sTable, AutoIncField) + 1;
                        cmd.CommandText = "Insert Into " + sTable + " (" + sField + "," + AutoIncField + ") Values (" + Convert.ToInt32(value).ToString() + "," + X.ToString() + ")";
                        }
                    }
                // Strings and DateTimes share this path and are quoted. A DateTime is turned into
                // text by its default ToString, so its format follows the current culture.
                // Doubling apostrophes keeps text inside the literal, so O'Neil becomes 'O''Neil'.
                if (value is string || value is DateTime)
                    {
                    if (AutoIncField == "")
                        {
                        cmd.CommandText = "Insert Into  " + sTable + "(" + sField + ") Values ('" + value.ToString().Replace("'", "''")  + "')";
                        }
                    else
                        {
                        int IDNo = 0;
                        // The table name chooses how the new ID is obtained.
                        switch (sTable)
                            {
                            case "KeywordList":
                                {
                                // KeywordList takes its ID from the in-memory KeywordIDMax counter
                                // instead of querying the table. The counter is incremented before
                                // the insert runs, so it advances even when the insert later
                                // fails.
                                KeywordIDMax++;
                                IDNo = KeywordIDMax;
                                break;
                                }
                            default:
                                {
                                // Any other table reads its current maximum ID from the database,
                                // and the new ID is that maximum plus one.
                                IDNo = Global.Common.MaxIDFromTable(ref sqlConnection,sTable, AutoIncField) + 1;
                                break;
                                }
                            }
                        // Without a CounterField, only the value and the ID are inserted.
                        if (CounterField == "")
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + AutoIncField + ") Values ('" + value.ToString().Replace("'", "''") + "'," + IDNo.ToString() + ")";
                            }
                        else
                            {
                            // With a CounterField, that column is set to the literal 1. For
                            // example, value "abc" with ID 18 gives Values ('abc',18,1).
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + AutoIncField + "," + CounterField + ") Values ('" + value.ToString().Replace("'", "''") + "'," + IDNo.ToString() + ",1)";
                            }
                        }
                    }
                try
                    {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = sqlConnection;
                    // An INSERT yields no result row, so ExecuteScalar returns null and
                    // Convert.ToInt32 turns it into 0. True is returned whatever this number is,
                    // once execution does not throw.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    logger.Debug("RecordInsert End");
                    return true;
                    }
                catch (Exception ex)
                    {
                    // The full command text goes into the log with the exception, and execution
                    // then falls through to return false.
                    Global.Common.LogError("RecordInsert Error", ex, "Command = " + cmd.CommandText);
                    logger.Debug("RecordInsert End Error");
                    }
                }
            return false;
            }
        /// <summary>
        /// Routes a RecordInsert3 call to one of four shared connections: VistaDB or SQL Server by
        /// IsVistaConnection, then local when ConnectionString equals sEnv, otherwise network. All
        /// arguments are passed through unchanged.
        /// </summary>
        static public bool RecordInsert3(string ConnectionString, string sTable, string sField, object value, string sField1 = "", object value1 = null, string sField2 = "", object value2 = null) // value - new values being inserted (in order of sField string)
        {
            if( IsVistaConnection(ConnectionString))
            {
                if( ConnectionString == sEnv )
                    return RecordInsert3(ref LocalConnectionVDB, sTable, sField, value, sField1, value1, sField2, value2);
                else
                    return RecordInsert3(ref NetworkConnectionVDB, sTable, sField, value, sField1, value1, sField2, value2);
            }
            else
            {
                if (ConnectionString == sEnv)
                    return RecordInsert3(ref LocalConnection, sTable, sField, value, sField1, value1, sField2, value2);
                else
                    return RecordInsert3(ref NetworkConnection, sTable, sField, value, sField1, value1, sField2, value2);
            }
        }
        /// <summary>
        /// Inserts a row of up to three columns on a VistaDB connection. The first value is
        /// required, and the second and third are optional. How many columns are written depends on
        /// which values are null, not on the field names.
        /// </summary>
        static public bool RecordInsert3(ref VistaDBConnection sqlConnection,string sTable, string sField, object value, string sField1 = "", object value1 = null, string sField2 = "", object value2 = null) // value - new values being inserted (in order of sField string)
            {
            VistaDBCommand cmd = new VistaDBCommand();
            int result;
            // The first value must be int, string or DateTime. value1 and value2 may also be null,
            // which marks them as absent. Any other type shows a user error and returns false
            // before any SQL is built.
            if (!(value is int) && !(value is string) && !(value is DateTime))
                {
                String msg = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(msg, "");
                return false;
                }
            else if (!(value1 is int) && !(value1 is string) && !(value1 is DateTime) && value1 != null )
                {
                String msg = "RecordInsert - inserted value1 object type is not int, string or DateTime or null";
                ShowUserError(msg, "");
                return false;
                }
            else if (!(value2 is int) && !(value2 is string) && !(value2 is DateTime) && value2 != null)
                {
                String msg = "RecordInsert - inserted value2 object type is not int, string or DateTime or null";
                ShowUserError(msg, "");
                return false;
                }
            else
                {
                result = 0;
                // Both building the command text and executing it sit inside this try, so any
                // exception along the way is logged and turns into false.
                try
                {
                    // The type of the first value decides whether its literal is quoted. Each
                    // later value is quoted or not by its own type test, which gives the four
                    // combinations below for three columns.
                    if (value is int)
                        {
                        // When value1 is null, only sField is inserted. value2 and sField2 are
                        // then ignored even if they are set.
                        if(value1 == null)
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value).ToString() + ")";
                            }
                        else if( value2 == null)
                            {
                            // Example: value 5, sField1 "B" and value1 "x'y" give "Insert Into
                            // T(A,B) Values (5,'x''y')".
                            if (value1 is int)
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + ")";
                            else
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1.ToString().Replace("'", "''") + "')";
                            }
                        else
                            {
                            // Both extra values are present here, so all three fields are listed
                            // in order sField, sField1, sField2.
                            if( value1 is int)
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + "," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + ",'" + value2.ToString().Replace("'", "''") + "')";
                                }
                            else
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                }
                            }
                        }
                    else
                        {
                        // Here the first value is a string or DateTime, so it is quoted using its
                        // default ToString text.
                        if (value1 == null)
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values ('" + value.ToString().Replace("'", "''") + "')";
                            }
                        else if (value2 == null)
                            {
                            if (value1 is int)
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + ")";
                            else
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "')";
                            }
                        else
                            {
                            if (value1 is int)
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + "," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + ",'" + value2.ToString().Replace("'", "''") + "')";
                                }
                            else
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                }
                            }
                        }
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = sqlConnection;
                    // Unlike RecordInsert, the connection is opened only after the text is built
                    // and inside the try. A failure to open is therefore logged and returns false.
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    // True is returned whenever execution does not throw. The scalar result is not
                    // checked.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    return true;
                    }
                catch (Exception ex)
                    {
                    Global.Common.LogError("RecordInsert3 Error", ex, "Command = " + cmd.CommandText);
                    }
                }
            return false;
            }
        /// <summary>
        /// Inserts up to three columns on a SQL Server connection, following the same null-driven
        /// column count as the VistaDB overload. This overload never opens the connection. If the
        /// connection is not open, ExecuteScalar throws, and the call logs the error and returns
        /// false.
        /// </summary>
        static public bool RecordInsert3(ref SqlConnection sqlConnection,string sTable, string sField, object value, string sField1 = "", object value1 = null, string sField2 = "", object value2 = null) // value - new values being inserted (in order of sField string)
            {
            String value_Str = "";
            String value1_Str = "";
            String value2_Str = "";
            // Each DateTime is turned into text up front with the pattern "MM/dd/yyyy HH:mm",
            // which puts month before day and drops seconds. The "/" in a .NET custom format
            // becomes the current culture's date separator. Other non-null values use ToString,
            // and null leaves an empty string.
            if(value is DateTime) value_Str = ((DateTime)value).ToString("MM/dd/yyyy HH:mm");
            else if( value != null ) value_Str = value.ToString();

            if (value1 is DateTime) value1_Str = ((DateTime)value1).ToString("MM/dd/yyyy HH:mm");
            else if (value1 != null) value1_Str = value1.ToString();

            if (value2 is DateTime) value2_Str = ((DateTime)value2).ToString("MM/dd/yyyy HH:mm");
            else if (value2 != null) value2_Str = value2.ToString();

            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            int result;
            // Validation runs after the text conversion above but before any command text is
            // built. Rejected types show a user error and return false.
            if (!(value is int) && !(value is string) && !(value is DateTime))
                {
                String msg = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(msg, "");
                return false;
                }
            else if (!(value1 is int) && !(value1 is string) && !(value1 is DateTime) && value1 != null )
                {
                String msg = "RecordInsert - inserted value1 object type is not int, string or DateTime or null";
                ShowUserError(msg, "");
                return false;
                }
            else if (!(value2 is int) && !(value2 is string) && !(value2 is DateTime) && value2 != null)
                {
                String msg = "RecordInsert - inserted value2 object type is not int, string or DateTime or null";
                ShowUserError(msg, "");
                return false;
                }
            else
                {
                result = 0;
                try
                {
                    // The branching mirrors the VistaDB overload. Non-int values are taken from
                    // the preformatted value_Str, value1_Str and value2_Str, so DateTimes appear
                    // in the fixed pattern rather than the default culture text.
                    if (value is int)
                        {
                        if(value1 == null)
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value).ToString() + ")";
                            }
                        else if( value2 == null)
                            {
                            if (value1 is int)
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + ")";
                            else
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1_Str.Replace("'", "''") + "')";
                            }
                        else
                            {
                            if( value1 is int)
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + "," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + "," + Convert.ToInt32(value1).ToString() + ",'" + value2_Str.Replace("'", "''") + "')";
                                }
                            else
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1_Str.Replace("'", "''") + "'," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value).ToString() + ",'" + value1_Str.Replace("'", "''") + "','" + value2_Str.Replace("'", "''") + "')";
                                }
                            }
                        }
                    else
                        {
                        // A non-int first value is always quoted. value_Str holds either the
                        // string itself or the formatted DateTime.
                        if (value1 == null)
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values ('" + value_Str.Replace("'", "''") + "')";
                            }
                        else if (value2 == null)
                            {
                            if (value1 is int)
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values('" + value_Str.Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + ")";
                            else
                                cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values ('" + value_Str.Replace("'", "''") + "','" + value1_Str.Replace("'", "''") + "')";
                            }
                        else
                            {
                            if (value1 is int)
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value_Str.Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + "," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value_Str.Replace("'", "''") + "'," + Convert.ToInt32(value1).ToString() + ",'" + value2_Str.Replace("'", "''") + "')";
                                }
                            else
                                {
                                if (value2 is int)
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value_Str.Replace("'", "''") + "','" + value1_Str.Replace("'", "''") + "'," + Convert.ToInt32(value2).ToString() + ")";
                                else
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values ('" + value_Str.Replace("'", "''") + "','" + value1_Str.Replace("'", "''") + "','" + value2_Str.Replace("'", "''") + "')";
                                }
                            }
                        }
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = sqlConnection;
                    // Execution needs the caller's connection to be open already. True means only
                    // that no exception occurred.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    return true;
                    }
                catch (Exception ex)
                    {
                    // Failures while building or executing the command are both logged with the
                    // command text, and the method then returns false.
                    Global.Common.LogError("RecordInsert3 Error", ex, "Command = " + cmd.CommandText);
                    }
                }
            return false;
            }
        /// <summary>
        /// Routes RecordInsert to the local or network connection of the matching kind, using the
        /// same rules as the RecordInsert3 router. AutoIncField and CounterField are passed
        /// through.
        /// </summary>
        static public bool RecordInsert(string ConnectionString, string sTable, string sField, object value, string AutoIncField = "", string CounterField = "") // value - new values being inserted (in order of sField string)
            {
            if (IsVistaConnection(ConnectionString))
                {
                if (ConnectionString == sEnv)
                    return RecordInsert(ref LocalConnectionVDB, sTable, sField, value, AutoIncField, CounterField);
                return RecordInsert(ref NetworkConnectionVDB, sTable, sField, value, AutoIncField, CounterField);
                }
            else
                {
                if (ConnectionString == sEnv)
                    return RecordInsert(ref Global.Common.LocalConnection, sTable, sField, value, AutoIncField, CounterField);
                return RecordInsert(ref Global.Common.NetworkConnection, sTable, sField, value, AutoIncField, CounterField);
                }
        }
        /// <summary>
        /// SQL Server form of RecordInsert, with the same ID and counter rules as the VistaDB form.
        /// DateTimes are preformatted as "MM/dd/yyyy HH:mm" rather than taken from default
        /// ToString.
        /// </summary>
        static public bool RecordInsert(ref SqlConnection sqlConnection, string sTable, string sField, object value, string AutoIncField = "", string CounterField = "") // value - new values being inserted (in order of sField string)
            {
            logger.Debug("RecordInsert Begin");
            String value_Str = "";
            // The conversion happens before validation. A null value leaves value_Str empty, and
            // the check below then rejects it anyway.
            if (value is DateTime) value_Str = ((DateTime)value).ToString("MM/dd/yyyy HH:mm");
            else if (value != null) value_Str = value.ToString();

            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            // The connection is opened when Closed, before the type check, as in the VistaDB form.
            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
            int result;
            if (!(value is int) && !(value is string) && !(value is DateTime))
                {
                // A rejected type is reported with a message box directly instead of
                // ShowUserError, and nothing is logged.
                System.Windows.Forms.MessageBox.Show("RecordInsert - inserted object type is not int, string or DateTime");
                return false;
                }
            else
                {
                if (value is int)
                    {
                    if (AutoIncField == "")
                        {
                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value).ToString() + ")";
                        }
                    else
                        {
                        // The ID is the table's current maximum in AutoIncField plus one.
                        // CounterField is not written on the int path.
                        int X = Global.Common.MaxIDFromTable(ref sqlConnection,sTable, AutoIncField) + 1;
                        cmd.CommandText = "Insert Into " + sTable + " (" + sField + "," + AutoIncField + ") Values (" + Convert.ToInt32(value).ToString() + "," + X.ToString() + ")";
                        }
                    }
                if (value is string || value is DateTime)
                    {
                    if (AutoIncField == "")
                        {
                        cmd.CommandText = "Insert Into  " + sTable + "(" + sField + ") Values ('" + value_Str.Replace("'", "''") + "')";
                        }
                    else
                        {
                        int IDNo = 0;
                        switch (sTable)
                            {
                            // KeywordList draws its ID from the shared KeywordIDMax counter. Both
                            // the SQL Server and VistaDB paths advance this same counter, and it
                            // is incremented before the insert runs.
                            case "KeywordList":
                                {
                                KeywordIDMax++;
                                IDNo = KeywordIDMax;
                                break;
                                }
                            default:
                                {
                                IDNo = Global.Common.MaxIDFromTable(ref sqlConnection,sTable, AutoIncField) + 1;
                                break;
                                }
                            }
                        if (CounterField == "")
                            {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + AutoIncField + ") Values ('" + value_Str.Replace("'", "''") + "'," + IDNo.ToString() + ")";
                            }
                        else
                            {
                            // CounterField starts at the literal 1 alongside the value and the
                            // generated ID.
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + AutoIncField + "," + CounterField + ") Values ('" + value_Str.Replace("'", "''") + "'," + IDNo.ToString() + ",1)";
                            }
                        }
                    }
                try
                    {
                    cmd.CommandType = CommandType.Text;
                    // Writes the command text to standard output without a trailing newline,
                    // before execution.
                    Console.Write(cmd.CommandText);
                    cmd.Connection = sqlConnection;
                    // The scalar result, 0 for an INSERT, is ignored. Success means only that no
                    // exception was raised.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                    logger.Debug("RecordInsert End");
                    return true;
                    }
                catch (Exception ex)
                    {
                    Global.Common.LogError("RecordInsert Error", ex, "Command = " + cmd.CommandText);
                    logger.Debug("RecordInsert End Error");
                    }
                }
            return false;
            }
        /// <summary>
        /// Routes RecordUpdate to the local or network connection of the matching kind, as the
        /// insert routers do. bShowError is forwarded so the target overload decides whether logged
        /// errors reach the user. Returns that overload's result.
        /// </summary>
        static public bool RecordUpdate(string ConnectionString, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false)
        {
            bool ret = false;
            if (IsVistaConnection(ConnectionString))
            {
                if (ConnectionString == sEnv)
                    ret = RecordUpdate(ref LocalConnectionVDB, sTable, sField, value, UpdateField, newvalue, bShowError);
                else
                    ret = RecordUpdate(ref NetworkConnectionVDB, sTable, sField, value, UpdateField, newvalue, bShowError);
                return ret;
            }
            else
            {
                if (ConnectionString == sEnv)
                    ret = RecordUpdate(ref LocalConnection, sTable, sField, value, UpdateField, newvalue, bShowError);
                else
                    ret = RecordUpdate(ref NetworkConnection, sTable, sField, value, UpdateField, newvalue, bShowError);
                return ret;
            }
        }
        /// <summary>
        /// Sets UpdateField to newvalue in every row of sTable where sField equals value, on a SQL
        /// Server connection. Table and column names are wrapped in square brackets. Unlike the
        /// insert routines, bool is accepted for both values. Returns true only when at least one
        /// row was affected.
        /// </summary>
        static public bool RecordUpdate(ref System.Data.SqlClient.SqlConnection SQLConnection, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false) // value - current vale in the table
        {
            logger.Debug("RecordUpdate Begin");
            // The connection is opened here if Closed, before validation.
            if (SQLConnection.State == ConnectionState.Closed) SQLConnection.Open();
            // This empty command is always replaced. After validation each of value and newvalue
            // has exactly one of four types, and the sixteen branches below cover every pairing,
            // so exactly one branch assigns cmd.
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            int result;

            // Null fails every type test, so a null value or newvalue is rejected with a user
            // error and false.
            if (!(value is int) && !(value is string) && !(value is DateTime) && !(value is bool))
            {
                String msg = "RecordUpdate -  object type is not Boolean, int, string or DateTime";
                ShowUserError(msg, "");
                return false;
            }
            else if (!(newvalue is int) && !(newvalue is string) && !(newvalue is DateTime) && !(newvalue is bool))
            {
                String msg = "RecordUpdate -  new value object type is not Boolean,int, string or DateTime";
                ShowUserError(msg, "");
                return false;
            }

            if (value is int)
            {
                if (newvalue is int)
                {
                    // Example: value 3, newvalue 7, table "T", UpdateField "U" and sField "K" give
                    // "Update [T] Set [U] = 7 where [K] = 3".
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = " + Convert.ToInt32(value).ToString(), SQLConnection);
                }
                if (newvalue is string)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = " + Convert.ToInt32(value).ToString(), SQLConnection);
                }
                if (newvalue is DateTime)
                {
                    // Updates write DateTimes as 'yyyy-MM-dd HH:mm:ss', with seconds and year
                    // first. This differs from the "MM/dd/yyyy HH:mm" text the SQL Server insert
                    // routines produce.
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = " + Convert.ToInt32(value).ToString(), SQLConnection);
                }
                if (newvalue is bool)
                {
                    // A bool is written as Boolean.ToString text in quotes, giving 'True' or
                    // 'False'.
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue).ToString() + "' where [" + sField + "] = " + Convert.ToInt32(value).ToString(), SQLConnection);
                }
            }
            if (value is string)
            {
                if (newvalue is int)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", SQLConnection);
                }
                if (newvalue is string)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", SQLConnection);
                }
                if (newvalue is DateTime)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", SQLConnection);
                }
                if (newvalue is bool)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue).ToString() + "' where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", SQLConnection);
                }
            }
            if (value is DateTime)
            {
                if (newvalue is DateTime)
                {
                    // When value is a DateTime, the where clause compares against its quoted text
                    // to the second, so only rows whose stored value matches that text are
                    // updated.
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                }
                if (newvalue is string)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                }
                if (newvalue is int)
                {
                    // In this DateTime-keyed branch the new int is quoted, giving '7', whereas the
                    // other int new values in this method are bare.
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToInt32(newvalue).ToString() + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                }
                if (newvalue is bool)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue).ToString() + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                }
            }
            if (value is bool)
            {
                if (newvalue is DateTime)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", SQLConnection);
                }
                if (newvalue is string)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", SQLConnection);
                }
                if (newvalue is int)
                {
                    // A bool key is matched as the quoted text 'True' or 'False'.
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", SQLConnection);
                }
                if (newvalue is bool)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue).ToString() + "' where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", SQLConnection);
                }
            }

            try
            {
                // The command timeout comes from GetTimeout. Only this update path sets a timeout.
                cmd.CommandTimeout = Global.Common.GetTimeout();
                // ExecuteNonQuery returns the number of rows changed, which drives the success
                // test below.
                result = Convert.ToInt32(cmd.ExecuteNonQuery());
                logger.Debug("RecordUpdate End");
                // Any count of one or more is success, so a key that matches several rows updates
                // all of them and still returns true.
                if (result >= 1)
                    {
                    return true;
                    }
                else
                    {
                    // A fresh exception with no message is created so that LogError receives an
                    // exception object for a zero-row update. bShowError decides whether the user
                    // sees it.
                    Exception ex = new Exception();
                    Global.Common.LogError("RecordUpdate - update  did not return at least 1 record affected", ex, "", "Error", bShowError);
                    logger.Debug("RecordUpdate End Error");
                    return false;
                    }
            }
            catch (Exception ex)
            {
                // The command text is folded into the logged message, and a failed execution
                // returns false instead of throwing.
                Global.Common.LogError("RecordUpdate Error - command = " + cmd.CommandText, ex, "", "Error", bShowError);
                logger.Debug("RecordUpdate End Error");
                return false;
            }
        }
        #endregion // Data Routines
    }
}
