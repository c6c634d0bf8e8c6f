/*
 * A WPF row for building one filter condition over a DataTable: the table's columns fill a field
 * list, the chosen column's type decides which conditions are offered, and the condition decides
 * whether the value box is usable. BuildFilterExpression turns the current field, condition and
 * value into DataTable-style filter text, using GetOperatorMap to translate condition labels into
 * operators. The row's button raises FirstClauseAdded on its first click, then shows the And/Or
 * connector and switches to raising ClauseRemoved on later clicks. Once the connector is visible,
 * the row's expression ends with "And" or "Or" for joining to the next row.
 */
#pragma warning disable 1591

namespace FilterBuilder {
    using System;
    
    
    /// <summary>
    ///WhereClauseControl
    /// </summary>
    internal partial class FilterRowControl : System.Windows.Controls.UserControl {
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public FilterRowControl(System.Data.DataTable dataTable) {
            // The table is stored before InitializeComponent because the selection and load
            // handlers all read it to look up columns.
            table = dataTable;
            this.InitializeComponent();
        }
        
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            cbAndOr.Items.Add("And");
            cbAndOr.Items.Add("Or");
            foreach (System.Data.DataColumn column in table.Columns) {
                if (((column.ReadOnly == false) 
                            || (column.ColumnName.StartsWith("Shape_") == false))) {
                    // The same set of types is handled again when choosing conditions and when
                    // quoting values, so a type added here needs matching cases in both places.
                    if (((((((((((column.DataType == typeof(string)) 
                                    || (column.DataType == typeof(int))) 
                                    || (column.DataType == typeof(double))) 
                                    || (column.DataType == typeof(float))) 
                                    || (column.DataType == typeof(short))) 
                                    || (column.DataType == typeof(long))) 
                                    || (column.DataType == typeof(decimal))) 
                                    || (column.DataType == typeof(byte))) 
                                    || (column.DataType == typeof(bool))) 
                                    || (column.DataType == typeof(char)))) {
                        cbField.Items.Add(column.ColumnName);
                    }
                }
            }
            // Preselecting the first field raises SelectionChanged on the field list, so the
            // condition list can be filled without user action.
            if ((cbField.Items.Count > 0)) {
                cbField.SelectedIndex = 0;
            }
        }
        
