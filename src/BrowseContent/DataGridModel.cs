/*
 * Loads a comma-delimited file into a table of strings and keeps per-column filter state for a
 * grid whose first row holds filter combo boxes. FullTable row 0 is a placeholder built from the
 * header, and data rows follow from index 1. filteredTableIndexes lists the FullTable rows
 * currently shown. DoFilter narrows that list by one column value, while CancelFilter rebuilds it
 * from all rows and reapplies the remaining filters; both refresh the combo lists that
 * GetDataTable uses for its first row. Column and combo lists skip the Type column, so their index
 * c is FullTable column c + 1.
 */
using TaltaTor.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace TaltaTor.BrowseContent
{
    class DataGridModel
    {
        /// <summary>
        /// Type followed by one name per accepted header field; its count decides which rows are
        /// kept.
        /// </summary>
        public IList<string> ParamNamesList { get; private set; }

        public List<List<string>> FullTable;
        /// <summary>
        /// Indexes into FullTable, never 0, of the rows still shown, in ascending order as built by
        /// the constructor and CancelFilter and kept by Except.
        /// </summary>
        public int[] filteredTableIndexes;
        /// <summary>
        /// Set once to the constructor's combo lists; later updates replace FilterCmbBoxList with
        /// new lists, so this keeps the unfiltered choices that FilterIndeces point into.
        /// </summary>
        public List<List<string>> OriginalFilterCmbBoxList; // (all) + unique values only
        public List<List<string>> FilterCmbBoxList; // (all) + unique values only
        private List<List<string>> columnsList;

        /// <summary>
        /// Whether each filter column has an active filter; together with FilterIndeces, this is
        /// the state CancelFilter reapplies.
        /// </summary>
        public bool[] IsFiltering;
        /// <summary>
        /// For each filter column, the position of the chosen value in OriginalFilterCmbBoxList,
        /// where 0 means (all).
        /// </summary>
        public int[] FilterIndeces;

        public bool IsLena = false;

        public DataGridModel(string path)
        {
            ParamNamesList = new List<string> ();
            FullTable = new List<List<string>>();
            FilterCmbBoxList = new List<List<string>>();
            columnsList = new List<List<string>>();
            using (var csvReader = new TextFieldParser(path))
            {
                csvReader.TextFieldType = FieldType.Delimited;
                csvReader.SetDelimiters(new string[] { "," });

                // The first record is the header, and every later record is data.
                int rowIndex = 1;
                while (!csvReader.EndOfData)
                {
                    var row = new List<string>();
                    var fieldValues = csvReader.ReadFields();
                    foreach (var field in fieldValues)
                    {
                        if (rowIndex == 1)
                        {
                            // The header's first field becomes Type regardless of its text.
                            if (ParamNamesList.Count == 0)
                            {
                                ParamNamesList.Add("Type");
                            }
                            else
                            {
                                var strippedField = field.Trim();
                                // Header fields without ## after at least one character are
                                // skipped, adding neither a name nor a cell; for example, Width##x
                                // gives Width, while ##x and Width are dropped.
                                if(strippedField.IndexOf("##", StringComparison.Ordinal) <= 0) continue;
                                var paramName = strippedField.Substring(0, 
                                    strippedField.IndexOf("##", StringComparison.Ordinal));
                                ParamNamesList.Add(paramName);

                                // Set when the name before ## is exactly BOS_0_Visibility.
                                if (paramName.Equals("BOS_0_Visibility"))
                                {
                                    IsLena = true;
                                }
                            }
                            // Each accepted header field adds an empty cell, so the header row
                            // matches ParamNamesList and becomes the placeholder FullTable[0].
                            row.Add(String.Empty);
                        }
                        else
                        {
                            var strippedField = field.Trim();
                            // Trims each data field and passes it to ReplaceRex with the pattern
                            // ^"|"$ and an empty replacement.
                            row.Add(strippedField.ReplaceRex("^\"|\"$", ""));
                        }
                    }

                    // Keeps only rows with exactly one cell per name; rows with any other field
                    // count are dropped.
                    if (row.Count == ParamNamesList.Count && row.Count > 0)
                    {
                        FullTable.Add(row);
                    }
                    rowIndex++;
                }
                
            }

            // Relies on FullTable holding at least the header row; each column list holds that
            // column's values for every data row.
            columnsList = createColumnsList();
            IsFiltering = new bool[columnsList.Count];
            FilterIndeces = new int[columnsList.Count];
            for (int i = 0; i < FilterIndeces.Length; i++)
            {
                FilterIndeces[i] = 0;
            }
            // At first every data row is shown; with rows 0 to 3, the array is {1, 2, 3}.
            filteredTableIndexes = new int[FullTable.Count - 1];
            for (int i = 1; i < FullTable.Count; i++)
            {
                filteredTableIndexes[i - 1] = i;
            }

            // Distinct values only and "all" item in the beginning
            foreach (var cmbBoxItems in columnsList)
            {
                var cmbBoxItem = new List<string>() { "(all)" };
                cmbBoxItem.AddRange(cmbBoxItems.Distinct().ToList());
                FilterCmbBoxList.Add(cmbBoxItem);
            }
            // Both names refer to the same lists until UpdateComboBoxLists assigns a new
            // FilterCmbBoxList.
            OriginalFilterCmbBoxList = FilterCmbBoxList;
        }

        /// <summary>
        /// Rebuilds the combo lists from the shown rows only. For a filtered column the distinct
        /// values come first and (all) last, so index 0 is the value in use; other columns start
        /// with (all). GetDataTable reads index 0 of each list into the grid's first row.
        /// </summary>
        public void UpdateComboBoxLists()
{
    columnsList = new List<List<string>>();
    FilterCmbBoxList = new List<List<string>>();
    int k = 0;
    // Creates empty list for each table column
    for (int i = 1; i < FullTable.First().Count; i++)
    {
        var columnList = new List<string>();
        columnsList.Add(columnList);
    }

    // Fills list created above, reading values from currently needed rows of table
    for (int i = 1; i < FullTable.First().Count; i++)
    {
        for (int j = 0; j < filteredTableIndexes.Length; j++)
        {
            columnsList[i - 1].Add(FullTable[filteredTableIndexes[j]][i]);
        }
    }

    foreach (var cmbBoxItems in columnsList)
    {
        var cmbBoxItem = new List<string>();
        if (IsFiltering[k])
        {
            cmbBoxItem.AddRange(cmbBoxItems.Distinct().ToList());
            cmbBoxItem.Add("(all)");
        }
        else
        {
            cmbBoxItem.Add("(all)");
            cmbBoxItem.AddRange(cmbBoxItems.Distinct().ToList());
        }
        FilterCmbBoxList.Add(cmbBoxItem);
        k++;
    }
}

    /// <summary>
    /// Builds the grid source. It adds the Type column and then each other name, then a first row
    /// of combo captions with an empty Type cell, then the shown rows in filteredTableIndexes
    /// order.
    /// </summary>
    public DataTable GetDataTable()
{
    var table = new DataTable();
    var filteredTable = new List<List<string>>();

    table.Columns.Add("Type");
    foreach (var paramName in ParamNamesList)
    {
        // Type is added once above, so the Type entry that starts ParamNamesList is not added a
        // second time.
        if (paramName != "Type")
        {
            table.Columns.Add(new DataColumn(paramName));
        }
    }
foreach (var filteredTableIndex in filteredTableIndexes)
{
    filteredTable.Add(FullTable[filteredTableIndex]);
}
var comboBoxValues = new List<string>();
comboBoxValues.Add(string.Empty);
for (int i = 0; i < FilterCmbBoxList.Count; i++)
{
    comboBoxValues.Add(FilterCmbBoxList[i][0]);
}

// comboBoxValues has one entry per column: an empty Type cell plus one caption per filter column.
table.Rows.Add().ItemArray = comboBoxValues.ToArray();
foreach (var row in filteredTable)
{
    table.Rows.Add().ItemArray = row.ToArray();
}
    return table;
}

/// <summary>
/// Applies a filter chosen in a column's combo box; index -1, index 0 and an empty value do nothing
/// and return false. The value's position is looked up in OriginalFilterCmbBoxList, because the
/// shown list may be reordered, and it stays 0 if the value is absent. Rows whose cell differs are
/// removed from the current selection, so filters accumulate: shown rows {1,2,3} with row 2
/// differing leave {1,3}.
/// </summary>
public bool DoFilter(int columnIndex, int selectedIndex, string selectedValue)
{
    if (selectedIndex == -1) return false;
    if (selectedIndex == 0) return false; // Return if (all) was selected
    if (string.IsNullOrEmpty(selectedValue)) { return false; }
    selectedIndex = 0;

    for (int i = 0; i < OriginalFilterCmbBoxList[columnIndex].Count; i++)
    {
        if (OriginalFilterCmbBoxList[columnIndex][i].Equals(selectedValue))
        {
            selectedIndex = i;
        }
    }

    var RowsMarkedForRemoval = new List<int>();
    var ResultTable = new List<int>();
    var value = selectedValue;
    FilterIndeces[columnIndex] = selectedIndex;
    IsFiltering[columnIndex] = true;

    if (!string.IsNullOrEmpty(value))
    {
        // Creates list with rows that doesn't have designated value in current column
        for (int i = 1; i < FullTable.Count; i++)
        {
            // columnIndex counts filter columns, so the cell sits in FullTable column columnIndex
            // + 1.
            if (!FullTable[i][columnIndex + 1].Equals(value))
            {
                RowsMarkedForRemoval.Add(i);
            }
        }

        // Creates list with rows that should remain after filtering
        ResultTable = filteredTableIndexes.Except(RowsMarkedForRemoval).ToList();
    }

    filteredTableIndexes = ResultTable.ToArray();
    UpdateComboBoxLists();
    return true;
}

/// <summary>
/// Removes the filter on one column by rebuilding the selection from every data row and reapplying
/// each filter still marked active. A selectedIndex of -1 or 0 returns false with no change.
/// </summary>
public bool CancelFilter(int columnIndex, int selectedIndex)
{
    if (selectedIndex == -1) return false;
    if (selectedIndex == 0) return false; // Return if (all) was selected
    var RowsMarkedForRemoval = new List<int>();
    var newColumnsList = new List<List<string>>();
    filteredTableIndexes = new int[FullTable.Count - 1];
    for (int i = 1; i < FullTable.Count; i++)
    {
        filteredTableIndexes[i - 1] = i;

    }
    IsFiltering[columnIndex] = false;
    FilterIndeces[columnIndex] = 0;
    newColumnsList = createColumnsList();
    // Rows failing any remaining filter are subtracted from the full row set; with no active
    // filters, nothing is removed.
    RowsMarkedForRemoval = FilterFullTable(newColumnsList, OriginalFilterCmbBoxList, FilterIndeces).ToList();
    filteredTableIndexes = filteredTableIndexes.Except(RowsMarkedForRemoval).ToArray();

    UpdateComboBoxLists();
    return true;
}

    /// <summary>
    /// Returns the FullTable row indexes that fail at least one active filter, each listed once.
    /// The compared value is the original combo entry at the stored index, and j starts at 1
    /// because the column lists skip the placeholder row 0.
    /// </summary>
    private int[] FilterFullTable(List<List<string>> _columnsList,
    List<List<string>> _originalFilterCmbBoxList, int[] _filterIndeces)
{
    var rowsMarkedForRemoval = new List<int>();
    for (int i = 0; i < _originalFilterCmbBoxList.Count; i++)
    {
        if (IsFiltering[i])
        {
            int j = 1;
            var createdCellValue = _originalFilterCmbBoxList[i][_filterIndeces[i]];
            foreach (var columnValue in _columnsList[i])
            {
                if (!createdCellValue.Equals(columnValue))
                {
                    rowsMarkedForRemoval.Add(j);
                }
                j++;
            }
        }

    }
    return rowsMarkedForRemoval.Distinct().ToArray();
}

/// <summary>
/// Builds one list per column after Type, each holding that column's cells for all data rows, with
/// FullTable row 0 excluded.
/// </summary>
private List<List<string>> createColumnsList()
{
    var newColumnsList = new List<List<string>>();
    // Creates empty list for each table column
    for (int i = 1; i < FullTable.First().Count; i++)
    {
        newColumnsList.Add(new List<string>());
    }
    // Fills list created above, reading values from currently needed rows of table
    for (int i = 1; i < FullTable.First().Count; i++)
    {
        foreach (var row in FullTable.Skip(1))
        {
            newColumnsList[i - 1].Add(row[i]);
        }
    }
    return newColumnsList;
}
    }
}
