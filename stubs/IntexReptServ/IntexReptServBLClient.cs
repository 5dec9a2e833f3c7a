// Stand-in for the report service's client. The real service runs the commands that the client
// hands it on the Oracle database; this one runs them on PostgreSQL (schema.sql beside this file),
// at the connection string that the host gives it, and answers what the database computes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

public class IntexReptServBLClient
{
    private readonly string connectionString;

    public IntexReptServBLClient(string connectionString)
    {
        // Oracle's NUMBER is decimal and turns 3.8 into the text 3.8; a double precision comes out
        // as 3.8000000000000003 unless extra_float_digits is 0, which gives 15 significant digits.
        this.connectionString = new NpgsqlConnectionStringBuilder(connectionString) { Options = "-c extra_float_digits=0" }.ConnectionString;
    }

    /// <summary>
    /// Runs one statement with its parameter values by name. A result set comes back as a table
    /// whose column names are in upper case, as Oracle answers them; a statement without one as an
    /// empty DataSet.
    /// </summary>
    public DataSet RunCommand(string commandText, Dictionary<string, object> parameters)
    {
        DataSet dsResult = new DataSet();
        using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
        using (NpgsqlCommand command = new NpgsqlCommand(Bridge(commandText), connection))
        {
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
            }
            new NpgsqlDataAdapter(command).Fill(dsResult);
        }
        foreach (DataTable table in dsResult.Tables)
        {
            foreach (DataColumn column in table.Columns)
            {
                column.ColumnName = column.ColumnName.ToUpperInvariant();
            }
        }
        return dsResult;
    }

    /// <summary>
    /// Turns the three Oracle forms of the client's SQL that PostgreSQL 15 refuses into ones that it
    /// runs with the same meaning; any other statement goes as it is.
    /// </summary>
    private static string Bridge(string sql)
    {
        // COPY's "UPDATE ABARTE T SET (T.ABEWERTX,T.ABEWERTN) = ...": a SET target may not be
        // named with the table's alias.
        Match update = Regex.Match(sql, @"^\s*UPDATE\s+\w+\s+(\w+)\s+SET\s*\(([^)]*)\)", RegexOptions.IgnoreCase);
        if (update.Success)
        {
            Group targets = update.Groups[2];
            sql = sql.Substring(0, targets.Index)
                  + Regex.Replace(targets.Value, @"\b" + update.Groups[1].Value + @"\.", "", RegexOptions.IgnoreCase)
                  + sql.Substring(targets.Index + targets.Length);
        }
        // GetDIFF's "STRAGG(DISTINCT ...) OVER(...)": no DISTINCT in a window aggregate, so the
        // aggregate STRAGG_DISTINCT (schema.sql) drops the repeated values itself.
        sql = Regex.Replace(sql, @"\bSTRAGG\s*\(\s*DISTINCT\b", "STRAGG_DISTINCT(", RegexOptions.IgnoreCase);
        // GetDIFF's "select ... from ( ... )" closing the statement: a derived table needs an alias.
        Match from = Regex.Match(sql, @"\bFROM\s*\(", RegexOptions.IgnoreCase);
        if (from.Success)
        {
            int depth = 0;
            int i = from.Index + from.Length - 1;
            for (; i < sql.Length; i++)
            {
                depth += sql[i] == '(' ? 1 : sql[i] == ')' ? -1 : 0;
                if (depth == 0) break;
            }
            if (i == sql.TrimEnd().Length - 1)
            {
                sql = sql.TrimEnd() + " DT";
            }
        }
        return sql;
    }
}