        private void OnFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            cbCondition.Items.Clear();
            string fieldName = cbField.SelectedItem.ToString();
            System.Data.DataColumn column = table.Columns[fieldName];
            // Strings get the three LIKE-based conditions, numbers get the six comparisons, and
            // bool and char get only equality; every type then gets IsNull and IsNotNull, so the
            // list is never empty.
            if ((column.DataType == typeof(string))) {
                cbCondition.Items.Add("Contains");
                cbCondition.Items.Add("Starts With");
                cbCondition.Items.Add("Ends With");
            }
            else {
                if ((((((((column.DataType == typeof(int)) 
                                || (column.DataType == typeof(double))) 
                                || (column.DataType == typeof(float))) 
                                || (column.DataType == typeof(short))) 
                                || (column.DataType == typeof(long))) 
                                || (column.DataType == typeof(decimal))) 
                                || (column.DataType == typeof(byte)))) {
                    cbCondition.Items.Add("Equal");
                    cbCondition.Items.Add("NotEqual");
                    cbCondition.Items.Add("GreaterThan");
                    cbCondition.Items.Add("GreaterThanOrEqual");
                    cbCondition.Items.Add("LessThan");
                    cbCondition.Items.Add("LessThanOrEqual");
                }
                else {
                    if (((column.DataType == typeof(bool)) 
                                || (column.DataType == typeof(char)))) {
                        cbCondition.Items.Add("Equal");
                        cbCondition.Items.Add("NotEqual");
                    }
                }
            }
            cbCondition.Items.Add("IsNull");
            cbCondition.Items.Add("IsNotNull");
            if ((cbCondition.Items.Count > 0)) {
                cbCondition.SelectedIndex = 0;
            }
        }
        
        private void OnConditionSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            // Clearing the condition list when the field changes leaves no selection, so this
            // handler can run with a null SelectedItem.
            if ((cbCondition.SelectedItem != null)) {
                string condition = cbCondition.SelectedItem.ToString();
                if (((condition == "IsNull") 
                            || (condition == "IsNotNull"))) {
                    // Null tests take no value, so the box is emptied and disabled;
                    // BuildFilterExpression ignores its text for these operators.
                    tbValue.Text = "";
                    tbValue.IsEnabled = false;
                }
                else {
                    tbValue.IsEnabled = true;
                }
            }
        }
        
        /// <summary>
        /// Built lazily on first use and then reused; its keys must match the condition labels
        /// added in OnFieldSelectionChanged exactly, or the lookup in BuildFilterExpression throws
        /// KeyNotFoundException.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> operatorMap;

        public System.Collections.Generic.Dictionary<string, string> GetOperatorMap() {
            if ((operatorMap != null)) {
                return operatorMap;
            }
            operatorMap = new System.Collections.Generic.Dictionary<string, string>();
            // All three text conditions map to LIKE; BuildFilterExpression tells them apart by the
            // label to decide where the % wildcards go.
            operatorMap.Add("Contains", "LIKE");
            operatorMap.Add("Starts With", "LIKE");
            operatorMap.Add("Ends With", "LIKE");
            operatorMap.Add("Equal", "=");
            operatorMap.Add("NotEqual", "<>");
            operatorMap.Add("GreaterThan", ">");
            operatorMap.Add("GreaterThanOrEqual", ">=");
            operatorMap.Add("LessThan", "<");
            operatorMap.Add("LessThanOrEqual", "<=");
            operatorMap.Add("IsNull", "IS");
            operatorMap.Add("IsNotNull", "IS NOT");
            return operatorMap;
        }
        
        public delegate void ClauseEventHandler(object sender, System.EventArgs args);
        private ClauseEventHandler firstClauseAddedHandler;

        
        /// <summary>
        ///添加按钮的事件。
        /// </summary>
        public event ClauseEventHandler FirstClauseAdded {
            add {
                // Lock-free subscribe: read the current delegate, combine, and publish only if the
                // field still holds what was read; if another thread changed it meanwhile,
                // CompareExchange returns the new value and the loop retries with it.
                ClauseEventHandler current = firstClauseAddedHandler;
                ClauseEventHandler original;
                do {
                    original = current;
                    ClauseEventHandler combined = ((ClauseEventHandler)(System.Delegate.Combine(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref firstClauseAddedHandler, combined, original);
                }
                while ((current != original));
            }
            remove {
                // Same retry loop as add, but removing the handler from the invocation list
                // instead of combining it.
                ClauseEventHandler current = firstClauseAddedHandler;
                ClauseEventHandler original;
                do {
                    original = current;
                    ClauseEventHandler combined = ((ClauseEventHandler)(System.Delegate.Remove(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref firstClauseAddedHandler, combined, original);
                }
                while ((current != original));
            }
        }
        
        private ClauseEventHandler clauseRemovedHandler;
        
        /// <summary>
        ///删除按钮的事件。
        /// </summary>
        public event ClauseEventHandler ClauseRemoved {
            add {
                ClauseEventHandler current = clauseRemovedHandler;
                ClauseEventHandler original;
                do {
                    original = current;
                    ClauseEventHandler combined = ((ClauseEventHandler)(System.Delegate.Combine(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref clauseRemovedHandler, combined, original);
                }
                while ((current != original));
            }
            remove {
                ClauseEventHandler current = clauseRemovedHandler;
                ClauseEventHandler original;
                do {
                    original = current;
                    ClauseEventHandler combined = ((ClauseEventHandler)(System.Delegate.Remove(original, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref clauseRemovedHandler, combined, original);
                }
                while ((current != original));
            }
        }
        
        /// <summary>
        /// False until the first click; after that it stays true, so every later click raises
        /// ClauseRemoved instead.
        /// </summary>
        private bool isAdded;

        private void OnAddButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            if ((isAdded == false)) {
                if ((firstClauseAddedHandler != null)) {
                    firstClauseAddedHandler(sender, e);
                }
                // Showing the connector with "And" selected makes BuildFilterExpression append it,
                // linking this row to the one added after it.
                cbAndOr.SelectedIndex = 0;
                cbAndOr.Visibility = System.Windows.Visibility.Visible;
                isAdded = true;
                btnAdd.Content = "删除";
            }
            else {
                if ((clauseRemovedHandler != null)) {
                    clauseRemovedHandler(sender, e);
                }
            }
        }
        
        /// <summary>
        /// Returns an empty string when no condition is selected. Examples: Name, Contains, O'Brien
        /// gives [Name] LIKE '%O''Brien%'; Age, GreaterThan, 30 gives [Age] &gt; 30; any field with
        /// IsNull gives [Name] IS NULL.
        /// </summary>
        public string BuildFilterExpression() {
            string expression = string.Empty;
            if ((cbCondition.SelectedItem == null)) {
                return expression;
            }
            string op = GetOperatorMap()[cbCondition.SelectedItem.ToString()];
            string fieldName = cbField.SelectedItem.ToString();
            if (((op == "IS") 
                        || (op == "IS NOT"))) {
                expression = string.Format("[{0}] {1} NULL", fieldName, op);
            }
            else {
                string quotedFormat = "[{0}] {1} \'{2}\'";
                string plainFormat = "[{0}] {1} {2}";
                string value = tbValue.Text;
                string columnName = cbField.SelectedItem.ToString();
                System.Data.DataColumn column = table.Columns[columnName];
                if ((((column.DataType == typeof(string)) 
                            || (column.DataType == typeof(bool))) 
                            || (column.DataType == typeof(char)))) {
                    if ((value != null)) {
                        // Doubling single quotes keeps a value like O'Brien inside the quoted
                        // literal as O''Brien.
                        value = value.Replace("'", "''");
                    }
                    if ((op == "LIKE")) {
                        // Starts With drops the leading %, Ends With drops the trailing %,
                        // Contains keeps both: "ab" becomes "ab%", "%ab" or "%ab%".
                        value = ((cbCondition.SelectedItem.ToString() == "Starts With" ? "" : "%") 
                                    + (value + (cbCondition.SelectedItem.ToString() == "Ends With" ? "" : "%")));
                    }
                    expression = string.Format(quotedFormat, fieldName, op, value);
                }
                else {
                    // The text is parsed as a decimal with invariant culture and re-formatted the
                    // same way, so "1.50" is written as 1.50 whatever the UI culture; text that is
                    // not a number makes decimal.Parse throw.
                    expression = string.Format(System.Globalization.CultureInfo.InvariantCulture, plainFormat, fieldName, op, decimal.Parse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            if ((cbAndOr.Visibility == System.Windows.Visibility.Visible)) {
                // The connector goes after this row's clause, as in [Age] > 30 And, leaving the
                // next row's clause to follow it.
                expression = (expression + (" " 
                                + cbAndOr.SelectedItem.ToString()));
            }
            return expression;
        }
        
        /// <summary>
        /// Source of both the field list and the column types that drive condition choice and value
        /// quoting.
        /// </summary>
        private System.Data.DataTable table;
    }
}

#pragma warning restore 1591
