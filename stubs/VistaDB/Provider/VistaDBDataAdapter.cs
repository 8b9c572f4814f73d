// Stand-in for the embedded database engine's data adapter and command builder (VistaDB.Provider).
using System.Data;
using System.Data.Common;

namespace VistaDB.Provider
{
    public class VistaDBDataAdapter : DbDataAdapter
    {
        public VistaDBDataAdapter() { }
        public VistaDBDataAdapter(VistaDBCommand selectCommand) { SelectCommand = selectCommand; }
        public VistaDBDataAdapter(string selectCommandText, VistaDBConnection connection) { SelectCommand = new VistaDBCommand(selectCommandText, connection); }
        public VistaDBDataAdapter(string selectCommandText, string connectionString)
        {
            SelectCommand = new VistaDBCommand(selectCommandText, new VistaDBConnection(connectionString));
        }

        public event System.EventHandler<RowUpdatingEventArgs> RowUpdating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value) { RowUpdating?.Invoke(this, value); }

        public new VistaDBCommand SelectCommand
        {
            get { return (VistaDBCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }

    public class VistaDBCommandBuilder : DbCommandBuilder
    {
        public VistaDBCommandBuilder() { QuotePrefix = "["; QuoteSuffix = "]"; }
        public VistaDBCommandBuilder(VistaDBDataAdapter adapter) : this() { DataAdapter = adapter; }

        public new VistaDBCommand GetInsertCommand() { return (VistaDBCommand)base.GetInsertCommand(); }
        public new VistaDBCommand GetDeleteCommand() { return (VistaDBCommand)base.GetDeleteCommand(); }
        public new VistaDBCommand GetUpdateCommand() { return (VistaDBCommand)base.GetUpdateCommand(); }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            if (adapter == DataAdapter) ((VistaDBDataAdapter)adapter).RowUpdating -= Handler;
            else ((VistaDBDataAdapter)adapter).RowUpdating += Handler;
        }

        private void Handler(object sender, RowUpdatingEventArgs e) { RowUpdatingHandler(e); }
    }
}
