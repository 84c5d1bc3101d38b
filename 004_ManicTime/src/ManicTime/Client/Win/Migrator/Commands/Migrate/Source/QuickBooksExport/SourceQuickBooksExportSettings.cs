/*
 * Holds QuickBooks export settings. Most fields come in Item/Text string pairs: job, employee,
 * service item, payroll item and notes. A flag tells whether the item sits under the job, and the
 * billable setting has an Item string and an int value.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    public partial class SourceQuickBooksExportSettings
    {
        public string JobItem { get; set; }
        
        public string JobText { get; set; }
        
        public string EmployeeItem { get; set; } 
        
        public string EmployeeText { get; set; }
        
        public string ServiceItemItem { get; set; }
        
        public string ServiceItemText { get; set; }

        /// <summary>
        /// This is the only bool among the settings.
        /// </summary>
        public bool IsItemUnderJob { get; set; }
        
        public string PayrollItemItem { get; set; }
        
        public string PayrollItemText { get; set; }
        
        public string NotesItem { get; set; }
        
        public string NotesText { get; set; }

        public string BillableItem { get; set; }
        
        /// <summary>
        /// Unlike the other pairs, this pairs with BillableItem as an int rather than a Text
        /// string.
        /// </summary>
        public int Billable { get; set; }
    }
}
