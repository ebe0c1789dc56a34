// Stand-in for ExcelDataReader.DataSet: AsDataSet reads every sheet of the reader into a table,
// taking the column names from the first row when the table configuration says so.
using System;
using System.Data;

namespace ExcelDataReader
{
    /// <summary>
    /// Only UseHeaderRow exists here, while ExcelDataReader's table configuration also offers
    /// options such as FilterRow, FilterColumn and EmptyColumnNamePrefix.
    /// </summary>
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            var result = new DataSet();
            self.Reset();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
                result.Tables.Add(ReadTable(self, tableConfiguration));
            }
            while (self.NextResult());
            return result;
        }

        static DataTable ReadTable(IExcelDataReader reader, ExcelDataTableConfiguration configuration)
        {
            var table = new DataTable(reader.Name);
            var first = true;
            while (reader.Read())
            {
                if (first)
                {
                    first = false;
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var name = configuration.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                        if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                            name = "Column" + i;
                        table.Columns.Add(name, typeof(object));
                    }
                    if (configuration.UseHeaderRow)
                        continue;
                }
                var row = table.NewRow();
                for (var i = 0; i < reader.FieldCount && i < table.Columns.Count; i++)
                    row[i] = reader.GetValue(i) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
