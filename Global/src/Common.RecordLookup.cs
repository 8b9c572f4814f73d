/*
 * Runs single-row updates, counter increments, scalar lookups, row counts and maximum-value
 * queries against either a VistaDB or a SQL Server database, and probes whether a file can be
 * opened for reading. Most operations come in overloads: one takes a connection by ref, opens it
 * if closed and leaves it open for the caller, and another takes a connection string, picks the
 * provider with IsVistaConnection and opens its own connection. Most failures are caught and
 * handed to Common.LogError, and the caller gets a sentinel instead of an exception: false, null,
 * -1 or -999 depending on the method. Command timeouts mostly come from Common.GetTimeout, and
 * some paths reuse the shared LocalConnectionVDB and NetworkConnectionVDB connections.
 */
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml.Spreadsheet;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Security.Permissions;
using System.Windows.Forms;
using VistaDB.Provider;
namespace Global
{
  public static partial class Common
  {

    /// <summary>
    /// Sets UpdateField to newvalue on rows of sTable where sField equals value, and returns true
    /// when at least one row changed. Both values must be boxed int, string, DateTime or bool, and
    /// the pair of types picks one of sixteen command texts in which the values are written as SQL
    /// literals. Strings have single quotes doubled, so O'Brien becomes 'O''Brien', and dates use
    /// the yyyy-MM-dd HH:mm:ss pattern. The connection is opened if closed and is left open.
    /// </summary>
    public static bool RecordUpdate(ref VistaDBConnection VDBConnection, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false)
    {
      logger.Debug("RecordUpdate Begin");
      // This empty command is replaced in every type branch below, and because the checks reject
      // any other type, one of the sixteen assignments always runs before execution.
      VistaDBCommand vdbCommand = new VistaDBCommand();
      int ret;

      //reject other type exception
      if (!(value is int) && !(value is string) && !(value is DateTime) && !(value is bool))
      {
        MessageBox.Show("RecordUpdate -  object type is not Boolean, int, string or DateTime");
        return false;
      }

      //reject other type exceptions
      if (!(newvalue is int) && !(newvalue is string) && !(newvalue is DateTime) && !(newvalue is bool))
      {
        MessageBox.Show("RecordUpdate -  new value object type is not Boolean,int, string or DateTime");
        return false;
      }


      //Prepare the commands
      //int, string and datetime and boolean
      if (value is int)
      {

        //set command text
        if (newvalue is int)
        {
          // Integer key and integer value both appear unquoted: value 7 and newvalue 3 on fields
          // Id and Qty give Set [Qty] = 3 where [Id] = 7.
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = " + Convert.ToInt32(value).ToString(), VDBConnection);
        }

        if (newvalue is string)
        {
          // Only the new string is quoted and escaped; the integer key stays a bare number.
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = " + Convert.ToInt32(value).ToString(), VDBConnection);
        }

        if (newvalue is DateTime)
        {
          // The date is written as quoted text in the fixed pattern, for example '2020-01-31
          // 14:05:00', leaving the database to convert it.
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = " + Convert.ToInt32(value).ToString(), VDBConnection);
        }

        if (newvalue is bool)
        {
          // Boolean.ToString writes True or False unquoted into the statement.
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue).ToString() + " where [" + sField + "] = " + Convert.ToInt32(value).ToString(), VDBConnection);
        }

      }

      // String keys are quoted and have embedded apostrophes doubled, the same way as string new
      // values.
      if (value is string)
      {

        //set command text
        if (newvalue is int)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", VDBConnection);
        }

