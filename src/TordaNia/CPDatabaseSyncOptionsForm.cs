namespace TordaNia
{
    /// <summary>
    /// Options of the Control Point sync: the same settings as the Supply sync's (connection string,
    /// refresh interval, inventory cues).
    /// </summary>
    public class CPDatabaseSyncOptionsForm : SupplySyncOptionsForm
    {
        public CPDatabaseSyncOptionsForm()
        {
            // Only the name and caption differ; every setting comes from SupplySyncOptionsForm.
            Name = "CPDatabaseSyncOptionsForm";
            Text = "Control Point Application Sync";
        }
    }
}
