/*
 * A WPF dialog that builds a filter condition from a vertical stack of FilterRowControl rows, each
 * bound to the DataTable passed to the constructor. Loading the window adds the first row. A row's
 * FirstClauseAdded event adds another row, and its ClauseRemoved event removes the row that raised
 * it. BuildConditionText joins the rows' expressions into one string, and OK or Cancel set
 * DialogResult to true or false before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using FilterBuilder;

namespace FilterDialogs
{
    /// <summary>
    /// ConditionsWindow.xaml 的交互逻辑
    /// </summary>
    internal partial class ConditionsWindow : Window
    {
        /// <summary>
        /// Shared by every row created in AddCondition so all rows filter the same columns.
        /// </summary>
        DataTable _DataSource;
        public ConditionsWindow(DataTable dataSource)
        {
            this._DataSource = dataSource;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddCondition();
        }

        public string BuildConditionText()
        {
            string whereSql = string.Empty;
            // Rows appear in the order they were added, so the text follows that order.
            foreach (var con in spConditions.Children)
            {
                FilterRowControl cond = con as FilterRowControl;
                // Blank or whitespace-only expressions are skipped; each kept one gets a trailing
                // space, so rows giving "A", "" and "B" yield "A B ".
                if (!string.IsNullOrWhiteSpace(cond.BuildFilterExpression()))
                    whereSql += cond.BuildFilterExpression() + " ";
            }
            return whereSql;
        }

        private void AddCondition()
        {
            FilterRowControl conditionUserControl1 = new FilterRowControl(_DataSource);
            conditionUserControl1.FirstClauseAdded += ConditionUserControl1_AddClicked;
            conditionUserControl1.ClauseRemoved += ConditionUserControl1_RemoveClicked;
            spConditions.Children.Add(conditionUserControl1);
        }

        private void ConditionUserControl1_AddClicked(object sender, EventArgs e)
        {
            AddCondition();
        }

        private void ConditionUserControl1_RemoveClicked(object sender, EventArgs e)
        {
            // Finds the row by walking up from the sender, which must be a Button inside a Grid
            // placed directly in the FilterRowControl.
            spConditions.Children.Remove(((sender as Button).Parent as Grid).Parent as FilterRowControl);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