        if (newvalue is string)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", VDBConnection);
        }

        if (newvalue is DateTime)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", VDBConnection);
        }

        if (newvalue is bool)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToString(value).Replace("'", "''") + "'", VDBConnection);
        }

      }

      // DateTime keys are matched as quoted text in the same yyyy-MM-dd HH:mm:ss pattern, so the
      // stored value must compare equal to that second-precision text.
      if (value is DateTime)
      {

        if (newvalue is DateTime)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
        }

        if (newvalue is string)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
        }

        if (newvalue is int)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToInt32(newvalue).ToString() + "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
        }

        if (newvalue is bool)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
        }

      }

      // Boolean keys are written as the words True or False.
      if (value is bool)
      {

        //set command text
        if (newvalue is DateTime)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", VDBConnection);
        }

        if (newvalue is string)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToString(newvalue).Replace("'", "''") + "' where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", VDBConnection);
        }

        if (newvalue is int)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue).ToString() + " where [" + sField + "] = " + Convert.ToBoolean(value).ToString(), VDBConnection);
        }

        if (newvalue is bool)
        {
          vdbCommand = new VistaDBCommand("Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue).ToString() + " where [" + sField + "] = '" + Convert.ToBoolean(value).ToString() + "'", VDBConnection);
        }

      }

      //command is prepared, execute

      //Execute command
      try
      {

        // Only a Closed state triggers Open, so a connection in another non-open state is passed
        // to the command as it is.
        vdbCommand.CommandTimeout = Common.GetTimeout();
        if (VDBConnection.State == ConnectionState.Closed) VDBConnection.Open();
        // ExecuteNonQuery returns the number of affected rows; 0 means no row matched the key.
        ret = Convert.ToInt32(vdbCommand.ExecuteNonQuery());
        logger.Debug("RecordUpdate End");


        //command executed, make sure 1 record affected else display error and return fault
        if (ret >= 1)
        {

          return true;
        }
        else if (ret < 1)
        {
          // A fresh exception is created only so LogError has one to record; it carries no message
          // or stack.
          Exception ex = new Exception();
          Common.LogError("RecordUpdate - update  did not return at least 1 record affected", ex, "", "Error", bShowError);
          return false;
        }

      }
      catch (Exception ex)
      {
        // The logged command text includes the literal key and new value.
        Common.LogError("RecordUpdate Error - command = " + vdbCommand.CommandText, ex, "", "Error", bShowError);
        logger.Debug("RecordUpdate End Error");
        return false;
      }

      // Both branches above return, but the compiler cannot tell that the two integer tests cover
      // every value, so this return is required.
      return false;
    }

    /// <summary>
    /// Adds IncrementValue to IncrementField on rows where WhereField equals WhereValue. The two
    /// values are parameters, while table and column names are joined into the text. The connection
    /// is opened outside the try, so an open failure reaches the caller as an exception.
    /// </summary>
    public static bool RecordIncrement(ref VistaDBConnection sqlConnection, string sTable, string IncrementField, string WhereField, string WhereValue, int IncrementValue)
    {
      logger.Debug("RecordIncrement Begin");
      if (sqlConnection.State == ConnectionState.Closed)
        sqlConnection.Open();

      Int32 rowsAffected = 0;


      VistaDBCommand cmd = new VistaDBCommand();
      // Fields Stock, Qty and Code give "Update Stock Set Qty = Qty + @IncrementValue Where Code =
      // @WhereValue". WhereValue is always sent as a string, so a numeric key column is compared
      // against text.
      cmd.CommandText = "Update " + sTable + " Set " + IncrementField + " = " + IncrementField + " + @IncrementValue Where " + WhereField + " = @WhereValue";
      cmd.Parameters.AddWithValue("@IncrementValue", IncrementValue);
      cmd.Parameters.AddWithValue("@WhereValue", WhereValue);
      cmd.Connection = sqlConnection;


      try
      {
        // True is returned whenever the statement runs without throwing, so an update that matched
        // no rows still counts as success.
        rowsAffected = Convert.ToInt32(cmd.ExecuteScalar());
        logger.Debug("RecordIncrement End");
        return (true);
      }
      catch (Exception ex)
      {
        Common.LogError("RecordIncrement Error vdb", ex, "Command text = " + cmd.CommandText, "Error", false);
        logger.Debug("RecordIncrement End Error");
        return (false);
      }
    }
    


    /// <summary>
    /// Same increment as the VistaDB overload, built with SqlCommand; no timeout is set, so the
    /// SqlCommand default applies. The log tag "sql" tells the two apart.
    /// </summary>
    public static bool RecordIncrement(ref SqlConnection sqlConnection, string sTable, string IncrementField, string WhereField, string WhereValue, int IncrementValue)
    {
      logger.Debug("RecordIncrement Begin");
      if (sqlConnection.State == ConnectionState.Closed)
        sqlConnection.Open();

      Int32 rowsAffected = 0;


      SqlCommand cmd = new SqlCommand();
      cmd.CommandText = "Update " + sTable + " Set " + IncrementField + " = " + IncrementField + " + @IncrementValue Where " + WhereField + " = @WhereValue";
      cmd.Parameters.AddWithValue("@IncrementValue", IncrementValue);
      cmd.Parameters.AddWithValue("@WhereValue", WhereValue);
      cmd.Connection = sqlConnection;


      try
      {
        rowsAffected = Convert.ToInt32(cmd.ExecuteScalar());
        logger.Debug("RecordIncrement End");
        return (true);
      }
      catch (Exception ex)
      {
        Common.LogError("RecordIncrement Error sql", ex, "Command text = " + cmd.CommandText, "Error", false);
        logger.Debug("RecordIncrement End Error");
        return (false);
      }
    }



    /// <summary>
    /// Returns OutputField from the row where LookupField equals LookupValue. ExecuteScalar yields
    /// the first column of the first row, so with several matches only one is returned. When no row
    /// matches, ExecuteScalar returns null and ToString throws, so a missing row is logged and
    /// returns null just like an error. A NULL column value returns an empty string, because
    /// DBNull.ToString gives "".
    /// </summary>
    public static string LookupString(ref VistaDBConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
    {
      string sCommand = "";
      string Output = "";
      logger.Debug("LookupString Begin");
      try
      {

        if (sqlConnection.State == ConnectionState.Closed)
        {
          sqlConnection.Open();
        }


       

        // Get the specified product field
        VistaDBCommand cmd = new VistaDBCommand();

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

        cmd.CommandText = sCommand;

        cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

        Output = cmd.ExecuteScalar().ToString();
        logger.Debug("LookupString End");
        return Output;
      }
      catch (Exception ex)
      {
        // The log entry records the data source, the built command and the lookup value, to help
        // reproduce a failed lookup.
        Common.LogError("LookupString Error ", ex, "Conn = " + sqlConnection.DataSource
        + " Command = " + sCommand + "Lookup Value = " + LookupValue, "Error");
        logger.Debug("LookupString End Error");
        return null;
      }
    }
    /// <summary>
    /// Same lookup as the VistaDB overload, over a SqlConnection that is opened if closed and left
    /// open.
    /// </summary>
    public static string LookupString(ref SqlConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
    {
      string sCommand = "";
      string Output = "";

      try
      {

        logger.Debug("LookupString Begin");
        if (sqlConnection.State == ConnectionState.Closed)
        {
          sqlConnection.Open();
        }

        // Get the specified product field
        SqlCommand cmd = new SqlCommand();

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

        cmd.CommandText = sCommand;

        cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

        Output = cmd.ExecuteScalar().ToString();
        logger.Debug("LookupString End");
        return Output;
      }
      catch (Exception ex)
      {
        Common.LogError("LookupString Error ", ex, "Conn = " + sqlConnection.DataSource
        + " Command = " + sCommand + "Lookup Value = " + LookupValue, "Error");
        logger.Debug("LookupString End Error");
        return null;
      }
    }



    /// <summary>
    /// Returns OutputField as an integer. Convert.ToInt32 turns a null result from an unmatched row
    /// into 0, while a NULL column value (DBNull) or non-numeric text throws and gives -999. A
    /// stored -999 cannot be told apart from a failure.
    /// </summary>
    public static int LookupInteger(ref VistaDBConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
    {
      try
      {
        logger.Debug("LookupInteger Begin");
        if (sqlConnection.State == ConnectionState.Closed)
        {
          sqlConnection.Open();
        }

        // Get the specified product field
        VistaDBCommand cmd = new VistaDBCommand();

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        cmd.CommandText = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

        cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

        Int32 output = Convert.ToInt32(cmd.ExecuteScalar());
        logger.Debug("LookupInteger End");
        return output;
      }
      catch (Exception ex)
      {
        Common.LogError("LookupInteger Error ", ex);
        logger.Debug("LookupInteger Error");
        return -999;

      }
    }


    /// <summary>
    /// Same as the VistaDB integer lookup but over SqlConnection, with the same 0 for no row and
    /// -999 for errors.
    /// </summary>
    public static int LookupInteger(ref SqlConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
    {

      try
      {

        if (sqlConnection.State == ConnectionState.Closed)
        {
          sqlConnection.Open();
        }

        // Get the specified product field
        SqlCommand cmd = new SqlCommand();

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        cmd.CommandText = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

        cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

        Int32 output = Convert.ToInt32(cmd.ExecuteScalar());
        logger.Debug("LookupInteger End");
        return output;
      }
      catch (Exception ex)
      {
        Common.LogError("LookupInteger Error ", ex);
        logger.Debug("LookupInteger Error");
        return -999;

      }
    }

    /// <summary>
    /// Opens its own connection of the provider IsVistaConnection selects, runs the integer lookup
    /// and disposes the connection when the using block ends. Results follow the same rules: 0 for
    /// no row, -999 for any error, including a failed open.
    /// </summary>
    public static int LookupInteger(string sqlConnectionString, string Table, string LookupField, string LookupValue, string OutputField)
    {
      string sCommand = "";
      int Output = -1;
    
      try
      {
        logger.Debug("LookupInteger Begin");
        if (IsVistaConnection(sqlConnectionString))
        {
          using (VistaDBConnection conn = new VistaDBConnection(sqlConnectionString))
          {
          conn.Open();

          // Get the specified product field
          VistaDBCommand cmd = new VistaDBCommand();

          cmd.Connection = conn;

          cmd.CommandType = CommandType.Text;

          sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

          cmd.CommandText = sCommand;

          cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

          Output = Convert.ToInt32(cmd.ExecuteScalar());
          conn.Dispose();
          logger.Debug("LookupInteger End");
          return Output;
          }
        }
        else
        {
          using (SqlConnection conn = new SqlConnection(sqlConnectionString))
          {
          conn.Open();

          // Get the specified product field
          SqlCommand cmd = new SqlCommand();

          cmd.Connection = conn;

          cmd.CommandType = CommandType.Text;

          sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

          cmd.CommandText = sCommand;

          cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

          Output = Convert.ToInt32(cmd.ExecuteScalar());
          logger.Debug("LookupInteger End");
          conn.Dispose();
          return Output;
          }
        }
      }
      catch (Exception ex)
      {
        // If the open fails, sCommand is still empty, so the log holds no query text.
        Common.LogError("LookupInteger Error ", ex, sCommand);
        logger.Debug("LookupInteger Error");
        return -999;

      }
    }

    /// <summary>
    /// Provider-selecting string lookup that opens and disposes its own connection. A missing row
    /// makes ToString on a null scalar throw a NullReferenceException; that case is matched by its
    /// message text and returns null without logging, while other errors are logged before
    /// returning null.
    /// </summary>
    public static string LookupString(string sqlConnectionString, string Table, string LookupField, string LookupValue, string OutputField)
    {
      string sCommand = "";
      string Output = "";
 
      logger.Debug("LookupString Begin");
      if (IsVistaConnection(sqlConnectionString))
      {
        try
        {
          using (VistaDBConnection conn = new VistaDBConnection(sqlConnectionString))
          {
          conn.Open();

          // Get the specified product field
          VistaDBCommand cmd = new VistaDBCommand();

          cmd.Connection = conn;

          cmd.CommandType = CommandType.Text;

          sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

          cmd.CommandText = sCommand;

          cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

          Output = cmd.ExecuteScalar().ToString();
          conn.Dispose();
          logger.Debug("LookupString End");
          return Output;
          }
        }
        catch (Exception ex)
        {
          // The test compares message text, not the exception type, so any exception carrying this
          // exact message is treated as "not found".
          if (ex.Message == "Object reference not set to an instance of an object.")
          {
            return null;
          }
          else
          {
            Common.LogError("LookupString Error ", ex, sCommand);
            logger.Debug("LookupString End Error");
            return null;
          }
        }
      }
      else
      {
        try
        {
          using (SqlConnection conn = new SqlConnection(sqlConnectionString))
          {
          conn.Open();

          // Get the specified product field
          SqlCommand cmd = new SqlCommand();

          cmd.Connection = conn;

          cmd.CommandType = CommandType.Text;

          sCommand = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

          cmd.CommandText = sCommand;

          cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

          Output = cmd.ExecuteScalar().ToString();
          conn.Dispose();
          logger.Debug("LookupString End");
          return Output;
          }
        }
        catch (Exception ex)
        {
          // Same quiet null for an unmatched row on the SQL Server path.
          if (ex.Message == "Object reference not set to an instance of an object.")
          {
            return null;
          }
          else
          {
            Common.LogError("LookupString Error ", ex, sCommand);
            logger.Debug("LookupString End Error");
            return null;
          }
        }
      }
    }


    /// <summary>
    /// Counts rows in Table. sWhere is appended directly after the table name with no space, so it
    /// must start with a space and the where keyword; sWhere2 is joined with " And ". Table Orders,
    /// sWhere " where Status = 'Open'" and sWhere2 "Qty &gt; 0" give "select Count(*) from Orders
    /// where Status = 'Open' And Qty &gt; 0". Errors return -1.
    /// </summary>
    public static int RecordsInTable(ref VistaDBConnection sqlConnection, string Table, string sWhere = "", string sWhere2 = "", bool bDoubleApostrophes = false)
    {
      try
      {
        // With bDoubleApostrophes set, each clause goes through ApostropheProcess so a quote
        // inside its literal is doubled.
        if (sWhere != "" & bDoubleApostrophes)
          sWhere = Common.ApostropheProcess(sWhere);

        if (sWhere2 != "" & bDoubleApostrophes)
          sWhere2 = Common.ApostropheProcess(sWhere2);
        logger.Debug("RecordsInTable Begin");
        if (sqlConnection.State == ConnectionState.Closed)
          sqlConnection.Open();

        // Get the specified product field
        VistaDBCommand cmd = new VistaDBCommand();
        cmd.CommandTimeout = 600;

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        if (sWhere2 == "")
          cmd.CommandText = "select Count(*) from " + Table + sWhere;
        else
          cmd.CommandText = "select Count(*) from " + Table + sWhere + " And " + sWhere2;

        // This replaces the 600-second value set above, so GetTimeout decides the timeout that is
        // used.
        cmd.CommandTimeout = Common.GetTimeout();
        Int32 counter = Convert.ToInt32(cmd.ExecuteScalar());
      
        cmd.Dispose();
        logger.Debug("RecordsInTable End");
        return counter;
      }
      catch (Exception ex)
      {
        // The logged query omits sWhere2.
        Common.LogError("RecordsInTable Error", ex, "Query = select Count(*) from " + Table + sWhere);
        logger.Debug("RecordsInTable End Error");
        return -1;
      }
    }



    /// <summary>
    /// Doubles every apostrophe between the first and last quote of the clause, keeping the first
    /// quote and ending the result with one closing quote. " where Name = 'O'Brien'" becomes "
    /// where Name = 'O''Brien'". The clause must end with its only quoted literal, since text after
    /// the last quote is not kept. With a single quote, i2 equals i1, the substring length is -1
    /// and throws, and the original text is returned after logging.
    /// </summary>
    private static string ApostropheProcess(string sWhere)
    {
      try
      {
        int i1 = sWhere.IndexOf("'");

        if (i1 == -1)
          return sWhere;

        int i2 = sWhere.LastIndexOf("'");

        string sReturn = sWhere.Substring(0, i1 + 1);

        sReturn += sWhere.Substring(i1 + 1, i2 - i1 - 1).Replace("'", "''");

        sReturn += "'";
        return sReturn;
      }
      catch (Exception ex)
      {
        Common.LogError("ApostropheProcess", ex);
        return sWhere;
      }
    }

    /// <summary>
    /// SQL Server form of the count. Unlike the VistaDB overload, it inserts a space between the
    /// table name and sWhere, so sWhere can begin with the where keyword directly.
    /// </summary>
    public static int RecordsInTable(ref SqlConnection sqlConnection, string Table, string sWhere = "", string sWhere2 = "", bool bDoubleApostrophes = false)
    {
      try
      {
        logger.Debug("RecordsInTable Begin");
        if (sqlConnection.State == ConnectionState.Closed)
          sqlConnection.Open();

        SqlCommand cmd = new SqlCommand();
        cmd.CommandTimeout = 600;

        cmd.Connection = sqlConnection;

        cmd.CommandType = CommandType.Text;

        if (sWhere != "" & bDoubleApostrophes)
          sWhere = Common.ApostropheProcess(sWhere);

        if (sWhere2 != "" & bDoubleApostrophes)
          sWhere2 = Common.ApostropheProcess(sWhere2);

        if (sWhere2 == "")
          cmd.CommandText = "select Count(*) from " + Table + " " + sWhere;
        else
          cmd.CommandText = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;

        // GetTimeout replaces the 600 seconds set above before the query runs.
        cmd.CommandTimeout = Common.GetTimeout();
        Int32 counter = Convert.ToInt32(cmd.ExecuteScalar());
        cmd.Dispose();
        logger.Debug("RecordsInTable End");
        return counter;
      }
      catch (Exception ex)
      {
        Common.LogError("RecordsInTable Error", ex, "Query = select Count(*) from " + Table + " " + sWhere);
        logger.Debug("RecordsInTable End Error");
        return -1;
      }
    }

    //use sql or vdb
    public static int RecordsInTable(string sqlConnectionString, string Table, string sWhere = "", string sWhere2 = "", bool bShowErrorScreen = true, bool bDoubleApostrophes = false)
    {
      // For a VistaDB string, the count runs on a shared connection rather than a new one. It uses
      // LocalConnectionVDB when the normalised string equals that connection's string; otherwise
      // it runs against sEnvNetwork, through NetworkConnectionVDB or a new SqlConnection. In that
      // case the passed string only selects the branch. A SQL Server string gets its own
      // connection.
      try
      {
        logger.Debug("RecordsInTable Begin");
        if (sWhere != "" & bDoubleApostrophes)
          sWhere = Common.ApostropheProcess(sWhere);

        if (sWhere2 != "" & bDoubleApostrophes)
          sWhere2 = Common.ApostropheProcess(sWhere2);


        if (IsVistaConnection(sqlConnectionString))
        {
          VistaDBCommand cmd = new VistaDBCommand();
          cmd.CommandTimeout = 600;

          // Quotes are removed and doubled backslashes collapsed, so a string written with quoted
          // or escaped paths can still match the stored local connection string.
          string conn = sqlConnectionString.Replace("'", "");
          conn = conn.Replace(@"\\", @"\");

          if (conn == Common.LocalConnectionVDB.ConnectionString)
          {
            if (Common.LocalConnectionVDB.State == ConnectionState.Closed) Common.LocalConnectionVDB.Open();

            cmd.Connection = LocalConnectionVDB;
          }
          else
          {
            // When sEnvNetwork is itself a VistaDB string, the shared network connection is opened
            // if closed and reused.
            if (Common.IsVistaConnection(Common.sEnvNetwork))
            {
              if (Common.NetworkConnectionVDB.State == ConnectionState.Closed) Common.NetworkConnectionVDB.Open();

              cmd.Connection = NetworkConnectionVDB;
            }
            else
            {
              // For a SQL Server network environment, a separate connection and command are built
              // and disposed here, and the VistaDB command prepared above is disposed unused.
              SqlConnection sqlConn = new SqlConnection(Common.sEnvNetwork);
              sqlConn.Open();

              // Get the specified product field
              SqlCommand cmd2 = new SqlCommand();

              cmd2.Connection = sqlConn;

              cmd2.CommandType = CommandType.Text;

              if (sWhere2 == "")
                cmd2.CommandText = "select Count(*) from " + Table + " " + sWhere;
              else
                cmd2.CommandText = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;

              cmd2.CommandTimeout = Common.GetTimeout();
              int x = Convert.ToInt32(cmd2.ExecuteScalar());
              cmd.Dispose();
              cmd2.Dispose();
              sqlConn.Dispose();
              logger.Debug("RecordsInTable End");
              return x;
            }

          }

          // Both shared VistaDB paths continue here, and, as in the ref overload, no space is
          // inserted between the table name and sWhere.
          cmd.CommandType = CommandType.Text;

          if (sWhere2 == "")
            cmd.CommandText = "select Count(*) from " + Table + sWhere;
          else
            cmd.CommandText = "select Count(*) from " + Table + sWhere + " And " + sWhere2;

          // On this path the timeout is the 600 seconds set when the command was created, because
          // GetTimeout is not applied.
          int counter = Convert.ToInt32(cmd.ExecuteScalar());
          cmd.Dispose();
          logger.Debug("RecordsInTable End");
          return counter;
        }
        else
        {
          int counter = 0;
          string sSelect = "";
          if (sWhere2 == "")
            sSelect = "select Count(*) from " + Table + " " + sWhere;
          else
            sSelect = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;

          using (SqlConnection conn = new SqlConnection(sqlConnectionString))
          {
            using (SqlCommand cmd = new SqlCommand(sSelect, conn))
            {
              // Set connection
              conn.Open();

              //set timeout
              cmd.CommandTimeout = Global.Common.GetTimeout();

              // SQL Server returns Count(*) as int, so the direct cast unboxes it without
              // conversion.
              counter = (int)cmd.ExecuteScalar();
            }
          }
          logger.Debug("RecordsInTable End");
          return counter;
        }
      }
      catch (Exception ex)
      {
        // bShowErrorScreen is passed through so callers can suppress the on-screen error.
        Common.LogError("RecordsInTable Error", ex, "Query = select Count(*) from " + Table + sWhere, "Error", bShowErrorScreen);
        logger.Debug("RecordsInTable End Error");
        return -1;
      }
    }

    /// <summary>
    /// Returns true if the file can be opened for reading while others may also read. A failure
    /// whose message contains "used by another process" also returns true, so a file another
    /// process has open for writing still counts as readable. Other failures, such as a missing
    /// file, return false and are logged only when bDebug and bFlagNotFoundError are both set.
    /// </summary>
    public static bool FileReadAccess(string spath, bool bFlagNotFoundError = true)
    {
      try
      {
        FileStream dummy = new FileStream(spath, FileMode.Open,
                      FileAccess.Read, FileShare.Read);
        dummy.Close();
        dummy.Dispose();

        return true;
      }
      catch (Exception ex)
      {
        if (ex.Message.IndexOf("used by another process") == -1)
        {
          if (bDebug & bFlagNotFoundError)
            Common.LogError("FileReadAccess error", ex);
          return false;
        }
        else
        {
          return true;  // removes the pop-up error
        }
      }
    }


    /// <summary>
    /// Returns the largest value in FieldName by running Select Max on a connection it opens
    /// itself. On an empty table Max yields DBNull, Convert.ToInt32 throws InvalidCastException,
    /// and the swallowed exception leaves the result 0. Query errors return -1 from the inner
    /// catch, and open or connection-string errors return -1 from the outer one.
    /// </summary>
    public static int MaxIDFromTable(string connectionString, string TableName, string FieldName)
    {
      //select all records and return the count which = max id

      try
      {
        DataTable dt = new DataTable("Results");

        if (IsVistaConnection(connectionString))
        {
          using (VistaDBConnection vdbConnection = new VistaDBConnection(connectionString))
          {
            vdbConnection.Open();

            using (VistaDBCommand dt_command = new VistaDBCommand("Select Max(" + FieldName + ") As MaxVal from " + TableName, vdbConnection))
            {

              try
              {
                int iMaxId = 0;
                try
                {
                  // Only InvalidCastException is swallowed here, for the empty-table DBNull case;
                  // other query errors reach the catch that returns -1.
                  iMaxId = Convert.ToInt32(dt_command.ExecuteScalar());                 
                }
                catch (InvalidCastException)
                {

                }
                vdbConnection.Dispose();
                return iMaxId;

              }
              catch (Exception ex)
              {
                Common.LogError("MaxIDFromTable error", ex);
                return -1;
              }
            }
          }
        }

        // Reached only for SQL Server strings, since every path of the VistaDB block returns.
        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
        {
          sqlConnection.Open();

          using (SqlCommand dt_command = new SqlCommand("Select Max(" + FieldName + ") As MaxVal from " + TableName, sqlConnection))
          {

            try
            {
              int iMaxId = 0;
              try
              {
                iMaxId= Convert.ToInt32(dt_command.ExecuteScalar());               
              }
              catch (InvalidCastException)
              {

              }
              sqlConnection.Dispose();
              return iMaxId;

            }
            catch (Exception ex)
            {
              Common.LogError("MaxIDFromTable error", ex);
              return -1;
            }
          }
        }

      }
      catch (Exception ex)
      {
        Common.LogError("MaxIdFromTable Error", ex);
        return -1;
      }
    }

    /// <summary>
    /// Returns the top value of FieldName by sorting descending and taking one row, on a caller's
    /// connection that is opened if closed. The open runs outside the try, so an open failure
    /// reaches the caller. An empty converted result gives 0, non-numeric text makes
    /// Convert.ToInt32 throw and return -1, and an open-DataReader error retries on a new
    /// connection.
    /// </summary>
    public static int MaxIDFromTable(ref VistaDBConnection VDBConnection, string TableName, string FieldName)
    {

      DataTable dt = new DataTable("Results");

      if (VDBConnection.State == ConnectionState.Closed)
        VDBConnection.Open();

      using (VistaDBCommand dt_command = new VistaDBCommand("Select top 1 [" + FieldName + "]  from " + TableName + " Order By [" + FieldName + "] Desc", VDBConnection))
      {

        try
        {
          int ret = 0;
          string ret2 = Common.NullToEmpty(dt_command.ExecuteScalar());         
          dt_command.Dispose();
          if (ret2 != "")
            ret = Convert.ToInt32(ret2);
          else
            ret = 0;
          GC.Collect();
          return ret;
        }
        catch (Exception ex)
        {
          if (ex.Message.IndexOf("There is already an open DataReader") != -1)
          {
            // The retry goes through the connection-string overload built from sEnv and dbLogin,
            // which opens a fresh connection, so the reader still open on the shared one does not
            // block it.
            return MaxIDFromTable(sEnv + dbLogin, TableName, FieldName);
          }
          else
          {
            Common.LogError("MaxIDfromTable Error", ex, TableName + " " + FieldName, "Error", false);
            GC.Collect();
            return -1;
          }
        }
      }
    }
    /// <summary>
    /// SQL Server form that uses MAX rather than top 1, with the same 0 for an empty result, -1 for
    /// other errors and the same retry through sEnv and dbLogin when a DataReader is already open.
    /// </summary>
    public static int MaxIDFromTable(ref SqlConnection SQLConnection, string TableName, string FieldName)
    {

      DataTable dt = new DataTable("Results");

      if (SQLConnection.State == ConnectionState.Closed)
        SQLConnection.Open();

      using (SqlCommand dt_command = new SqlCommand("Select MAX([" + FieldName + "])  from " + TableName, SQLConnection))
      {

        try
        {
          int ret = 0;
          string ret2 = Common.NullToEmpty(dt_command.ExecuteScalar());
          dt_command.Dispose();
          if (ret2 != "")
          {               
            ret = Convert.ToInt32(ret2);
          }
          else
          {
            ret = 0;
          }
          GC.Collect();
          return ret;
        }
        catch (Exception ex)
        {
          if (ex.Message.IndexOf("There is already an open DataReader") != -1)
          {
            return MaxIDFromTable(sEnv + dbLogin, TableName, FieldName);
          }
          else
          {
            Common.LogError("MaxIDfromTable Error", ex, TableName + " " + FieldName, "Error", false);
            GC.Collect();
            return -1;
          }
        }
      }
    }
  }
}
